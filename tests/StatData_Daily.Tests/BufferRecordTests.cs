/*
 * Runs the program with no arguments over seeded StatData_Daily rows, a Msg_Daily message and
 * Msg_BufferRecord rows. It then checks the rewritten work time and each record's state and stat
 * time. The second test makes every new StatData_Daily row fail its insert.
 */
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
            Db.Reset();
            Db.AddVehicle(1, 3.0);
            Db.AddVehicle(2, 3.0);
            Db.AddStat(1, Db.ThreeDaysAgo, 5, 100, null);
            Db.AddStat(1, Db.TwoDaysAgo, 0, 100, null);
            Db.AddStat(1, Db.Yesterday, 0, 100, null);
            Db.AddStat(2, Db.TwoDaysAgo, 7, 77, null);
            // The daily report for two days ago came in after midnight; its record is type 2, dated by MsgD_Date.
            Db.AddDaily(1, 1, Db.TwoDaysAgo, Db.Yesterday.AddMinutes(30), 105, null);
            // Record 3 already has state 1 and a stat time, so three days ago should stay as
            // seeded; records 1 and 2 start at state 0.
            Db.Query("insert into Msg_BufferRecord values (1, 1, $1, 2, 0, null), (2, 1, $2, 1, 0, null), (3, 1, $3, 1, 1, $3)", Db.Yesterday.AddMinutes(30), Db.Yesterday.AddHours(6), Db.ThreeDaysAgo.AddHours(6));

            Db.Run();

            Assert.Equal(new object[] { 5.0, 100.0 }, Db.WorkTime(1, Db.ThreeDaysAgo));
            // Two days ago becomes 105 - 100 = 5 hours; yesterday, with no message of its own,
            // keeps the total 105 and gets 105 - 105 = 0.
            Assert.Equal(new object[] { 5.0, 105.0 }, Db.WorkTime(1, Db.TwoDaysAgo));
            Assert.Equal(1, Db.Stat(1, Db.TwoDaysAgo)["SDD_DailyCM"]);
            Assert.Equal(new object[] { 0.0, 105.0 }, Db.WorkTime(1, Db.Yesterday));
            Assert.Equal(new object[] { 7.0, 77.0 }, Db.WorkTime(2, Db.TwoDaysAgo));
            // Still exactly two rows, one per vehicle: the rebuild replaces a day's row rather
            // than adding another.
            Assert.Equal(2, Db.Stats(Db.TwoDaysAgo).Length);
            DataTable records = Db.Query("select MsgBR_State, MsgBR_StatTime is not null from Msg_BufferRecord order by MsgBR_ID");
            Assert.Equal(new object[] { 1, true, 2, true, 1, true }, new object[] { records.Rows[0][0], records.Rows[0][1], records.Rows[1][0], records.Rows[1][1], records.Rows[2][0], records.Rows[2][1] });
        }

        [Fact]
        public void FailedInsert_KeepsTheDaysRowsAndLeavesTheRecordUnhandled()
        {
            Db.Reset();
            Db.AddVehicle(1, 3.0);
            Db.AddStat(1, Db.TwoDaysAgo, 5, 100, null);
            Db.AddStat(1, Db.Yesterday, 2, 102, null);
            Db.Query("insert into Msg_BufferRecord values (1, 1, $1, 1, 0, null)", Db.TwoDaysAgo.AddHours(6));
            // Stands for any failure of the insert: the table takes no new rows.
            Db.Query("alter table StatData_Daily add constraint refuse check (SDD_Vcl_ID < 0) not valid");
            // NOT VALID skips the seeded rows, so only rows the run writes break the check.
            try
            {
                Db.Run();
            }
            finally
            {
                // Dropped in finally, so an exception from Run still leaves the table usable for
                // the next test.
                Db.Query("alter table StatData_Daily drop constraint refuse");
            }

            // Both days keep their seeded values and the record stays at state 0.
            Assert.Equal(new object[] { 5.0, 100.0 }, Db.WorkTime(1, Db.TwoDaysAgo));
            Assert.Equal(new object[] { 2.0, 102.0 }, Db.WorkTime(1, Db.Yesterday));
            Assert.Equal(0, Db.Query("select MsgBR_State from Msg_BufferRecord").Rows[0][0]);
        }
    }
}
