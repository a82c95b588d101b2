using System;
using System.Data;
using System.IO;
using System.Xml;
using Npgsql;
using Xunit;

// Every test clears and arranges the one statdata database, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatData_Daily.Tests
{
    /// <summary>
    /// Arranges and reads rows in statdata, and starts the program as its command line does.
    /// </summary>
    static class Db
    {
        public static readonly DateTime Today = DateTime.Today;
        public static readonly DateTime Yesterday = Today.AddDays(-1);
        public static readonly DateTime TwoDaysAgo = Today.AddDays(-2);
        public static readonly DateTime ThreeDaysAgo = Today.AddDays(-3);

        static NpgsqlConnection Open()
        {
            XmlDocument xd = new XmlDocument();
            xd.Load("Config.xml");
            NpgsqlConnection conn = new NpgsqlConnection(xd.DocumentElement.ChildNodes[0].Attributes["Text"].Value);
            conn.Open();
            return conn;
        }

        /// <summary>
        /// Runs sql with the values as $1, $2, ...
        /// </summary>
        public static DataTable Query(string sql, params object[] values)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlCommand command = new NpgsqlCommand(sql, conn))
            {
                foreach (object value in values)
                {
                    command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
                }
                DataTable table = new DataTable();
                new NpgsqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        /// <summary>
        /// Empties every table and both logs.
        /// </summary>
        public static void Reset()
        {
            string tables = Query("select string_agg(tablename, ',') from pg_tables where schemaname = 'public'").Rows[0][0].ToString();
            Query("truncate " + tables + " restart identity");
            File.Delete("ExceptionLog.txt");
            File.Delete("ErrLog.txt");
        }

        /// <summary>
        /// A vehicle; with an edition, also its installed terminal of that edition.
        /// </summary>
        public static void AddVehicle(int id, double? edition)
        {
            Query("insert into VclInfo (Vcl_ID) values ($1)", id);
            if (edition == null) return;
            Query("insert into TmnlInfo (Tmnl_ID, Tmnl_SoftwareEdition) values ($1, $2)", id, edition);
            Query("insert into TmnlInstall (TmnlI_Vcl_ID, TmnlI_Tmnl_ID, TmnlI_BackoutTime) values ($1, $1, $2)", id, Today.AddYears(1));
        }

        /// <summary>
        /// A stored StatData_Daily row with its work time and fuel totals.
        /// </summary>
        public static void AddStat(int vehicle, DateTime date, double iWorkTime, double tWorkTime, double? tFuelCons)
        {
            Query("insert into StatData_Daily (SDD_Vcl_ID, SDD_Date, SDD_iWorkTime, SDD_tWorkTime, SDD_tFuelCons) values ($1, $2, $3, $4, $5)", vehicle, date, iWorkTime, tWorkTime, tFuelCons);
        }

        /// <summary>
        /// A daily message sent at msgTime for the day date.
        /// </summary>
        public static void AddDaily(int id, int vehicle, DateTime date, DateTime msgTime, double tWorkTime, double? tFuelCons)
        {
            Query("insert into Msg_Daily (MsgD_ID, MsgD_Vcl_ID, MsgD_Date, MsgD_MsgTime, MsgD_tWorkTime, MsgD_tFuelCons) values ($1, $2, $3, $4, $5, $6)", id, vehicle, date, msgTime, tWorkTime, tFuelCons);
        }

        /// <summary>
        /// The vehicles' StatData_Daily rows of a day, by vehicle.
        /// </summary>
        public static DataRow[] Stats(DateTime date)
        {
            return Query("select * from StatData_Daily where SDD_Date = $1 order by SDD_Vcl_ID, SDD_ID", date).Select();
        }

        public static DataRow Stat(int vehicle, DateTime date)
        {
            return Query("select * from StatData_Daily where SDD_Vcl_ID = $1 and SDD_Date = $2", vehicle, date).Rows[0];
        }

        /// <summary>
        /// The day's work time and the total work time stored for a vehicle.
        /// </summary>
        public static object[] WorkTime(int vehicle, DateTime date)
        {
            DataRow row = Stat(vehicle, date);
            return new object[] { row["SDD_iWorkTime"], row["SDD_tWorkTime"] };
        }

        /// <summary>
        /// Starts the program's entry point with these command-line arguments.
        /// </summary>
        public static void Run(params string[] args)
        {
            typeof(Statistics).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
