/*
 * Runs the program with a begin and an end date and checks that work time from Msg_Daily is
 * rewritten over that range. Vehicles of edition 3.0 are rewritten and the edition 2.0 vehicle is
 * not, and the run writes to both log files.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace StatData_Daily.Tests
{
    /// <summary>
    /// The history update of work time, as the program starts it with a begin and an end date.
    /// </summary>
    public class UpdateHistoryTests
    {
        [Fact]
        public void HistoryUpdate_RewritesWorkTimeOfEdition25AndAboveOverTheRange()
        {
            Db.Reset();
            Db.AddVehicle(1, 3.0);
            Db.AddVehicle(2, 3.0);
            Db.AddVehicle(3, 2.0);
            Db.AddStat(1, Db.ThreeDaysAgo, 5, 100, null);
            Db.AddStat(1, Db.TwoDaysAgo, 0, 0, null);
            Db.AddStat(1, Db.Yesterday, 0, 0, null);
            Db.AddStat(2, Db.ThreeDaysAgo, 5, 100, null);
            Db.AddStat(2, Db.TwoDaysAgo, 0, 0, null);
            Db.AddStat(3, Db.TwoDaysAgo, 7, 77, null);
            // Vehicle 1 has messages on both days in range, vehicle 2 only on two days ago, and
            // vehicle 3's edition 2.0 is below the update's range.
            Db.AddDaily(1, 1, Db.TwoDaysAgo, Db.TwoDaysAgo.AddHours(23), 106, null);
            Db.AddDaily(2, 1, Db.Yesterday, Db.Yesterday.AddHours(23), 110, null);
            Db.AddDaily(3, 2, Db.TwoDaysAgo, Db.TwoDaysAgo.AddHours(23), 500, null);
            Db.AddDaily(4, 3, Db.TwoDaysAgo, Db.TwoDaysAgo.AddHours(23), 200, null);

            Db.Run(Db.TwoDaysAgo.ToString("yyyy-MM-dd"), Db.Yesterday.ToString("yyyy-MM-dd"));

            // Three days ago lies before the begin date and stays as seeded.
            Assert.Equal(new object[] { 5.0, 100.0 }, Db.WorkTime(1, Db.ThreeDaysAgo));
            Assert.Equal(new object[] { 6.0, 106.0 }, Db.WorkTime(1, Db.TwoDaysAgo));
            // Measured against two days ago as just rewritten.
            Assert.Equal(new object[] { 4.0, 110.0 }, Db.WorkTime(1, Db.Yesterday));
            // Vehicle 2's 500 - 100 = 400 hours is rejected: stored as 0 with the total kept, and
            // logged.
            Assert.Equal(new object[] { 0.0, 500.0 }, Db.WorkTime(2, Db.TwoDaysAgo));
            Assert.Equal(new object[] { 7.0, 77.0 }, Db.WorkTime(3, Db.TwoDaysAgo));
            Assert.Contains("机号:2 错误的当天工作小时数400", File.ReadAllText("ExceptionLog.txt"));
            // ErrLog.txt holds exactly two completion lines from this run.
            Assert.Equal(2, Regex.Matches(File.ReadAllText("ErrLog.txt"), "更新完毕").Count);
        }
    }
}
