/*
 * Builds one StatData_Daily row in SQL Server per vehicle for a day, from that day's raw message
 * tables and the previous day's stored totals, and rebuilds later days for vehicles whose messages
 * arrived late. The daily run deletes the day's rows inside a transaction, reads work-hour,
 * message-count, daily-report and pressure data into DataTables, merges them per vehicle into new
 * rows and commits them through a command builder. It then reads pending Msg_BufferRecord entries
 * and, per vehicle, deletes and rebuilds every day from the delayed message's day onward, marking
 * the record once that succeeds. Given a begin and an end date on the command line, it instead
 * rewrites only the stored work-hour columns over that range for vehicles whose terminal edition
 * is at least 2.5. All queries share one connection and one SqlDataAdapter whose SelectCommand
 * text each call overwrites, so calls run strictly one after another.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Data;
using System.Data.SqlClient;

namespace StatData_Daily
{
    /// <summary>
    /// Every database method here sends its SQL through the one shared adapter.SelectCommand and
    /// replaces its CommandText, and sometimes its parameters. The methods must therefore run one
    /// at a time, and a command builder's Update must run while the query it should mirror is still
    /// the current text.
    /// </summary>
    class Statistics
    {
        /// <summary>
        /// The shared connection is built from Config.xml by DataStatistics or UpdateHistory. From
        /// Delete_StatData_Daily to the end of Insert_StatData_Daily it stays open and carries the
        /// transaction. At other times it is closed, and Fill or Update open it for the call and
        /// close it again.
        /// </summary>
        SqlConnection conn;
        /// <summary>
        /// This adapter's SelectCommand is reused for every select, delete and update statement in
        /// the class, so its 300-second timeout applies to all of them. SqlCommandBuilder instances
        /// attach to it to produce the INSERT and UPDATE statements that Update sends.
        /// </summary>
        private SqlDataAdapter adapter;
        /// <summary>
        /// Receives progress and database-error messages. Work-hour range problems go to the
        /// separate ErrMessage method instead.
        /// </summary>
        private ErrLog err;

        /// <summary>
        /// 统计方法
        /// </summary>
        /// <param name="time">要统计的日期</param>
        public void DataStatistics(DateTime time)
        {
            // Reads the connection string from Config.xml in the working directory. The root
            // element must be Conn, and its first child must carry a Text attribute. Otherwise
            // Item(0) or the attribute lookup throws, and nothing here catches it.
            XmlDocument xd = new XmlDocument();
            xd.Load("Config.xml");
            XmlNodeList list = xd.SelectNodes("Conn");
            XmlNodeList attlist = list.Item(0).ChildNodes;
            string connectionString = attlist[0].Attributes["Text"].Value;
            xd = null;
            // The connection, adapter and logger created here stay in the fields for BufferRecord,
            // which runs afterwards and does not set them up again.
            conn = new SqlConnection(connectionString);
            adapter = new SqlDataAdapter("", conn);
            adapter.SelectCommand.CommandTimeout = 300;
            err = new ErrLog();

            ConsoleMessage("程序开始执行");
            err.ErrMessage("程序开始执行[" + time + "]");

            //查询之前是否统计过有没有统计的话正常插入。有统计过就删除当天统计数据
            ConsoleMessage("删除" + time + "当天统计数据");
            // Passing -1 removes the day's rows for every vehicle. The call also opens the
            // connection and starts the transaction that Insert_StatData_Daily commits, so it has
            // to come directly before the insert.
            Delete_StatData_Daily(time, -1);

            //插入当天得统计数据
            //统计方法
            ConsoleMessage("插入StatData_Daily数据");
            // C# evaluates arguments left to right, so the timing, message-count, daily-report and
            // pressure queries run in that order on the open connection before the insert body
            // starts. Those that read StatData_Daily use the previous day's rows, so the delete
            // above does not change what they return.
            Insert_StatData_Daily(time, Get_Msg_Timing(time,-1), Get_CM(time,-1), Get_Msg_Daily(time,-1),Get_Pressure(time,-1));
            ConsoleMessage("程序执行完毕");
            err.ErrMessage("程序执行完毕");
        }

        ///<param name="time">要统计的日期</param>
        public void BufferRecord(DateTime time)
        {
            ConsoleMessage("查找缓存信息");
            //插入之前需要检查statData比如设备修改信息。国产化日期，改过去修功能会造成统计数据不一致
            DataTable dtBufferRecord = CheckRcvRecord(time);
            // An empty table means no pending delayed messages, and then nothing is rebuilt or
            // marked.
            if (dtBufferRecord.Rows.Count > 0)
            {
                // The initial value is never used; every row that passes the check below assigns
                // insert_time before the loop.
                DateTime insert_time = new DateTime();
                // Rows arrive in message-time order, so vehicles are rebuilt in the order of their
                // earliest pending message.
                for (int i = 0; i < dtBufferRecord.Rows.Count; i++)
                {
                    // Rows come back ordered by message time, not by vehicle, so a row is skipped
                    // unless it is the vehicle's earliest row anywhere in the table.
                    if (dtBufferRecord.Select("MsgBR_Vcl_ID = " + dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"], "MsgBR_MsgTime")[0] != dtBufferRecord.Rows[i]) continue;//seqment=0的时候取多次报警的第一次
                    // For records with MsgBR_Type 2 the rebuild starts at the joined Msg_Daily
                    // row's MsgD_Date. For any other type it starts at the date of the record's
                    // own message time. Only the date part is kept. For example, a message at
                    // 14:20 gives insert_time at 00:00 of that day.
                    if (dtBufferRecord.Rows[i]["MsgBR_Type"].ToString().Trim() == "2")
                        insert_time = DateTime.Parse(dtBufferRecord.Rows[i]["MsgD_Date"].ToString()).Date;
                    else
                        insert_time = DateTime.Parse(dtBufferRecord.Rows[i]["MsgBR_MsgTime"].ToString()).Date;
                    Console.WriteLine("得到" + dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"] + "，" + insert_time + "的缓存信息，重新统计这天到当天的信息。");
                    // Days are rebuilt in forward order, from the day of the delayed message up to
                    // the run day inclusive. Each day's increments are measured against the totals
                    // stored for the previous day. If a day were skipped or done out of order,
                    // every later day would be measured against stale totals, so a day whose
                    // insert fails ends the rebuild.
                    bool inserted = true;
                    // insert_time is a midnight while time keeps the run's clock time, so the day
                    // of time itself still passes the check. Example: with time at 02:00 on day D
                    // and a delayed message on day D-2, the loop rebuilds D-2, D-1 and D, which is
                    // three iterations.
                    while (inserted && insert_time <= time)
                    {
                        //查询之前是否统计过有没有统计的话正常插入。有统计过就删除从报警当天到今天的统计数据
                        ConsoleMessage("删除" + dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"] + "，" + insert_time + "的统计数据");
                        // With a real vehicle ID the delete removes only that vehicle's row for
                        // the day and leaves other vehicles' statistics in place.
                        Delete_StatData_Daily(insert_time, int.Parse(dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"].ToString()));
                        //插入当天得统计数据
                        ConsoleMessage("插入" + dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"] + "，" + insert_time + "重新统计的数据");
                        // All four reads get the same vehicle filter, so Insert_StatData_Daily
                        // builds a single row. A false result stops the while loop once
                        // insert_time has been advanced.
                        inserted = Insert_StatData_Daily(insert_time, Get_Msg_Timing(insert_time, int.Parse(dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"].ToString())), Get_CM(insert_time, int.Parse(dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"].ToString())), Get_Msg_Daily(insert_time, int.Parse(dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"].ToString())), Get_Pressure(insert_time, int.Parse(dtBufferRecord.Rows[i]["MsgBR_Vcl_ID"].ToString())));
                        insert_time = insert_time.AddDays(1);
                    }
                    // The record is marked only after every day up to the run day has been
                    // rebuilt. UpdateRcvRecord sets this record to state 1 and sets all other not
                    // yet stamped records of the same vehicle to state 2. One rebuild therefore
                    // covers every delayed message of that vehicle. After a failed day the record
                    // stays unhandled, so the next run rebuilds it again.
                    if (inserted) UpdateRcvRecord(dtBufferRecord.Rows[i]["MsgBR_ID"].ToString());
                }
                ConsoleMessage("重新统计缓存程序执行完毕");
            }
        }

        /// <summary>
        /// 统计方法
        /// </summary>
        /// <param name="begTime">开始日期</param>
        /// <param name="endTime">结束日期</param>
        private void UpdateHistory(DateTime begTime, DateTime endTime)
        {
            // UpdateHistory builds its own logger, connection and adapter from Config.xml in the
            // same way as DataStatistics. It never opens a transaction, so each Fill and Update
            // opens and closes the connection itself.
            err = new ErrLog();
            try
            {

                XmlDocument xd = new XmlDocument();
                xd.Load("Config.xml");
                XmlNodeList list = xd.SelectNodes("Conn");
                XmlNodeList attlist = list.Item(0).ChildNodes;
                string connectionString = attlist[0].Attributes["Text"].Value;
                xd = null;
                conn = new SqlConnection(connectionString);
                adapter = new SqlDataAdapter("", conn);
                adapter.SelectCommand.CommandTimeout = 300;


                DataTable table_Daily;
                DataTable table_SDD;
                DataRow dr_Daily;
                Double iWorkTime;
                Double tWorkTime;
                string vehicleID;
                // The range is inclusive and compared by date only. A begin date two days before
                // the end date processes three days; a begin date after the end date processes
                // none.
                while (begTime.Date <= endTime.Date)
                {
                    ConsoleMessage("开始读取日志...[" + begTime + "]");
                    err.ErrMessage("开始读取日志...[" + begTime + "]");
                    // A failed read here is not retried. The exception leaves the loop, the outer
                    // catch logs it, and the remaining days of the range are skipped.
                    table_Daily = Get_Msg_DailyForUpdate(begTime);
                    ConsoleMessage("读取统计...");
                    err.ErrMessage("读取统计...");
                    // This must be the last query set on the adapter before Update runs, because
                    // the command builder derives its UPDATE statement from the SelectCommand text
                    // that is current at that moment.
                    table_SDD = Get_SDDForUpdate(begTime);
                    // Only rows of vehicles found in table_Daily are assigned. The rest stay
                    // Unchanged, and Update sends no statement for them.
                    foreach (DataRow dr_SDD in table_SDD.Rows)
                    {
                        vehicleID = dr_SDD["SDD_VCL_ID"].ToString();
                        dr_Daily = table_Daily.Rows.Find(vehicleID);
                        if (dr_Daily != null)
                        {
                            iWorkTime = Convert.ToDouble(dr_Daily["MsgD_iWorkTime"]);
                            tWorkTime = Convert.ToDouble(dr_Daily["MsgD_tWorkTime"]);
                            // Daily hours outside 0 to 24 and negative totals are logged to
                            // ExceptionLog.txt and stored as 0, each check on its own. Example: a
                            // stored total of 1242.0 for yesterday and a reported 1250.5 today
                            // give 8.5 hours, which is kept. With no stored row for yesterday the
                            // difference is 1250.5, which exceeds 24 and becomes 0, while the
                            // total 1250.5 is kept.
                            if (iWorkTime < 0 || iWorkTime > 24)
                            {
                                ErrMessage("时间:" + begTime.Date + " 机号:" + vehicleID + " 错误的当天工作小时数" + iWorkTime);
                                iWorkTime = 0;
                            }
                            if (tWorkTime < 0)
                            {
                                ErrMessage("时间:" + begTime.Date + " 机号:" + vehicleID + " 错误的总工作小时数" + tWorkTime);
                                tWorkTime = 0;
                            }
                            dr_SDD["SDD_tWorkTime"] = tWorkTime;
                            dr_SDD["SDD_iWorkTime"] = iWorkTime;
                        }
                    }
                    // A new builder is attached for each day. To produce UPDATE statements,
                    // SqlCommandBuilder needs a primary key or unique column among the columns of
                    // the Get_SDDForUpdate query.
                    SqlCommandBuilder sqlCommandB = new SqlCommandBuilder(adapter);
                    try
                    {
                        // Update sends one UPDATE per modified row. No transaction is used, so
                        // rows sent before a failing one keep their new values. The failure is
                        // logged and the loop still moves on to the next day.
                        adapter.Update(table_SDD);
                        ConsoleMessage("更新完毕");
                        err.ErrMessage("更新完毕");
                    }
                    catch (Exception ex)
                    {
                        ConsoleMessage("更新失败[" + ex.Message + "]");
                        err.ErrMessage("更新失败[" + ex.Message + "]");
                    }
                    begTime = begTime.AddDays(1);
                }
            }
            catch (Exception ex)
            {
                err.ErrMessage(ex.Message);
            }

        }

        #region UPDATE 方法
        private DataTable Get_Msg_DailyForUpdate(DateTime time)
        {
            // Covers vehicles whose current terminal edition is at least 2.5 and that already have
            // a StatData_Daily row for the day. It reads the latest Msg_Daily report of the day
            // (highest MsgD_ID) and yesterday's stored row. MsgD_tWorkTime falls back to
            // yesterday's total and then to 0. MsgD_iWorkTime is 0 when there is no report;
            // otherwise it is the reported total minus yesterday's total, or minus 0 when
            // yesterday has no row.
            string sql = "select Vcl_ID, isnull(MsgD_tWorkTime,isnull(zt.SDD_tWorkTime,0)) MsgD_tWorkTime, case when MsgD_tWorkTime is null then 0 else isnull(MsgD_tWorkTime,0)-isnull(zt.SDD_tWorkTime,0) end MsgD_iWorkTime from VclInfo left join " +
                                "((select max(MsgD_ID) MsgD_ID from Msg_Daily where MsgD_Date='" + time.ToString("yyyy-MM-dd") + "' group by MsgD_Vcl_ID " +
                                ") d inner join Msg_Daily on d.MsgD_ID=Msg_Daily.MsgD_ID) on Vcl_ID=MsgD_Vcl_ID " +
                                "left outer join StatData_Daily zt on zt.SDD_Vcl_ID = Vcl_ID and zt.SDD_Date='" + time.AddDays(-1).ToString("yyyy-MM-dd") + "' " +
                                "left outer join StatData_Daily jt on jt.SDD_Vcl_ID = Vcl_ID and jt.SDD_Date='" + time.ToString("yyyy-MM-dd") + "' " +
                                "left join TmnlInstall on TmnlI_Vcl_ID=Vcl_ID and TmnlI_BackoutTime>GETDATE() " +
                                "left join TmnlInfo on TmnlI_Tmnl_ID=Tmnl_ID where isnull(Tmnl_SoftwareEdition,0)>=2.5 and isnull(len(jt.SDD_Date),0)>0";

            adapter.SelectCommand.CommandText = sql;
            DataTable table_Daily = new DataTable();
            adapter.Fill(table_Daily);
            // Setting Unique throws if the query returns any Vcl_ID more than once, and that
            // exception ends the range in UpdateHistory. The key lets UpdateHistory look up each
            // vehicle's row with Find.
            table_Daily.Columns["Vcl_ID"].Unique = true;
            table_Daily.PrimaryKey = new DataColumn[] { table_Daily.Columns["Vcl_ID"] };
            return table_Daily;
        }

        private DataTable Get_SDDForUpdate(DateTime date)
        {
            // Selects the day's stored rows with the SDD_ID column and the two work-hour columns
            // only. The rows are limited to vehicles whose currently installed terminal has an
            // edition of 2.5 or above; a vehicle without a current install counts as edition 0 and
            // is left out.
            adapter.SelectCommand.CommandText = "select SDD_ID,SDD_Vcl_ID,SDD_tWorkTime,SDD_iWorkTime from StatData_Daily WHERE SDD_DATE='" + date.ToString("yyyy-MM-dd") + "' and SDD_Vcl_ID in (select Vcl_ID from VclInfo left join TmnlInstall on TmnlI_Vcl_ID=Vcl_ID and TmnlI_BackoutTime>GETDATE() left join TmnlInfo on TmnlI_Tmnl_ID=Tmnl_ID where isnull(Tmnl_SoftwareEdition,0)>=2.5)";
            DataTable table = new DataTable();
            adapter.Fill(table);
            // DataColumnCollection lookups fall back to a case-insensitive match, so SDD_VCL_ID
            // resolves to the SDD_Vcl_ID column the query returns. The same applies to the row
            // lookup in UpdateHistory.
            table.Columns["SDD_VCL_ID"].Unique = true;
            table.PrimaryKey = new DataColumn[] { table.Columns["SDD_VCL_ID"] };
            return table;
        }
        #endregion

        private void ConsoleMessage(string message)
        {
            // Writes a timestamped line to the console only; nothing here goes to a file.
            Console.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
        }

        #region 插入统计数据
        /// <summary>
        /// 插入统计数据
        /// </summary>
        private bool Insert_StatData_Daily(DateTime time, DataTable table_Timing, DataTable table_CM, DataTable table_Daily, DataTable table_Pressure)
        {

            // Starts from an empty table that has the StatData_Daily columns, so each new row
            // already has the columns the builder's INSERT will read.
            DataTable dt_StatData_Daily = Get_StatData_Daily_Clone();
            //设置主建
            Add_PrimaryKey(table_Timing, "Vcl_ID");
            // These keys let the per-vehicle loop use Contains and Find by the Vcl_ID of each
            // table_CM row; table_CM needs no key because it is walked by index. A duplicate
            // Vcl_ID in any keyed table makes the key assignment throw, and that exception is not
            // caught in this method.
            Add_PrimaryKey(table_Daily, "Vcl_ID");
            Add_PrimaryKey(table_Pressure, "Vcl_ID");


            DataRow dr;
            string softwareEdition = "";
            // One output row is built per table_CM row. Get_CM starts from VclInfo with left
            // joins, so every vehicle it returns gets a row, with zero counts when it sent nothing
            // that day.
            for (int i = 0; i < table_CM.Rows.Count; i++)
            {
                // Reset for each vehicle so that an edition found for the previous vehicle is not
                // reused.
                softwareEdition = "";
                dr = dt_StatData_Daily.NewRow();
                dr["SDD_Vcl_ID"] = table_CM.Rows[i]["Vcl_ID"];
                dr["SDD_Date"] = time.Date;
                dr["SDD_TimingCM"] = table_CM.Rows[i]["timingCM"];
                dr["SDD_TurnOffCM"] = table_CM.Rows[i]["turnOffCM"];
                dr["SDD_DailyCM"] = table_CM.Rows[i]["dailyCM"];
                dr["SDD_FaultCM"] = table_CM.Rows[i]["faultCM"];
                dr["SDD_AntiTheftCM"] = table_CM.Rows[i]["antiCM"];
                dr["SDD_MaintainCM"] = table_CM.Rows[i]["maintainCM"];
                dr["SDD_ResidualFuelCM"] = table_CM.Rows[i]["residualCM"];
                dr["SDD_LockReportCM"] = table_CM.Rows[i]["lockCM"];

                // The current-terminal query runs once for the check and again for the value. When
                // several terminals match, the first row returned is used.
                if (getSoftwareEdition(table_CM.Rows[i]["Vcl_ID"].ToString()).Rows.Count > 0)
                {
                    softwareEdition = getSoftwareEdition(table_CM.Rows[i]["Vcl_ID"].ToString()).Rows[0]["Tmnl_SoftwareEdition"].ToString();
                }
                // An empty edition, from no matching terminal or a null value, or an edition below
                // 2.5 takes the work hours from the timing messages. An edition of 2.5 and above
                // takes them from the daily report further down. For example, "2.4" uses this
                // branch and "2.5" the later one. The || short-circuits, so double.Parse never
                // receives the empty string.
                if (softwareEdition.Equals("") || double.Parse(softwareEdition.Trim()) < 2.5)
                {
                    if (table_Timing.Rows.Contains(table_CM.Rows[i]["Vcl_ID"]))
                    {
                        DataRow dr_Timing = table_Timing.Rows.Find(table_CM.Rows[i]["Vcl_ID"]);
                        double iWorkTime;
                        double tWorkTime;
                        try
                        {
                            iWorkTime = Convert.ToDouble(dr_Timing["iWorkTime"]);
                            tWorkTime = Convert.ToDouble(dr_Timing["MsgT_tWorkTime"]);
                            if (iWorkTime < 0 || iWorkTime > 24)
                            {
                                ErrMessage("时间:" + time.Date + " 机号:" + table_CM.Rows[i]["Vcl_ID"] + " 错误的当天工作小时数" + iWorkTime);
                                iWorkTime = 0;

                            }

                            if (tWorkTime < 0)
                            {
                                ErrMessage("时间:" + time.Date + " 机号:" + table_CM.Rows[i]["Vcl_ID"] + " 错误的总工作小时数" + tWorkTime);
                                tWorkTime = 0;
                            }
                           
                            dr["SDD_iWorkTime"] = iWorkTime;
                            dr["SDD_tWorkTime"] = tWorkTime;
                        }
                        catch
                        {
                            dr["SDD_iWorkTime"] = 0;
                            dr["SDD_tWorkTime"] = 0;
                        }
                    }
                    else
                    {
                        dr["SDD_iWorkTime"] = 0;
                        dr["SDD_tWorkTime"] = 0;
                    }
                }
                // The increments and cumulative totals are copied exactly as Get_Msg_Daily
                // computed them; no arithmetic happens here.
                if (table_Daily.Rows.Contains(table_CM.Rows[i]["Vcl_ID"]))
                {
                    DataRow dr_Daily = table_Daily.Rows.Find(table_CM.Rows[i]["Vcl_ID"]);
                    dr["SDD_iFuelCons"] = dr_Daily["iFuelCons"];
                    dr["SDD_iOperationTime"] = dr_Daily["iOperationTime"];
                    dr["SDD_iSlingTime"] = dr_Daily["iSlingTime"];
                    dr["SDD_iTurningTime"] = dr_Daily["iTurningTime"];
                    dr["SDD_iWalkTime"] = dr_Daily["iWalkTime"];
                    dr["SDD_iSPHTime"] = dr_Daily["iSPHTime"];
                    dr["SDD_iSPLTime"] = dr_Daily["iSPLTime"];
                    dr["SDD_iHHTime"] = dr_Daily["iHHTime"];
                    dr["SDD_iHLTime"] = dr_Daily["iHLTime"];
                    dr["SDD_iAHTime"] = dr_Daily["iAHTime"];
                    dr["SDD_iALTime"] = dr_Daily["iALTime"];
                    dr["SDD_iBTime"] = dr_Daily["iBTime"];
                    dr["SDD_iCTime"] = dr_Daily["iCTime"];
                    dr["SDD_iWaterTmprtSgmt1"] = dr_Daily["iWaterTmprtSgmt1"];
                    dr["SDD_iWaterTmprtSgmt2"] = dr_Daily["iWaterTmprtSgmt2"];
                    dr["SDD_iWaterTmprtSgmt3"] = dr_Daily["iWaterTmprtSgmt3"];
                    dr["SDD_iWaterTmprtSgmt4"] = dr_Daily["iWaterTmprtSgmt4"];
                    dr["SDD_iWaterTmprtSgmt5"] = dr_Daily["iWaterTmprtSgmt5"];
                    dr["SDD_iWaterTmprtSgmt6"] = dr_Daily["iWaterTmprtSgmt6"];
                    dr["SDD_iWaterTmprtSgmt7"] = dr_Daily["iWaterTmprtSgmt7"];
                    dr["SDD_iLoadRateSgmt1"] = dr_Daily["iLoadRateSgmt1"];
                    dr["SDD_iLoadRateSgmt2"] = dr_Daily["iLoadRateSgmt2"];
                    dr["SDD_iLoadRateSgmt3"] = dr_Daily["iLoadRateSgmt3"];
                    dr["SDD_iLoadRateSgmt4"] = dr_Daily["iLoadRateSgmt4"];
                    dr["SDD_iLoadRateSgmt5"] = dr_Daily["iLoadRateSgmt5"];
                    dr["SDD_iLoadRateSgmt6"] = dr_Daily["iLoadRateSgmt6"];
                    dr["SDD_iLoadRateSgmt7"] = dr_Daily["iLoadRateSgmt7"];

                    // These position, signal and extreme-value fields get no fallback in
                    // Get_Msg_Daily. On a day without a daily report they are therefore DBNull,
                    // even though the totals carry yesterday's values forward.
                    dr["SDD_Lo"] = dr_Daily["MsgD_Lo"];
                    dr["SDD_La"] = dr_Daily["MsgD_La"];
                    dr["SDD_Satellite"] = dr_Daily["MsgD_Satellite"];
                    dr["SDD_Speed"] = dr_Daily["MsgD_Speed"];
                    dr["SDD_GSMSignal"] = dr_Daily["MsgD_GSMSignal"];
                    dr["SDD_Province"] = dr_Daily["MsgD_Province"];
                    dr["SDD_City"] = dr_Daily["MsgD_City"];
                    dr["SDD_County"] = dr_Daily["MsgD_County"];
                    dr["SDD_AreaDirection"] = dr_Daily["MsgD_AreaDirection"];
                    dr["SDD_AreaDistance"] = dr_Daily["MsgD_AreaDistance"];
                    dr["SDD_maxWaterTmprt"] = dr_Daily["MsgD_maxWaterTmprt"];
                    dr["SDD_maxFuelTmprt"] = dr_Daily["MsgD_maxFuelTmprt"];
                    dr["SDD_maxInhaleTmprt"] = dr_Daily["MsgD_maxInhaleTmprt"];
                    dr["SDD_maxPressurizeTmprt"] = dr_Daily["MsgD_maxPressurizeTmprt"];
                    dr["SDD_maxFluidTmprt"] = dr_Daily["MsgD_maxFluidTmprt"];
                    dr["SDD_minWaterTmprt"] = dr_Daily["MsgD_minWaterTmprt"];
                    dr["SDD_minBarometric"] = dr_Daily["MsgD_minBarometric"];
                    dr["SDD_tFuelCons"] = dr_Daily["MsgD_tFuelCons"];
                    dr["SDD_tOperationTime"] = dr_Daily["MsgD_tOperationTime"];
                    dr["SDD_tSlingTime"] = dr_Daily["MsgD_tSlingTime"];
                    dr["SDD_tTurningTime"] = dr_Daily["MsgD_tTurningTime"];
                    dr["SDD_tWalkTime"] = dr_Daily["MsgD_tWalkTime"];
                    dr["SDD_tSPHTime"] = dr_Daily["MsgD_tSPHTime"];
                    dr["SDD_tSPLTime"] = dr_Daily["MsgD_tSPLTime"];
                    dr["SDD_tHHTime"] = dr_Daily["MsgD_tHHTime"];
                    dr["SDD_tHLTime"] = dr_Daily["MsgD_tHLTime"];
                    dr["SDD_tAHTime"] = dr_Daily["MsgD_tAHTime"];
                    dr["SDD_tALTime"] = dr_Daily["MsgD_tALTime"];
                    dr["SDD_tBTime"] = dr_Daily["MsgD_tBTime"];
                    dr["SDD_tCTime"] = dr_Daily["MsgD_tCTime"];
                    dr["SDD_WaterTmprtSgmt1"] = dr_Daily["MsgD_WaterTmprtSgmt1"];
                    dr["SDD_WaterTmprtSgmt2"] = dr_Daily["MsgD_WaterTmprtSgmt2"];
                    dr["SDD_WaterTmprtSgmt3"] = dr_Daily["MsgD_WaterTmprtSgmt3"];
                    dr["SDD_WaterTmprtSgmt4"] = dr_Daily["MsgD_WaterTmprtSgmt4"];
                    dr["SDD_WaterTmprtSgmt5"] = dr_Daily["MsgD_WaterTmprtSgmt5"];
                    dr["SDD_WaterTmprtSgmt6"] = dr_Daily["MsgD_WaterTmprtSgmt6"];
                    dr["SDD_WaterTmprtSgmt7"] = dr_Daily["MsgD_WaterTmprtSgmt7"];
                    dr["SDD_LoadRateSgmt1"] = dr_Daily["MsgD_LoadRateSgmt1"];
                    dr["SDD_LoadRateSgmt2"] = dr_Daily["MsgD_LoadRateSgmt2"];
                    dr["SDD_LoadRateSgmt3"] = dr_Daily["MsgD_LoadRateSgmt3"];
                    dr["SDD_LoadRateSgmt4"] = dr_Daily["MsgD_LoadRateSgmt4"];
                    dr["SDD_LoadRateSgmt5"] = dr_Daily["MsgD_LoadRateSgmt5"];
                    dr["SDD_LoadRateSgmt6"] = dr_Daily["MsgD_LoadRateSgmt6"];
                    dr["SDD_LoadRateSgmt7"] = dr_Daily["MsgD_LoadRateSgmt7"];
                    // For an edition of 2.5 or above, the daily report's work hours replace those
                    // of the timing branch, with the same range checks. Below 2.5 the values set
                    // earlier are left as they are.
                    if (!softwareEdition.Equals("") && double.Parse(softwareEdition.Trim()) >= 2.5)
                    {
                        double iWorkTime;
                        double tWorkTime;
                        try
                        {
                            // Both columns come from the query as non-null numbers, through isnull
                            // and the CASE expression, so the catch applies only to values that
                            // cannot be converted to double.
                            iWorkTime = Convert.ToDouble(dr_Daily["MsgD_iWorkTime"]);
                            tWorkTime = Convert.ToDouble(dr_Daily["MsgD_tWorkTime"]);
                            if (iWorkTime < 0 || iWorkTime > 24)
                            {
                                ErrMessage("时间:" + time.Date + " 机号:" + table_CM.Rows[i]["Vcl_ID"] + " 错误的当天工作小时数" + iWorkTime);
                                iWorkTime = 0;
                            }

                            if (tWorkTime < 0)
                            {
                                ErrMessage("时间:" + time.Date + " 机号:" + table_CM.Rows[i]["Vcl_ID"] + " 错误的总工作小时数" + tWorkTime);
                                tWorkTime = 0;
                            }

                            dr["SDD_iWorkTime"] = iWorkTime;
                            dr["SDD_tWorkTime"] = tWorkTime;
                        }
                        catch
                        {
                            dr["SDD_iWorkTime"] = 0;
                            dr["SDD_tWorkTime"] = 0;
                        }
                    }




                    // These five extremes come from Get_Msg_Daily, with yesterday's stored value
                    // as fallback.
                    dr["SDD_maxOilPress"] = dr_Daily["MsgD_maxOilPress"];
                    dr["SDD_maxIntakePress"] = dr_Daily["MsgD_maxIntakePress"];
                    dr["SDD_minFuelTmprt"] = dr_Daily["MsgD_minFuelTmprt"];
                    dr["SDD_minOilPress"] = dr_Daily["MsgD_minOilPress"];
                    dr["SDD_SniffMinTmprt"] = dr_Daily["MsgD_SniffMinTmprt"];

                }
                else
                {
                    // Without a daily row the increments and the five extremes below are stored as
                    // 0. The cumulative totals and position columns are not assigned, so they keep
                    // the new row's default, which is DBNull for columns created by Fill.
                    dr["SDD_iFuelCons"] = 0;
                    dr["SDD_iOperationTime"] = 0;
                    dr["SDD_iSlingTime"] = 0;
                    dr["SDD_iTurningTime"] = 0;
                    dr["SDD_iWalkTime"] = 0;
                    dr["SDD_iSPHTime"] = 0;
                    dr["SDD_iSPLTime"] = 0;
                    dr["SDD_iHHTime"] = 0;
                    dr["SDD_iHLTime"] = 0;
                    dr["SDD_iAHTime"] = 0;
                    dr["SDD_iALTime"] = 0;
                    dr["SDD_iBTime"] = 0;
                    dr["SDD_iCTime"] = 0;
                    dr["SDD_iWaterTmprtSgmt1"] = 0;
                    dr["SDD_iWaterTmprtSgmt2"] = 0;
                    dr["SDD_iWaterTmprtSgmt3"] = 0;
                    dr["SDD_iWaterTmprtSgmt4"] = 0;
                    dr["SDD_iWaterTmprtSgmt5"] = 0;
                    dr["SDD_iWaterTmprtSgmt6"] = 0;
                    dr["SDD_iWaterTmprtSgmt7"] = 0;
                    dr["SDD_iLoadRateSgmt1"] = 0;
                    dr["SDD_iLoadRateSgmt2"] = 0;
                    dr["SDD_iLoadRateSgmt3"] = 0;
                    dr["SDD_iLoadRateSgmt4"] = 0;
                    dr["SDD_iLoadRateSgmt5"] = 0;
                    dr["SDD_iLoadRateSgmt6"] = 0;
                    dr["SDD_iLoadRateSgmt7"] = 0;
                    // Work hours are zeroed here only for an edition of 2.5 and above. Older
                    // editions keep the values from the timing branch.
                    if (!softwareEdition.Equals("") && double.Parse(softwareEdition.Trim()) >= 2.5)
                    {
                        dr["SDD_iWorkTime"] = 0;
                        dr["SDD_tWorkTime"] = 0;
                    }
                    dr["SDD_maxOilPress"] = 0;
                    dr["SDD_maxIntakePress"] = 0;
                    dr["SDD_minFuelTmprt"] = 0;
                    dr["SDD_minOilPress"] = 0;
                    dr["SDD_SniffMinTmprt"] = 0;
                }
                // Pressure data follows the same pattern as the daily report. Without a pressure
                // row only the increments are set to 0, and the MsgP-based totals keep the row
                // default.
                if (table_Pressure.Rows.Contains(table_CM.Rows[i]["Vcl_ID"]))
                {
                    DataRow dr_P = table_Pressure.Rows.Find(table_CM.Rows[i]["Vcl_ID"]);
                    dr["SDD_iP1Dst_1"] = dr_P["iP1Dst_1"];
                    dr["SDD_iP1Dst_2"] = dr_P["iP1Dst_2"];
                    dr["SDD_iP1Dst_3"] = dr_P["iP1Dst_3"];
                    dr["SDD_iP1Dst_4"] = dr_P["iP1Dst_4"];
                    dr["SDD_iP1Dst_5"] = dr_P["iP1Dst_5"];
                    dr["SDD_iP1Dst_6"] = dr_P["iP1Dst_6"];
                    dr["SDD_iP1Dst_7"] = dr_P["iP1Dst_7"];
                    dr["SDD_iP2Dst_1"] = dr_P["iP2Dst_1"];
                    dr["SDD_iP2Dst_2"] = dr_P["iP2Dst_2"];
                    dr["SDD_iP2Dst_3"] = dr_P["iP2Dst_3"];
                    dr["SDD_iP2Dst_4"] = dr_P["iP2Dst_4"];
                    dr["SDD_iP2Dst_5"] = dr_P["iP2Dst_5"];
                    dr["SDD_iP2Dst_6"] = dr_P["iP2Dst_6"];
                    dr["SDD_iP2Dst_7"] = dr_P["iP2Dst_7"];
                    dr["SDD_iN1Dst_1"] = dr_P["iN1Dst_1"];
                    dr["SDD_iN1Dst_2"] = dr_P["iN1Dst_2"];
                    dr["SDD_iN1Dst_3"] = dr_P["iN1Dst_3"];
                    dr["SDD_iN1Dst_4"] = dr_P["iN1Dst_4"];
                    dr["SDD_iN1Dst_5"] = dr_P["iN1Dst_5"];
                    dr["SDD_iN1Dst_6"] = dr_P["iN1Dst_6"];
                    dr["SDD_iN1Dst_7"] = dr_P["iN1Dst_7"];
                    dr["SDD_iN2Dst_1"] = dr_P["iN2Dst_1"];
                    dr["SDD_iN2Dst_2"] = dr_P["iN2Dst_2"];
                    dr["SDD_iN2Dst_3"] = dr_P["iN2Dst_3"];
                    dr["SDD_iN2Dst_4"] = dr_P["iN2Dst_4"];
                    dr["SDD_iN2Dst_5"] = dr_P["iN2Dst_5"];
                    dr["SDD_iN2Dst_6"] = dr_P["iN2Dst_6"];
                    dr["SDD_iN2Dst_7"] = dr_P["iN2Dst_7"];
                    dr["SDD_iP1P2Dst_1"] = dr_P["iP1P2Dst_1"];
                    dr["SDD_iP1P2Dst_2"] = dr_P["iP1P2Dst_2"];
                    dr["SDD_iP1P2Dst_3"] = dr_P["iP1P2Dst_3"];
                    dr["SDD_iP1P2Dst_4"] = dr_P["iP1P2Dst_4"];
                    dr["SDD_iP1P2Dst_5"] = dr_P["iP1P2Dst_5"];
                    dr["SDD_iP1P2Dst_6"] = dr_P["iP1P2Dst_6"];
                    dr["SDD_iP1P2Dst_7"] = dr_P["iP1P2Dst_7"];

                    dr["SDD_P1Dst_1"] = dr_P["MsgP_P1Dst_1"];
                    dr["SDD_P1Dst_2"] = dr_P["MsgP_P1Dst_2"];
                    dr["SDD_P1Dst_3"] = dr_P["MsgP_P1Dst_3"];
                    dr["SDD_P1Dst_4"] = dr_P["MsgP_P1Dst_4"];
                    dr["SDD_P1Dst_5"] = dr_P["MsgP_P1Dst_5"];
                    dr["SDD_P1Dst_6"] = dr_P["MsgP_P1Dst_6"];
                    dr["SDD_P1Dst_7"] = dr_P["MsgP_P1Dst_7"];
                    dr["SDD_P2Dst_1"] = dr_P["MsgP_P2Dst_1"];
                    dr["SDD_P2Dst_2"] = dr_P["MsgP_P2Dst_2"];
                    dr["SDD_P2Dst_3"] = dr_P["MsgP_P2Dst_3"];
                    dr["SDD_P2Dst_4"] = dr_P["MsgP_P2Dst_4"];
                    dr["SDD_P2Dst_5"] = dr_P["MsgP_P2Dst_5"];
                    dr["SDD_P2Dst_6"] = dr_P["MsgP_P2Dst_6"];
                    dr["SDD_P2Dst_7"] = dr_P["MsgP_P2Dst_7"];
                    dr["SDD_N1Dst_1"] = dr_P["MsgP_N1Dst_1"];
                    dr["SDD_N1Dst_2"] = dr_P["MsgP_N1Dst_2"];
                    dr["SDD_N1Dst_3"] = dr_P["MsgP_N1Dst_3"];
                    dr["SDD_N1Dst_4"] = dr_P["MsgP_N1Dst_4"];
                    dr["SDD_N1Dst_5"] = dr_P["MsgP_N1Dst_5"];
                    dr["SDD_N1Dst_6"] = dr_P["MsgP_N1Dst_6"];
                    dr["SDD_N1Dst_7"] = dr_P["MsgP_N1Dst_7"];
                    dr["SDD_N2Dst_1"] = dr_P["MsgP_N2Dst_1"];
                    dr["SDD_N2Dst_2"] = dr_P["MsgP_N2Dst_2"];
                    dr["SDD_N2Dst_3"] = dr_P["MsgP_N2Dst_3"];
                    dr["SDD_N2Dst_4"] = dr_P["MsgP_N2Dst_4"];
                    dr["SDD_N2Dst_5"] = dr_P["MsgP_N2Dst_5"];
                    dr["SDD_N2Dst_6"] = dr_P["MsgP_N2Dst_6"];
                    dr["SDD_N2Dst_7"] = dr_P["MsgP_N2Dst_7"];
                    dr["SDD_P1P2Dst_1"] = dr_P["MsgP_P1P2Dst_1"];
                    dr["SDD_P1P2Dst_2"] = dr_P["MsgP_P1P2Dst_2"];
                    dr["SDD_P1P2Dst_3"] = dr_P["MsgP_P1P2Dst_3"];
                    dr["SDD_P1P2Dst_4"] = dr_P["MsgP_P1P2Dst_4"];
                    dr["SDD_P1P2Dst_5"] = dr_P["MsgP_P1P2Dst_5"];
                    dr["SDD_P1P2Dst_6"] = dr_P["MsgP_P1P2Dst_6"];
                    dr["SDD_P1P2Dst_7"] = dr_P["MsgP_P1P2Dst_7"];
                }
                else
                {
                    dr["SDD_iP1Dst_1"] = 0;
                    dr["SDD_iP1Dst_2"] = 0;
                    dr["SDD_iP1Dst_3"] = 0;
                    dr["SDD_iP1Dst_4"] = 0;
                    dr["SDD_iP1Dst_5"] = 0;
                    dr["SDD_iP1Dst_6"] = 0;
                    dr["SDD_iP1Dst_7"] = 0;
                    dr["SDD_iP2Dst_1"] = 0;
                    dr["SDD_iP2Dst_2"] = 0;
                    dr["SDD_iP2Dst_3"] = 0;
                    dr["SDD_iP2Dst_4"] = 0;
                    dr["SDD_iP2Dst_5"] = 0;
                    dr["SDD_iP2Dst_6"] = 0;
                    dr["SDD_iP2Dst_7"] = 0;
                    dr["SDD_iN1Dst_1"] = 0;
                    dr["SDD_iN1Dst_2"] = 0;
                    dr["SDD_iN1Dst_3"] = 0;
                    dr["SDD_iN1Dst_4"] = 0;
                    dr["SDD_iN1Dst_5"] = 0;
                    dr["SDD_iN1Dst_6"] = 0;
                    dr["SDD_iN1Dst_7"] = 0;
                    dr["SDD_iN2Dst_1"] = 0;
                    dr["SDD_iN2Dst_2"] = 0;
                    dr["SDD_iN2Dst_3"] = 0;
                    dr["SDD_iN2Dst_4"] = 0;
                    dr["SDD_iN2Dst_5"] = 0;
                    dr["SDD_iN2Dst_6"] = 0;
                    dr["SDD_iN2Dst_7"] = 0;
                    dr["SDD_iP1P2Dst_1"] = 0;
                    dr["SDD_iP1P2Dst_2"] = 0;
                    dr["SDD_iP1P2Dst_3"] = 0;
                    dr["SDD_iP1P2Dst_4"] = 0;
                    dr["SDD_iP1P2Dst_5"] = 0;
                    dr["SDD_iP1P2Dst_6"] = 0;
                    dr["SDD_iP1P2Dst_7"] = 0;
                }
                // Rows.Add leaves the row in the Added state, which is what makes Update insert
                // it.
                dt_StatData_Daily.Rows.Add(dr);
            }
            //查询，并发出提交时，只发出列元素。 
            adapter.SelectCommand.CommandText = "select * from StatData_Daily";
            // CommandText has to be reset first because getSoftwareEdition left its own query on
            // the command. The builder derives its INSERT from the select text current when Update
            // runs, so the inserted columns follow this query's schema.
            SqlCommandBuilder sqlCommandB = new SqlCommandBuilder(adapter);
            //写入数据库
            try
            {
                ConsoleMessage("插入StatData_Daily数据");
                // Only rows added with Rows.Add are in the Added state, so Update issues INSERTs
                // only. If it fails, the failure is logged and not retried, and closing the
                // connection without a commit rolls back the earlier delete of the day's rows.
                adapter.Update(dt_StatData_Daily);
                // This commits the transaction that Delete_StatData_Daily began. Both callers
                // always call the delete first and this method second.
                adapter.SelectCommand.Transaction.Commit();
                return true;
            }
            catch (Exception ex)
            {
                ConsoleMessage("插入StatData_Daily数据出错:休眠十秒钟");
                err.ErrMessage("插入StatData_Daily数据出错" + ex.Message);
                return false;
            }
            finally
            {
                conn.Close();
            }
        }

        /// <summary>
        /// 错误信息记录文件
        /// </summary>
        /// <param name="message">错误信息</param>
        private void ErrMessage(string message)
        {
            // Appends one timestamped line to ExceptionLog.txt in the working directory, opening
            // and closing the file for each message. If that write throws, a second append records
            // the exception's message instead of the original text.
            try
            {
                StreamWriter sw = new StreamWriter("ExceptionLog.txt", true);

                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message);
                sw.Flush();
                sw.Close();
            }
            catch (Exception ex)
            {
                StreamWriter sw = new StreamWriter("ExceptionLog.txt", true);

                sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "   插入报警错误 " + ex.Message);
                sw.Flush();
                sw.Close();
            }
        }

        #endregion

        #region 日志方法
        /// <summary>
        /// 当天的工作小时数
        /// </summary>
        /// <param name="Vcl_ID">条件查询</param>
        private DataTable Get_Msg_Daily(DateTime time, int Vcl_ID)
        {
            // For each vehicle, joins the day's latest Msg_Daily report (highest MsgD_ID for that
            // date) with yesterday's StatData_Daily row. Each i column is today's reported value
            // minus yesterday's stored one, or 0 when either is null. Each MsgD total falls back
            // to yesterday's stored value. Example: a reported tFuelCons of 5000 against a stored
            // 4880 gives iFuelCons 120. A day with no report gives iFuelCons 0 and carries 4880
            // forward as the total.
            adapter.SelectCommand.CommandText = "select Vcl_ID,isnull(MsgD_tFuelCons-SDD_tFuelCons,0) iFuelCons,isnull(MsgD_tOperationTime-SDD_tOperationTime,0) iOperationTime, isnull(MsgD_tSlingTime-SDD_tSlingTime,0) iSlingTime,isnull(MsgD_tTurningTime-SDD_tTurningTime,0) iTurningTime, isnull(MsgD_tWalkTime-SDD_tWalkTime,0) iWalkTime,isnull(MsgD_tSPHTime-SDD_tSPHTime,0) iSPHTime, isnull(MsgD_tSPLTime-SDD_tSPLTime,0) iSPLTime,isnull(MsgD_tHHTime-SDD_tHHTime,0) iHHTime, isnull(MsgD_tHLTime-SDD_tHLTime,0) iHLTime,isnull(MsgD_tAHTime-SDD_tAHTime,0) iAHTime, isnull(MsgD_tALTime-SDD_tALTime,0) iALTime,isnull(MsgD_tBTime-SDD_tBTime,0) iBTime, isnull(MsgD_tCTime-SDD_tCTime,0) iCTime,isnull(MsgD_WaterTmprtSgmt1-SDD_WaterTmprtSgmt1,0) iWaterTmprtSgmt1, isnull(MsgD_WaterTmprtSgmt2-SDD_WaterTmprtSgmt2,0) iWaterTmprtSgmt2,isnull(MsgD_WaterTmprtSgmt3 - SDD_WaterTmprtSgmt3,0) iWaterTmprtSgmt3, isnull(MsgD_WaterTmprtSgmt4-SDD_WaterTmprtSgmt4,0) iWaterTmprtSgmt4,isnull(MsgD_WaterTmprtSgmt5 - SDD_WaterTmprtSgmt5,0) iWaterTmprtSgmt5, isnull(MsgD_WaterTmprtSgmt6-SDD_WaterTmprtSgmt6,0) iWaterTmprtSgmt6,isnull(MsgD_WaterTmprtSgmt7 - SDD_WaterTmprtSgmt7,0) iWaterTmprtSgmt7, isnull(MsgD_LoadRateSgmt1-SDD_LoadRateSgmt1,0) iLoadRateSgmt1,isnull(MsgD_LoadRateSgmt2-SDD_LoadRateSgmt2,0) iLoadRateSgmt2, isnull(MsgD_LoadRateSgmt3-SDD_LoadRateSgmt3,0) iLoadRateSgmt3,isnull(MsgD_LoadRateSgmt4-SDD_LoadRateSgmt4,0) iLoadRateSgmt4, isnull(MsgD_LoadRateSgmt5-SDD_LoadRateSgmt5,0) iLoadRateSgmt5,isnull(MsgD_LoadRateSgmt6-SDD_LoadRateSgmt6,0) iLoadRateSgmt6, isnull(MsgD_LoadRateSgmt7-SDD_LoadRateSgmt7,0) iLoadRateSgmt7, MsgD_Lo,MsgD_La,MsgD_Satellite,MsgD_Speed,MsgD_GSMSignal,MsgD_Province,MsgD_City,MsgD_County,MsgD_AreaDirection, MsgD_AreaDistance,MsgD_maxWaterTmprt,MsgD_maxFuelTmprt,MsgD_maxInhaleTmprt,MsgD_maxPressurizeTmprt,MsgD_maxFluidTmprt, MsgD_minWaterTmprt,MsgD_minBarometric,isnull(MsgD_tFuelCons,SDD_tFuelCons) MsgD_tFuelCons, isnull(MsgD_tOperationTime,SDD_tOperationTime) MsgD_tOperationTime,isnull(MsgD_tSlingTime,SDD_tSlingTime) MsgD_tSlingTime, isnull(MsgD_tTurningTime,SDD_tTurningTime) MsgD_tTurningTime,isnull(MsgD_tWalkTime,SDD_tWalkTime) MsgD_tWalkTime, isnull(MsgD_tSPHTime,SDD_tSPHTime) MsgD_tSPHTime,isnull(MsgD_tSPLTime,SDD_tSPLTime) MsgD_tSPLTime, isnull(MsgD_tHHTime,SDD_tHHTime) MsgD_tHHTime,isnull(MsgD_tHLTime,SDD_tHLTime) MsgD_tHLTime, isnull(MsgD_tAHTime,SDD_tAHTime) MsgD_tAHTime,isnull(MsgD_tALTime,SDD_tALTime) MsgD_tALTime, isnull(MsgD_tBTime,SDD_tBTime) MsgD_tBTime,isnull(MsgD_tCTime,SDD_tCTime) MsgD_tCTime, isnull(MsgD_WaterTmprtSgmt1,SDD_WaterTmprtSgmt1) MsgD_WaterTmprtSgmt1,isnull(MsgD_WaterTmprtSgmt2,SDD_WaterTmprtSgmt2) MsgD_WaterTmprtSgmt2, isnull(MsgD_WaterTmprtSgmt3,SDD_WaterTmprtSgmt3) MsgD_WaterTmprtSgmt3,isnull(MsgD_WaterTmprtSgmt4,SDD_WaterTmprtSgmt4) MsgD_WaterTmprtSgmt4, isnull(MsgD_WaterTmprtSgmt5,SDD_WaterTmprtSgmt5) MsgD_WaterTmprtSgmt5,isnull(MsgD_WaterTmprtSgmt6,SDD_WaterTmprtSgmt6) MsgD_WaterTmprtSgmt6, isnull(MsgD_WaterTmprtSgmt7,SDD_WaterTmprtSgmt7) MsgD_WaterTmprtSgmt7,isnull(MsgD_LoadRateSgmt1,SDD_LoadRateSgmt1) MsgD_LoadRateSgmt1, isnull(MsgD_LoadRateSgmt2,SDD_LoadRateSgmt2) MsgD_LoadRateSgmt2,isnull(MsgD_LoadRateSgmt3,SDD_LoadRateSgmt3) MsgD_LoadRateSgmt3, isnull(MsgD_LoadRateSgmt4,SDD_LoadRateSgmt4) MsgD_LoadRateSgmt4,isnull(MsgD_LoadRateSgmt5,SDD_LoadRateSgmt5) MsgD_LoadRateSgmt5, isnull(MsgD_LoadRateSgmt6,SDD_LoadRateSgmt6) MsgD_LoadRateSgmt6,isnull(MsgD_LoadRateSgmt7,SDD_LoadRateSgmt7) MsgD_LoadRateSgmt7, isnull(MsgD_tWorkTime,isnull(SDD_tWorkTime,0)) MsgD_tWorkTime, case when MsgD_tWorkTime is null then 0 else isnull(MsgD_tWorkTime,0)-isnull(SDD_tWorkTime,0) end MsgD_iWorkTime, isnull(MsgD_maxOilPress,SDD_maxOilPress) MsgD_maxOilPress,isnull(MsgD_maxIntakePress,SDD_maxIntakePress) MsgD_maxIntakePress, isnull(MsgD_minFuelTmprt,SDD_minFuelTmprt) MsgD_minFuelTmprt,isnull(MsgD_minOilPress,SDD_minOilPress) MsgD_minOilPress, isnull(MsgD_SniffMinTmprt,SDD_SniffMinTmprt) MsgD_SniffMinTmprt  from VclInfo left join " +
                                "((select max(MsgD_ID) MsgD_ID from Msg_Daily where MsgD_Date='" + time.ToString("yyyy-MM-dd") + "' group by MsgD_Vcl_ID " +
                                ") d inner join Msg_Daily on d.MsgD_ID=Msg_Daily.MsgD_ID) on Vcl_ID=MsgD_Vcl_ID " +
                                "left outer join StatData_Daily on SDD_Vcl_ID = Vcl_ID and SDD_Date='" + time.AddDays(-1).ToString("yyyy-MM-dd") + "'";

            // The base query has no WHERE clause, so the vehicle filter can be appended as one.
            // With -1 every vehicle is kept. The order by is appended last in both cases.
            if (Vcl_ID != -1) adapter.SelectCommand.CommandText += " where Vcl_ID =" + Vcl_ID;
            adapter.SelectCommand.CommandText += " order by Vcl_ID";
            DataTable dt = new DataTable();
            // A failed read is retried every ten seconds with no limit, so a query that keeps
            // failing holds the run in this loop.
            while (true)
            {
                try
                {
                    ConsoleMessage("得到日志信息");
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    ConsoleMessage("得到日志信息出错:休眠十秒钟");
                    err.ErrMessage("得到日志信息出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }

        /// <summary>
        /// 当天的短信条数，时间为'time'，车辆条件'airID'
        /// </summary>
        /// <param name="time">统计时间</param>
        /// <param name="Vcl_ID">条件查询</param>
        private DataTable Get_CM(DateTime time, int Vcl_ID)
        {

            // For each vehicle, counts that day's timing messages with MsgT_EngSwitch 1 and with
            // 0, read from the table named Msg_Timing_ followed by the date as yyyyMMdd. It also
            // counts Msg_Daily, Msg_AntiTheft, Msg_Maintain, Msg_ResidualFuel and Msg_LockReport
            // rows timed from midnight up to, but not including, the next midnight. Faults count
            // only messages that have at least one content row whose MsgFC_DictFltC_ID is outside
            // the listed set. Every count defaults to 0 through isnull.
            adapter.SelectCommand.CommandText = "select Vcl_ID,isnull(timingCM,0) timingCM,isnull(turnOffCM,0) turnOffCM,isnull(dailyCM,0) dailyCM,isnull(faultCM,0) faultCM,isnull(antiCM,0) antiCM,isnull(maintainCM,0) maintainCM,isnull(residualCM,0) residualCM,isnull(lockCM,0) lockCM  from VclInfo left outer join " +
                                "( select count(*) timingCM,MsgT_Vcl_ID from Msg_Timing_" + time.ToString("yyyyMMdd") + " where MsgT_EngSwitch = 1 group by MsgT_Vcl_ID )timing on timing.MsgT_Vcl_ID=Vcl_ID " +
                                "left outer join " +
                                "( select count(*) turnOffCM,MsgT_Vcl_ID from Msg_Timing_" + time.ToString("yyyyMMdd") + " where MsgT_EngSwitch = 0 group by MsgT_Vcl_ID )turnOff on turnOff.MsgT_Vcl_ID=Vcl_ID " +

                                "left outer join " +
                                "( select count(*) dailyCM,MsgD_Vcl_ID from Msg_Daily where MsgD_Date>='" + time.Date + "' and MsgD_Date<'" + time.AddDays(1).Date + "'" +
                                " group by MsgD_Vcl_ID )daily on daily.MsgD_Vcl_ID=Vcl_ID " +


                                "left outer join " +
                                "( select count(*) faultCM,MsgF_Vcl_ID from Msg_Fault left outer join " +
                                " (select isnull(count(*),0) c,MsgFC_MsgF_ID from Msg_Fault_Content where MsgFC_DictFltC_ID not in(8,9,10,11) " +
                                " group by MsgFC_MsgF_ID )Msg_Fault_Content on MsgFC_MsgF_ID = MsgF_ID " +
                                " where Msg_Fault_Content.c is not null and Msg_Fault_Content.c > 0 and MsgF_MsgTime>='" + time.Date + "' and MsgF_MsgTime<'" + time.AddDays(1).Date + "' group by MsgF_Vcl_ID )fault on fault.MsgF_Vcl_ID=Vcl_ID " +
                                "left outer join  " +
                                "( select count(*) antiCM,MsgAT_Vcl_ID from Msg_AntiTheft where MsgAT_MsgTime>='" + time.Date + "' and MsgAT_MsgTime<'" + time.AddDays(1).Date + "' group by MsgAT_Vcl_ID )anti on anti.MsgAT_Vcl_ID=Vcl_ID " +

                                "left outer join " +
                                "( select count(*) maintainCM,MsgM_Vcl_ID from Msg_Maintain where MsgM_MsgTime>='" + time.Date + "' and MsgM_MsgTime<'" + time.AddDays(1).Date + "' group by MsgM_Vcl_ID )maintain on maintain.MsgM_Vcl_ID=Vcl_ID " +

                                "left outer join " +
                                "( select count(*) residualCM,MsgRF_Vcl_ID from Msg_ResidualFuel where MsgRF_MsgTime>='" + time.Date + "' and MsgRF_MsgTime<'" + time.AddDays(1).Date + "' group by MsgRF_Vcl_ID )residual on residual.MsgRF_Vcl_ID=Vcl_ID " +

                                "left outer join " +
                                "( select count(*) lockCM,MsgLRpt_Vcl_ID from Msg_LockReport where MsgLRpt_MsgTime>='" + time.Date + "' and MsgLRpt_MsgTime<'" + time.AddDays(1).Date + "' group by MsgLRpt_Vcl_ID )lock on lock.MsgLRpt_Vcl_ID=Vcl_ID";


            if (Vcl_ID != -1) adapter.SelectCommand.CommandText += " where Vcl_ID =" + Vcl_ID;
            adapter.SelectCommand.CommandText += " order by Vcl_ID";
            DataTable dt = new DataTable();
            // If the day's Msg_Timing table does not exist, every attempt fails and this loop
            // keeps retrying.
            while (true)
            {
                try
                {
                    ConsoleMessage("得到当天各短信条数");
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    ConsoleMessage("得到当天各短信条数出错:休眠十秒钟");
                    err.ErrMessage("得到当天各短信条数出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }

        /// <summary>
        /// Msg_Timing总工作时间差
        /// </summary>
        /// <param name="Vcl_ID">条件查询</param>
        private DataTable Get_Msg_Timing(DateTime time, int Vcl_ID)
        {
            // For each vehicle, takes the day's latest and earliest timing rows, ignoring any not
            // within the year before the current clock time. MsgT_tWorkTime is the latest row's
            // total, else yesterday's stored total, else 0. iWorkTime is 0 when there is no latest
            // row. When yesterday has a stored row, iWorkTime is the latest total minus that
            // stored total; otherwise it is the latest total minus the earliest total of the same
            // day. Example: earliest 100.0 and latest 106.5 give 6.5 without a stored row, and 7.5
            // when yesterday's total is 99.0.
            adapter.SelectCommand.CommandText = "select distinct Vcl_ID,isnull(mtx.MsgT_tWorkTime,isnull(SDD_tWorkTime,0)) MsgT_tWorkTime,case when mtx.MsgT_tWorkTime is null then 0 else case when SDD_tWorkTime is null then isnull(mtx.MsgT_tWorkTime,0) - isnull(mti.MsgT_tWorkTime,0) else isnull(mtx.MsgT_tWorkTime,0) - isnull(SDD_tWorkTime,0) end end as iWorkTime from VclInfo left join " +
                                "(select max(MsgT_MsgTime) MsgT_MsgTime,MsgT_Vcl_ID from Msg_Timing_" + time.ToString("yyyyMMdd") + " group by MsgT_Vcl_ID)mx on mx.MsgT_Vcl_ID=Vcl_ID  and mx.MsgT_MsgTime>'" + DateTime.Now.AddYears(-1) + "'" +
                                " left join  Msg_Timing_" + time.ToString("yyyyMMdd") + " mtx " +
                                " on mtx.MsgT_MsgTime=mx.MsgT_MsgTime and mtx.MsgT_Vcl_ID=mx.MsgT_Vcl_ID " +
                                " left join (select min(MsgT_MsgTime) MsgT_MsgTime,MsgT_Vcl_ID from Msg_Timing_" + time.ToString("yyyyMMdd") + " group by MsgT_Vcl_ID)mi on mi.MsgT_Vcl_ID=Vcl_ID and mi.MsgT_MsgTime>'" + DateTime.Now.AddYears(-1) + "' " +
                                " left join  Msg_Timing_" + time.ToString("yyyyMMdd") + " mti " +
                                " on mti.MsgT_MsgTime=mi.MsgT_MsgTime and mti.MsgT_Vcl_ID=mi.MsgT_Vcl_ID " +
                                " left join StatData_Daily on Vcl_ID=SDD_Vcl_ID and SDD_Date='" + time.Date.AddDays(-1) + "' ";


            // Two timing rows that share a vehicle's latest or earliest time multiply the join.
            // Distinct collapses identical result rows, but rows with different totals leave the
            // vehicle in the table twice, and the primary key set in Insert_StatData_Daily then
            // throws.
            if (Vcl_ID != -1) adapter.SelectCommand.CommandText += " where Vcl_ID =" + Vcl_ID;
            adapter.SelectCommand.CommandText += " order by Vcl_ID";
            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    ConsoleMessage("得到总工作时间");
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    ConsoleMessage("得到总工作时间出错:休眠十秒钟");
                    err.ErrMessage("得到总工作时间出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }

        private DataTable Get_Pressure(DateTime time, int Vcl_ID)
        {
            // Follows the same scheme as Get_Msg_Daily for the pressure distributions, each with
            // seven bins. It takes the latest Msg_Pressure record of the day by highest MsgP_ID.
            // Each i column is today's value minus yesterday's stored value, or 0 when either is
            // null. The MsgP totals fall back to yesterday's stored values.
            adapter.SelectCommand.CommandText = "select Vcl_ID,ISNULL(MsgP_P1Dst_1-SDD_P1Dst_1,0) iP1Dst_1,ISNULL(MsgP_P1Dst_2-SDD_P1Dst_2,0) iP1Dst_2,ISNULL(MsgP_P1Dst_2-SDD_P1Dst_2,0) iP1Dst_2 " +
                                        ",ISNULL(MsgP_P1Dst_3-SDD_P1Dst_3,0) iP1Dst_3,ISNULL(MsgP_P1Dst_4-SDD_P1Dst_4,0) iP1Dst_4,ISNULL(MsgP_P1Dst_5-SDD_P1Dst_5,0) iP1Dst_5 " +
                                        ",ISNULL(MsgP_P1Dst_6-SDD_P1Dst_6,0) iP1Dst_6,ISNULL(MsgP_P1Dst_7-SDD_P1Dst_7,0) iP1Dst_7, " +

                                        "ISNULL(MsgP_P2Dst_1-SDD_P2Dst_1,0) iP2Dst_1,ISNULL(MsgP_P2Dst_2-SDD_P2Dst_2,0) iP2Dst_2 " +
                                        ",ISNULL(MsgP_P2Dst_3-SDD_P2Dst_3,0) iP2Dst_3,ISNULL(MsgP_P2Dst_4-SDD_P2Dst_4,0) iP2Dst_4,ISNULL(MsgP_P2Dst_5-SDD_P2Dst_5,0) iP2Dst_5 " +
                                        ",ISNULL(MsgP_P2Dst_6-SDD_P2Dst_6,0) iP2Dst_6,ISNULL(MsgP_P2Dst_7-SDD_P2Dst_7,0) iP2Dst_7, " +

                                        "ISNULL(MsgP_N1Dst_1-SDD_N1Dst_1,0) iN1Dst_1,ISNULL(MsgP_N1Dst_2-SDD_N1Dst_2,0) iN1Dst_2,ISNULL(MsgP_N1Dst_2-SDD_N1Dst_2,0) iN1Dst_2 " +
                                        ",ISNULL(MsgP_N1Dst_3-SDD_N1Dst_3,0) iN1Dst_3,ISNULL(MsgP_N1Dst_4-SDD_N1Dst_4,0) iN1Dst_4,ISNULL(MsgP_N1Dst_5-SDD_N1Dst_5,0) iN1Dst_5 " +
                                        ",ISNULL(MsgP_N1Dst_6-SDD_N1Dst_6,0) iN1Dst_6,ISNULL(MsgP_N1Dst_7-SDD_N1Dst_7,0) iN1Dst_7, " +

                                        "ISNULL(MsgP_N2Dst_1-SDD_N2Dst_1,0) iN2Dst_1,ISNULL(MsgP_N2Dst_2-SDD_N2Dst_2,0) iN2Dst_2 " +
                                        ",ISNULL(MsgP_N2Dst_3-SDD_N2Dst_3,0) iN2Dst_3,ISNULL(MsgP_N2Dst_4-SDD_N2Dst_4,0) iN2Dst_4,ISNULL(MsgP_N2Dst_5-SDD_N2Dst_5,0) iN2Dst_5 " +
                                        ",ISNULL(MsgP_N2Dst_6-SDD_N2Dst_6,0) iN2Dst_6,ISNULL(MsgP_N2Dst_7-SDD_N2Dst_7,0) iN2Dst_7, " +

                                        "ISNULL(MsgP_P1P2Dst_1-SDD_P1P2Dst_1,0) iP1P2Dst_1,ISNULL(MsgP_P1P2Dst_2-SDD_P1P2Dst_2,0) iP1P2Dst_2 " +
                                        ",ISNULL(MsgP_P1P2Dst_3-SDD_P1P2Dst_3,0) iP1P2Dst_3,ISNULL(MsgP_P1P2Dst_4-SDD_P1P2Dst_4,0) iP1P2Dst_4,ISNULL(MsgP_P1P2Dst_5-SDD_P1P2Dst_5,0) iP1P2Dst_5 " +
                                        ",ISNULL(MsgP_P1P2Dst_6-SDD_P1P2Dst_6,0) iP1P2Dst_6,ISNULL(MsgP_P1P2Dst_7-SDD_P1P2Dst_7,0) iP1P2Dst_7, " +

                                        "ISNULL(MsgP_P1Dst_1,SDD_P1Dst_1) MsgP_P1Dst_1,ISNULL(MsgP_P1Dst_2,SDD_P1Dst_2) MsgP_P1Dst_2,ISNULL(MsgP_P1Dst_3,SDD_P1Dst_3) MsgP_P1Dst_3 " +
                                        ",ISNULL(MsgP_P1Dst_4,SDD_P1Dst_4) MsgP_P1Dst_4,ISNULL(MsgP_P1Dst_5,SDD_P1Dst_5) MsgP_P1Dst_5 " +
                                        ",ISNULL(MsgP_P1Dst_6,SDD_P1Dst_6) MsgP_P1Dst_6,ISNULL(MsgP_P1Dst_7,SDD_P1Dst_7) MsgP_P1Dst_7 " +

                                        ",ISNULL(MsgP_P2Dst_1,SDD_P2Dst_1) MsgP_P2Dst_1,ISNULL(MsgP_P2Dst_2,SDD_P2Dst_2) MsgP_P2Dst_2,ISNULL(MsgP_P2Dst_3,SDD_P2Dst_3) MsgP_P2Dst_3 " +
                                        ",ISNULL(MsgP_P2Dst_4,SDD_P2Dst_4) MsgP_P2Dst_4,ISNULL(MsgP_P2Dst_5,SDD_P2Dst_5) MsgP_P2Dst_5 " +
                                        ",ISNULL(MsgP_P2Dst_6,SDD_P2Dst_6) MsgP_P2Dst_6,ISNULL(MsgP_P2Dst_7,SDD_P2Dst_7) MsgP_P2Dst_7 " +
                                        ",ISNULL(MsgP_N1Dst_1,SDD_N1Dst_1) MsgP_N1Dst_1,ISNULL(MsgP_N1Dst_2,SDD_N1Dst_2) MsgP_N1Dst_2,ISNULL(MsgP_N1Dst_3,SDD_N1Dst_3) MsgP_N1Dst_3 " +
                                        ",ISNULL(MsgP_N1Dst_4,SDD_N1Dst_4) MsgP_N1Dst_4,ISNULL(MsgP_N1Dst_5,SDD_N1Dst_5) MsgP_N1Dst_5 " +
                                        ",ISNULL(MsgP_N1Dst_6,SDD_N1Dst_6) MsgP_N1Dst_6,ISNULL(MsgP_N1Dst_7,SDD_N1Dst_7) MsgP_N1Dst_7 " +
                                        ",ISNULL(MsgP_N2Dst_1,SDD_N2Dst_1) MsgP_N2Dst_1,ISNULL(MsgP_N2Dst_2,SDD_N2Dst_2) MsgP_N2Dst_2,ISNULL(MsgP_N2Dst_3,SDD_N2Dst_3) MsgP_N2Dst_3 " +
                                        ",ISNULL(MsgP_N2Dst_4,SDD_N2Dst_4) MsgP_N2Dst_4,ISNULL(MsgP_N2Dst_5,SDD_N2Dst_5) MsgP_N2Dst_5 " +
                                        ",ISNULL(MsgP_N2Dst_6,SDD_N2Dst_6) MsgP_N2Dst_6,ISNULL(MsgP_N2Dst_7,SDD_N2Dst_7) MsgP_N2Dst_7 " +
                                        ",ISNULL(MsgP_P1P2Dst_1,SDD_P1P2Dst_1) MsgP_P1P2Dst_1,ISNULL(MsgP_P1P2Dst_2,SDD_P1P2Dst_2) MsgP_P1P2Dst_2,ISNULL(MsgP_P1P2Dst_3,SDD_P1P2Dst_3) MsgP_P1P2Dst_3 " +
                                        ",ISNULL(MsgP_P1P2Dst_4,SDD_P1P2Dst_4) MsgP_P1P2Dst_4,ISNULL(MsgP_P1P2Dst_5,SDD_P1P2Dst_5) MsgP_P1P2Dst_5 " +
                                        ",ISNULL(MsgP_P1P2Dst_6,SDD_P1P2Dst_6) MsgP_P1P2Dst_6,ISNULL(MsgP_P1P2Dst_7,SDD_P1P2Dst_7) MsgP_P1P2Dst_7 from VclInfo left join " +
                                        "((select max(MsgP_ID) MsgP_ID from Msg_Pressure where MsgP_Date='" + time.ToString("yyyy-MM-dd") + "' group by MsgP_Vcl_ID " +
                                        ") d  inner join Msg_Pressure on d.MsgP_ID=Msg_Pressure.MsgP_ID) on Vcl_ID=MsgP_Vcl_ID " +
                                        "left outer join StatData_Daily on SDD_Vcl_ID = Vcl_ID and SDD_Date='" + time.AddDays(-1).ToString("yyyy-MM-dd") + "'";

            if (Vcl_ID != -1) adapter.SelectCommand.CommandText += " where Vcl_ID =" + Vcl_ID;
            adapter.SelectCommand.CommandText += " order by Vcl_ID";
            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    ConsoleMessage("得到压力分布信息");
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    ConsoleMessage("得到压力分布信息出错:休眠十秒钟");
                    err.ErrMessage("得到压力分布信息出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }

        /// <summary>
        /// 得到统计表克隆对象
        /// </summary>
        private DataTable Get_StatData_Daily_Clone()
        {
            // The condition is never true, so Fill returns no rows but still creates every
            // StatData_Daily column, which gives a blank template for new rows. Failures are
            // retried every ten seconds without logging.
            adapter.SelectCommand.CommandText = "select * from StatData_Daily where 1 = 2";

            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception)
                {
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }


        /// <summary>
        /// 设置主键
        /// </summary>
        private void Add_PrimaryKey(DataTable table, string primaryName)
        {
            // The key makes Rows.Contains and Rows.Find work by that column. Setting it throws if
            // the column holds duplicate or null values.
            table.PrimaryKey = new DataColumn[] { table.Columns[primaryName] };
        }

        private DataTable getSoftwareEdition(string vehicleID)
        {


            // Finds the software edition of a terminal whose install for the vehicle has a backout
            // time after today's date and whose Tmnl_Exp is later than now or null. The vehicle ID
            // goes in as a parameter, and after a successful fill the parameters are cleared so
            // that later statements on the shared command do not carry it.
            string sql = "select Tmnl_SoftwareEdition from TmnlInfo tmnl left join TmnlInstall ti on ti.TmnlI_Tmnl_ID=tmnl.Tmnl_ID " +
            "where TmnlI_Vcl_ID=@vehicleID and TmnlI_BackoutTime>'" + DateTime.Now.ToString("yyyy-MM-dd") + "' and (Tmnl_Exp>'" + DateTime.Now + "' or Tmnl_Exp is null)";

            DataTable dt = new DataTable();
            adapter.SelectCommand.CommandText = sql;
            adapter.SelectCommand.Parameters.Clear();
            adapter.SelectCommand.Parameters.AddWithValue("@vehicleID", (object)vehicleID ?? DBNull.Value);
            adapter.Fill(dt);
            adapter.SelectCommand.Parameters.Clear();
            return dt;
        }

        #endregion

        #region 删除统计第二天数据

        /// <summary>
        /// 删StatData_Daily录数据
        /// </summary>

        /// <param name="Vcl_ID">条件查询</param>
        private void Delete_StatData_Daily(DateTime time, int Vcl_ID)
        {
            // Deletes the stored rows of one date, for every vehicle when Vcl_ID is -1 and for
            // that one vehicle otherwise. The date is written as yyyy-MM-dd, so the time of day in
            // time is ignored.
            adapter.SelectCommand.CommandText = "delete from StatData_Daily where SDD_Date = '" + time.ToString("yyyy-MM-dd") + "'";

            if (Vcl_ID != -1) adapter.SelectCommand.CommandText += " and SDD_Vcl_ID =" + Vcl_ID;
            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    ConsoleMessage("删除当天统计数据");
                    // The delete starts a transaction that Insert_StatData_Daily commits, so the
                    // day's rows stay as they were when the insert fails.
                    conn.Open();
                    adapter.SelectCommand.Transaction = conn.BeginTransaction();
                    // Fill runs the DELETE, which returns no result set, so dt stays empty. Fill
                    // leaves an already open connection open, which keeps the transaction alive
                    // for the reads and the insert that follow.
                    adapter.Fill(dt);
                    break;
                }
                catch (Exception ex)
                {
                    // Closing rolls the transaction back; the retry starts a new one.
                    conn.Close();
                    ConsoleMessage("删除当天统计数据出错:休眠十秒钟");
                    err.ErrMessage("删除当天统计数据出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }
        #endregion

        #region 缓存记录表
        /// <summary>
        /// 检查短信缓存表是否有要统计的数据
        /// </summary>
        /// <param name="time">统计日期</param>
        private DataTable CheckRcvRecord(DateTime time)
        {
            // Selects pending buffer records (state 0) whose message time equals the earliest
            // pending time of some vehicle. The window runs from one year before today's midnight
            // to one second before time plus one day. Because time keeps the run's clock time, a
            // run at 09:30:00 sets the upper bound to 09:29:59 on the run day. Each row also gets
            // the current terminal's edition and, when one exists, the Msg_Daily row with the same
            // vehicle and message time, which supplies MsgD_Date.
            adapter.SelectCommand.CommandText = " select mbr.*,Tmnl_SoftwareEdition,MsgD_Date from Msg_BufferRecord mbr inner join  " +
                                                                 " (select min(MsgBR_MsgTime) MsgBR_MsgTime from Msg_BufferRecord where MsgBR_State=0  " +
                                                                 " and MsgBR_MsgTime<'" + time.AddDays(1).AddSeconds(-1) + "' and MsgBR_MsgTime>'" + DateTime.Now.Date.AddYears(-1) + "' group by MsgBR_Vcl_ID " +
                                                                 " ) mb  on mb.MsgBR_MsgTime=mbr.MsgBR_MsgTime left join TmnlInstall ti on ti.TmnlI_Vcl_ID=MsgBR_Vcl_ID  " +
                                                                 " left join TmnlInfo tmnl on ti.TmnlI_Tmnl_ID=tmnl.Tmnl_ID  " +
                                                                 " left join Msg_Daily on MsgD_MsgTime=mbr.MsgBR_MsgTime and MsgBR_Vcl_ID=MsgD_Vcl_ID  where MsgBR_State=0  " +
                                                                 " and mbr.MsgBR_MsgTime<'" + time.AddDays(1).AddSeconds(-1) + "' and mbr.MsgBR_MsgTime>'" + DateTime.Now.Date.AddYears(-1) +
                                                                 "' and TmnlI_BackoutTime > '" + DateTime.Now + "' order by mbr.MsgBR_MsgTime ";

            // The join to the per-vehicle minimum matches on time only. A pending record of one
            // vehicle can therefore appear because its time equals another vehicle's minimum, and
            // the earliest-row check in BufferRecord skips it.
            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    Console.WriteLine("得到缓存信息");
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("得到缓存信息出错:休眠十秒钟");
                    err.ErrMessage("得到缓存信息出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }

        /// <summary>
        /// 修改缓存表缓存状态
        /// </summary>
        private DataTable UpdateRcvRecord(string MsgBR_ID)
        {
            // Runs both UPDATE statements as one batch through Fill, with the ID parameter used
            // three times. Insert_StatData_Daily has closed the connection before this is called,
            // so Fill opens it for the batch and closes it again. Failures retry every ten seconds
            // without limit.
            adapter.SelectCommand.CommandText = "update Msg_BufferRecord set MsgBR_State=1,MsgBR_StatTime='" + DateTime.Now + "' where MsgBR_ID =@MsgBR_ID" +
                                                              "\r\n update Msg_BufferRecord set MsgBR_State=2,MsgBR_StatTime='" + DateTime.Now + "' where MsgBR_Vcl_ID=(select MsgBR_Vcl_ID from Msg_BufferRecord where MsgBR_ID =@MsgBR_ID)" +
                                                              "\r\n and MsgBR_ID <>@MsgBR_ID and MsgBR_StatTime is null";
            adapter.SelectCommand.Parameters.Clear();
            adapter.SelectCommand.Parameters.AddWithValue("@MsgBR_ID", (object)MsgBR_ID ?? DBNull.Value);
            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    Console.WriteLine("处理MsgBR_ID=" + MsgBR_ID + "的缓存信息");
                    adapter.Fill(dt);
                    adapter.SelectCommand.Parameters.Clear();
                    return dt;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("处理缓存信息出错:休眠十秒钟");
                    err.ErrMessage("处理缓存信息出错" + ex.Message);
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }
        #endregion

        #region 静态表操作

        #region 插入操作
        /// <summary>
        /// StatData_Week表操作
        /// </summary>



        private void Insert_StatData_Week(int SDW_Vcl_ID, DateTime SDW_Date_Begin, DateTime SDW_Date_End, DateTime SDW_RealDate_Begin, DateTime SDW_RealDate_End, decimal SDW_Week, string SDW_Lo_Begin, string SDW_La_Begin, string SDW_Lo_End, string SDW_La_End, string SDW_Distince, string SDW_tWorkTime_Begin, string SDW_tWorkTime_End, string SDW_Value)
        {

            // Inserts one StatData_Week row through the shared command using typed parameters.
            // SDW_Year is not an argument; it is taken from the begin date's year.
            StringBuilder sb = new StringBuilder();
            sb.Append(" insert into StatData_Week ( SDW_Vcl_ID, SDW_Date_Begin, SDW_Date_End, SDW_RealDate_Begin, SDW_RealDate_End, SDW_Year, SDW_Week, SDW_Lo_Begin, SDW_La_Begin, SDW_Lo_End, ");
            sb.Append(" SDW_La_End, SDW_Distince, SDW_tWorkTime_Begin, SDW_tWorkTime_End, SDW_Value) values ");
            sb.Append(" (@SDW_Vcl_ID, @SDW_Date_Begin, @SDW_Date_End, @SDW_RealDate_Begin, @SDW_RealDate_End, @SDW_Year, @SDW_Week, @SDW_Lo_Begin, @SDW_La_Begin, @SDW_Lo_End, ");
            sb.Append(" @SDW_La_End, @SDW_Distince, @SDW_tWorkTime_Begin, @SDW_tWorkTime_End, @SDW_Value);");


            SqlCommand com = adapter.SelectCommand;
            com.Parameters.Clear();
            com.CommandText = sb.ToString();

            com.Parameters.Add(new SqlParameter("@SDW_Vcl_ID", SqlDbType.Int));
            com.Parameters.Add(new SqlParameter("@SDW_Date_Begin", SqlDbType.DateTime));
            com.Parameters.Add(new SqlParameter("@SDW_Date_End", SqlDbType.DateTime));
            com.Parameters.Add(new SqlParameter("@SDW_RealDate_Begin", SqlDbType.DateTime));
            com.Parameters.Add(new SqlParameter("@SDW_RealDate_End", SqlDbType.DateTime));
            com.Parameters.Add(new SqlParameter("@SDW_Year", SqlDbType.Int));
            com.Parameters.Add(new SqlParameter("@SDW_Week", SqlDbType.Int));
            com.Parameters.Add(new SqlParameter("@SDW_Lo_Begin", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_La_Begin", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_Lo_End", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_La_End", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_Distince", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_tWorkTime_Begin", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_tWorkTime_End", SqlDbType.Float));
            com.Parameters.Add(new SqlParameter("@SDW_Value", SqlDbType.Float));



            com.Parameters["@SDW_Vcl_ID"].Value = SDW_Vcl_ID;
            // A begin date equal to new DateTime() is sent as NULL, and SDW_Year becomes NULL with
            // it. The same sentinel applies to the other three dates below.
            if (SDW_Date_Begin != new DateTime())
            {
                com.Parameters["@SDW_Date_Begin"].Value = SDW_Date_Begin;
                com.Parameters["@SDW_Year"].Value = SDW_Date_Begin.Year;

            }
            else
            {
                com.Parameters["@SDW_Date_Begin"].Value = System.DBNull.Value;
                com.Parameters["@SDW_Year"].Value = System.DBNull.Value;
            }
            if (SDW_Date_End != new DateTime()) com.Parameters["@SDW_Date_End"].Value = SDW_Date_End;
            else com.Parameters["@SDW_Date_End"].Value = System.DBNull.Value;
            if (SDW_RealDate_Begin != new DateTime()) com.Parameters["@SDW_RealDate_Begin"].Value = SDW_RealDate_Begin;
            else com.Parameters["@SDW_RealDate_Begin"].Value = System.DBNull.Value;
            if (SDW_RealDate_End != new DateTime()) com.Parameters["@SDW_RealDate_End"].Value = SDW_RealDate_End;
            else com.Parameters["@SDW_RealDate_End"].Value = System.DBNull.Value;
            // A week of -1 and an empty string for each text value are sent as NULL. The text
            // values go into Float parameters and are converted when the command runs, so a string
            // that is not a number makes ExecuteNonQuery throw.
            if (SDW_Week != -1) com.Parameters["@SDW_Week"].Value = SDW_Week;
            else com.Parameters["@SDW_Week"].Value = System.DBNull.Value;
            
            if (SDW_Lo_Begin != "") com.Parameters["@SDW_Lo_Begin"].Value = SDW_Lo_Begin;
            else com.Parameters["@SDW_Lo_Begin"].Value = System.DBNull.Value;
            if (SDW_La_Begin != "") com.Parameters["@SDW_La_Begin"].Value = SDW_La_Begin;
            else com.Parameters["@SDW_La_Begin"].Value = System.DBNull.Value;
            if (SDW_Lo_End != "") com.Parameters["@SDW_Lo_End"].Value = SDW_Lo_End;
            else com.Parameters["@SDW_Lo_End"].Value = System.DBNull.Value;
            if (SDW_La_End != "") com.Parameters["@SDW_La_End"].Value = SDW_La_End;
            else com.Parameters["@SDW_La_End"].Value = System.DBNull.Value;
            if (SDW_Distince != "") com.Parameters["@SDW_Distince"].Value = SDW_Distince;
            else com.Parameters["@SDW_Distince"].Value = System.DBNull.Value;
            if (SDW_tWorkTime_Begin != "") com.Parameters["@SDW_tWorkTime_Begin"].Value = SDW_tWorkTime_Begin;
            else com.Parameters["@SDW_tWorkTime_Begin"].Value = System.DBNull.Value;
            if (SDW_tWorkTime_End != "") com.Parameters["@SDW_tWorkTime_End"].Value = SDW_tWorkTime_End;
            else com.Parameters["@SDW_tWorkTime_End"].Value = System.DBNull.Value;
            if (SDW_Value != "") com.Parameters["@SDW_Value"].Value = SDW_Value;
            else com.Parameters["@SDW_Value"].Value = System.DBNull.Value;


            // ExecuteNonQuery does not open the connection itself, so it is opened here, and
            // finally closes it even if the insert throws.
            adapter.SelectCommand.Connection.Open();
            try
            {
                adapter.SelectCommand.ExecuteNonQuery();
            }
            finally
            {
                adapter.SelectCommand.Connection.Close();
            }
            com.Parameters.Clear();
            com.Dispose();
        }
        #endregion



        #region 查询操作



        /// <summary>
        /// 查询统计日期部门编号的车辆信息
        /// </summary>
        /// <param name="SDW_Date">时间</param>
        private DataTable SelectStatData_Week(DateTime SDW_Date)
        {
            // Matches rows whose SDW_Date_Begin equals the given value exactly, including the time
            // of day. Read failures are retried every ten seconds and only printed to the console.
            adapter.SelectCommand.CommandText = "select * from StatData_Week where SDW_Date_Begin ='" + SDW_Date + "'";

            DataTable dt = new DataTable();
            while (true)
            {
                try
                {
                    adapter.Fill(dt);
                    return dt;
                }
                catch (Exception ex)
                {
                    Console.WriteLine("查询统计信息出错:休眠十秒钟" + ex.ToString());
                    System.Threading.Thread.Sleep(10000);//10秒钟
                }
            }
        }
        #endregion
        #endregion

        [STAThread]
        static void Main(string[] args)
        {
            // time is yesterday at the current clock time. The daily statistics use only its date,
            // but the window in CheckRcvRecord and the end of the rebuild loop compare against the
            // full value. For example, a run at 02:00 produces statistics for the previous
            // calendar day.
            DateTime time = DateTime.Now.AddDays(-1);
            Statistics statistics = new Statistics();
            // With a begin and an end date, only the history update runs over that range.
            if (args.Length == 2)
            {
                // DateTime.Parse reads both arguments with the current culture, and a value it
                // cannot read throws before any work starts.
                statistics.UpdateHistory(DateTime.Parse(args[0]), DateTime.Parse(args[1]));
                return;
            }
            // BufferRecord must come after DataStatistics, because it uses the conn, adapter and
            // err fields that DataStatistics creates and does not create them itself.
            statistics.DataStatistics(time);
            statistics.BufferRecord(time);
        }
    }
}
