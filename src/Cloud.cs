/*
 * Small shared services: the error log file, the period date the reports count back from, and the
 * connection string of the Keypad (point of sale) database.
 */
using System;
using System.Configuration;
using System.IO;

namespace MiraLin
{
    public static class Cloud
    {
        /// <summary>
        /// Appends a time-stamped line to the day's file Logs\Log_yyyyMMdd.txt beside the
        /// application, creating the folder and file when needed.
        /// </summary>
        public static void CreateLogFile(string Message)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, "Log_" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
                DateTime.Now.ToString("HH:mm:ss ") + Message + Environment.NewLine);
        }

        public static DateTime GetCurrentPeriodDate()
        {
            return DateTime.Now;
        }

        public static DateTime GetFirstDateOfMonth(DateTime Date)
        {
            return new DateTime(Date.Year, Date.Month, 1);
        }

        /// <summary>
        /// The "Keypad" entry of the application's connection strings.
        /// </summary>
        public static string KeypadConnection()
        {
            return ConfigurationManager.ConnectionStrings["Keypad"].ConnectionString;
        }
    }
}
