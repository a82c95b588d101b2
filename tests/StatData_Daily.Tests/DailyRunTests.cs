/*
 * Runs the program with no arguments and checks yesterday's StatData_Daily rows. It covers message
 * counts taken from midnight to midnight, work time from Msg_Timing for edition 2.0 and from
 * Msg_Daily for edition 3.0, and increments against the day before. Out-of-range work time is
 * stored as 0 and written to ExceptionLog.txt.
 */
using System;
using System.Data;
using System.IO;
using Xunit;

namespace StatData_Daily.Tests
{
    /// <summary>
    /// The daily run for yesterday, as the program starts it with no arguments.
    /// </summary>
    public class DailyRunTests
    {
        /// <summary>
        /// One Msg_Timing table per day, named by yesterday's date as yyyyMMdd.
        /// </summary>
        static readonly string Timing = "Msg_Timing_" + Db.Yesterday.ToString("yyyyMMdd");

        [Fact]
        public void DailyRun_WritesOneRowPerVehicleWithTheDaysIncrements()
        {
            Db.Reset();
            // 1: edition 2.0, work time from Msg_Timing; 2: edition 3.0, from Msg_Daily; 3: no terminal, no messages.
            Db.AddVehicle(1, 2.0);
            Db.AddVehicle(2, 3.0);
            Db.AddVehicle(3, null);
            Db.AddStat(1, Db.TwoDaysAgo, 5, 98, null);
            Db.AddStat(2, Db.TwoDaysAgo, 5, 1242, 1500);
            Db.AddStat(3, Db.TwoDaysAgo, 5, 50, 300);
            Db.Query("insert into " + Timing + " values (1, $1, 1, 100), (1, $2, 0, 104)", Db.Yesterday.AddHours(8), Db.Yesterday.AddHours(12));
            // Both messages belong to vehicle 2; the first argument is the message id.
            Db.AddDaily(1, 2, Db.Yesterday, Db.Yesterday.AddHours(12), 1247, 1510);
            Db.AddDaily(2, 2, Db.Yesterday, Db.Yesterday.AddHours(23), 1250.5, 1520);
            Db.Query("update StatData_Daily set SDD_P1Dst_1 = 10 where SDD_Vcl_ID = 2");
            Db.Query("insert into Msg_Pressure (MsgP_ID, MsgP_Vcl_ID, MsgP_Date, MsgP_P1Dst_1) values (1, 2, $1, 15)", Db.Yesterday);

            Db.Run();
            // The second run must replace rather than add: afterwards the day still holds exactly
            // one row per vehicle.
            Db.Run();

            DataRow[] rows = Db.Stats(Db.Yesterday);
            // Rows come ordered by vehicle. Vehicle 2's fields work out as 1250.5 - 1242 = 8.5
            // hours, 1520 - 1500 = 20 fuel and 15 - 10 = 5 pressure, against the pressure set on
            // its row from two days ago.
            Assert.Equal(new object[] { 1, 2, 3 }, Array.ConvertAll(rows, r => r["SDD_Vcl_ID"]));
            // Vehicle 1's two Msg_Timing rows give 1 in SDD_TimingCM and 1 in SDD_TurnOffCM, and
            // its work time is 104 - 98 = 6.
            Assert.Equal(new object[] { 1, 1, 0, 6.0, 104.0 }, new object[] { rows[0]["SDD_TimingCM"], rows[0]["SDD_TurnOffCM"], rows[0]["SDD_DailyCM"], rows[0]["SDD_iWorkTime"], rows[0]["SDD_tWorkTime"] });
            // The latest daily message counts against yesterday's stored totals.
            Assert.Equal(new object[] { 0, 2, 8.5, 1250.5, 20.0, 1520.0, 5.0, 15.0 }, new object[] { rows[1]["SDD_TimingCM"], rows[1]["SDD_DailyCM"], rows[1]["SDD_iWorkTime"], rows[1]["SDD_tWorkTime"], rows[1]["SDD_iFuelCons"], rows[1]["SDD_tFuelCons"], rows[1]["SDD_iP1Dst_1"], rows[1]["SDD_P1Dst_1"] });
            // With no messages the counts and increments are 0 and the totals carry forward.
            Assert.Equal(new object[] { 0, 0, 0.0, 50.0, 0.0, 300.0 }, new object[] { rows[2]["SDD_TimingCM"], rows[2]["SDD_DailyCM"], rows[2]["SDD_iWorkTime"], rows[2]["SDD_tWorkTime"], rows[2]["SDD_iFuelCons"], rows[2]["SDD_tFuelCons"] });
        }

        [Fact]
        public void MessageCounts_TakeTheDayFromMidnightToMidnight()
        {
            Db.Reset();
            Db.AddVehicle(1, null);
            // Faults count only with a content other than 8 to 11.
            Db.Query("insert into Msg_Fault values (1, 1, $1), (2, 1, $2), (3, 1, $3), (4, 1, $4)", Db.Yesterday, Db.Yesterday.AddHours(10), Db.Yesterday.AddHours(11), Db.Today);
            // Fault 1 (content 1) and fault 3 (contents 9 and 2) count; fault 2 has only 8 and 11,
            // and fault 4 is dated today.
            Db.Query("insert into Msg_Fault_Content values (1, 1), (2, 8), (2, 11), (3, 9), (3, 2), (4, 1)");
            foreach (string table in new string[] { "Msg_AntiTheft", "Msg_Maintain", "Msg_ResidualFuel", "Msg_LockReport" })
            {
                // Of each table's three rows, yesterday at midnight and at 23:00 count, while
                // today at midnight falls outside the day.
                Db.Query("insert into " + table + " values (1, $1), (1, $2), (1, $3)", Db.Yesterday, Db.Yesterday.AddHours(23), Db.Today);
            }

            Db.Run();

            DataRow row = Db.Stat(1, Db.Yesterday);
            Assert.Equal(new object[] { 2, 2, 2, 2, 2 }, new object[] { row["SDD_FaultCM"], row["SDD_AntiTheftCM"], row["SDD_MaintainCM"], row["SDD_ResidualFuelCM"], row["SDD_LockReportCM"] });
        }

        [Fact]
        public void TimingWorkTime_WithoutYesterdaysRow_IsTheDaysLastTotalLessItsFirst()
        {
            Db.Reset();
            Db.AddVehicle(1, 2.0);
            // Totals run 100, 103, 106 in time order; with no stored row for the day before, the
            // day's work is 106 - 100 = 6.
            Db.Query("insert into " + Timing + " values (1, $1, 1, 100), (1, $2, 0, 103), (1, $3, 1, 106)", Db.Yesterday.AddHours(6), Db.Yesterday.AddHours(9), Db.Yesterday.AddHours(15));

            Db.Run();

            Assert.Equal(new object[] { 6.0, 106.0 }, Db.WorkTime(1, Db.Yesterday));
        }

        [Fact]
        public void WorkTime_OutOfRange_IsStoredAsZeroAndLogged()
        {
            Db.Reset();
            // 1: 58 hours in a day from Msg_Daily; 2: a negative total, and so a negative day, from Msg_Timing.
            Db.AddVehicle(1, 3.0);
            Db.AddVehicle(2, 2.0);
            Db.AddStat(1, Db.TwoDaysAgo, 5, 1242, null);
            Db.AddStat(2, Db.TwoDaysAgo, 5, 10, null);
            // Vehicle 1's day is 1300 - 1242 = 58; vehicle 2's is -5 - 10 = -15.
            Db.AddDaily(1, 1, Db.Yesterday, Db.Yesterday.AddHours(23), 1300, null);
            Db.Query("insert into " + Timing + " values (2, $1, 1, -5)", Db.Yesterday.AddHours(8));

            Db.Run();

            // The rejected day is stored as 0 while the 1300 total stays; vehicle 2's negative
            // total is stored as 0 as well.
            Assert.Equal(new object[] { 0.0, 1300.0 }, Db.WorkTime(1, Db.Yesterday));
            Assert.Equal(new object[] { 0.0, 0.0 }, Db.WorkTime(2, Db.Yesterday));
            // These go to ExceptionLog.txt, each naming the vehicle and the rejected value.
            string log = File.ReadAllText("ExceptionLog.txt");
            Assert.Contains("机号:1 错误的当天工作小时数58", log);
            Assert.Contains("机号:2 错误的当天工作小时数-15", log);
            Assert.Contains("机号:2 错误的总工作小时数-5", log);
        }
    }
}
