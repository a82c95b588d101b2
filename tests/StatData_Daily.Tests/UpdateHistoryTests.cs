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
            DateTime yesterday = Db.Today.AddDays(-1);
            DateTime day2 = Db.Today.AddDays(-2);
            DateTime day3 = Db.Today.AddDays(-3);
            Db.Reset();
            Db.AddVehicle(1, 3.0);
            Db.AddVehicle(2, 3.0);
            Db.AddVehicle(3, 2.0);
            Db.AddStat(1, day3, 5, 100, null);
            Db.AddStat(1, day2, 0, 0, null);
            Db.AddStat(1, yesterday, 0, 0, null);
            Db.AddStat(2, day3, 5, 100, null);
            Db.AddStat(2, day2, 0, 0, null);
            Db.AddStat(3, day2, 7, 77, null);
            Db.AddDaily(1, 1, day2, day2.AddHours(23), 106, null);
            Db.AddDaily(2, 1, yesterday, yesterday.AddHours(23), 110, null);
            Db.AddDaily(3, 2, day2, day2.AddHours(23), 500, null);
            Db.AddDaily(4, 3, day2, day2.AddHours(23), 200, null);

            Db.Run(day2.ToString("yyyy-MM-dd"), yesterday.ToString("yyyy-MM-dd"));

            Assert.Equal(new object[] { 5.0, 100.0 }, new object[] { Db.Stat(1, day3)["SDD_iWorkTime"], Db.Stat(1, day3)["SDD_tWorkTime"] });
            Assert.Equal(new object[] { 6.0, 106.0 }, new object[] { Db.Stat(1, day2)["SDD_iWorkTime"], Db.Stat(1, day2)["SDD_tWorkTime"] });
            // Measured against day 2 as just rewritten.
            Assert.Equal(new object[] { 4.0, 110.0 }, new object[] { Db.Stat(1, yesterday)["SDD_iWorkTime"], Db.Stat(1, yesterday)["SDD_tWorkTime"] });
            Assert.Equal(new object[] { 0.0, 500.0 }, new object[] { Db.Stat(2, day2)["SDD_iWorkTime"], Db.Stat(2, day2)["SDD_tWorkTime"] });
            Assert.Equal(new object[] { 7.0, 77.0 }, new object[] { Db.Stat(3, day2)["SDD_iWorkTime"], Db.Stat(3, day2)["SDD_tWorkTime"] });
            Assert.Contains("机号:2 错误的当天工作小时数400", File.ReadAllText("ExceptionLog.txt"));
            Assert.Equal(2, Regex.Matches(File.ReadAllText("ErrLog.txt"), "更新完毕").Count);
        }
    }
}
