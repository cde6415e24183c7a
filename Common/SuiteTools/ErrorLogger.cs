using System;
using System.IO;

namespace Common.SuiteTools
{
    /// <summary>
    /// Appends to one log file a name, in the SuiteLogs folder under the temporary folder.
    /// </summary>
    public static class ErrorLogger
    {
        static readonly string s_folder = Path.Combine(Path.GetTempPath(), "SuiteLogs");

        public static void Log(string name, string text, string extra = null)
        {
            Directory.CreateDirectory(s_folder);
            File.AppendAllText(Path.Combine(s_folder, name + ".log"), $"{DateTime.Now:O} {text}{Environment.NewLine}{(extra == null ? "" : extra + Environment.NewLine)}");
        }

        public static void Log(string name, Exception exception)
        {
            Log(name, exception.ToString());
        }

        /// <summary>
        /// The name with the time appended, for a log file of its own.
        /// </summary>
        public static string TimedName(string name)
        {
            return $"{name}_{DateTime.Now:yyyyMMdd_HHmmss}";
        }
    }
}
