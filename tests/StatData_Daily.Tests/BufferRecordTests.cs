using System;
using System.Data;
using Xunit;

namespace StatData_Daily.Tests
{
    /// <summary>
    /// The rebuild of the days that a delayed message touches, which the program runs after the daily run.
    /// </summary>
    public class BufferRecordTests
    {
        [Fact]
        public void BufferedRecord_RebuildsThatVehiclesDaysFromTheMessagesDayAndMarksItsRecords()
        {
            DateTime yesterday = Db.Today.AddDays(-1);
            DateTime day2 = Db.Today.AddDays(-2);
            DateTime day3 = Db.Today.AddDays(-3);
            Db.Reset();
            Db.AddVehicle(1, 3.0);
            Db.AddVehicle(2, 3.0);
            Db.AddStat(1, day3, 5, 100, null);
            Db.AddStat(1, day2, 0, 100, null);
            Db.AddStat(1, yesterday, 0, 100, null);
            Db.AddStat(2, day2, 7, 77, null);
            // The daily report for day 2 came in after midnight; its record is type 2, dated by MsgD_Date.
            Db.AddDaily(1, 1, day2, yesterday.AddMinutes(30), 105, null);
            Db.Query("insert into Msg_BufferRecord values (1, 1, $1, 2, 0, null), (2, 1, $2, 1, 0, null), (3, 1, $3, 1, 1, $3)", yesterday.AddMinutes(30), yesterday.AddHours(6), day3.AddHours(6));

            Db.Run();

            Assert.Equal(new object[] { 5.0, 100.0 }, new object[] { Db.Stat(1, day3)["SDD_iWorkTime"], Db.Stat(1, day3)["SDD_tWorkTime"] });
            Assert.Equal(new object[] { 5.0, 105.0, 1 }, new object[] { Db.Stat(1, day2)["SDD_iWorkTime"], Db.Stat(1, day2)["SDD_tWorkTime"], Db.Stat(1, day2)["SDD_DailyCM"] });
            Assert.Equal(new object[] { 0.0, 105.0 }, new object[] { Db.Stat(1, yesterday)["SDD_iWorkTime"], Db.Stat(1, yesterday)["SDD_tWorkTime"] });
            Assert.Equal(new object[] { 7.0, 77.0 }, new object[] { Db.Stat(2, day2)["SDD_iWorkTime"], Db.Stat(2, day2)["SDD_tWorkTime"] });
            Assert.Equal(2, Db.Stats(day2).Length);
            DataTable records = Db.Query("select MsgBR_State, MsgBR_StatTime is not null from Msg_BufferRecord order by MsgBR_ID");
            Assert.Equal(new object[] { 1, true, 2, true, 1, true }, new object[] { records.Rows[0][0], records.Rows[0][1], records.Rows[1][0], records.Rows[1][1], records.Rows[2][0], records.Rows[2][1] });
        }
    }
}
