using System;
using System.IO;

namespace StatData_Daily
{
    /// <summary>
    /// 运行日志
    /// </summary>
    class ErrLog
    {
        /// <summary>
        /// 写运行日志
        /// </summary>
        /// <param name="message">日志信息</param>
        public void ErrMessage(string message)
        {
            // One line per call, appended to ErrLog.txt in the working directory.
            StreamWriter sw = new StreamWriter("ErrLog.txt", true);
            sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + message);
            sw.Flush();
            sw.Close();
        }
    }
}
