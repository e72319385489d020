using System;
using System.IO;

namespace LightningProtection
{
    /// <summary>
    /// The add-in's log: AppMain.LoggerShow appends each message, with its time and level, to a file in the
    /// user's temporary folder.
    /// </summary>
    public static class FileLogger
    {
        private static readonly object writing = new object();

        public static string LogFilePath { get; } = Path.Combine(Path.GetTempPath(), "LightningProtection.log");

        private static void Write(string level, string message)
        {
            lock (writing)
            {
                File.AppendAllText(LogFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} {message}{Environment.NewLine}");
            }
        }

        public static void Info(string message) => Write("INFO", message);

        public static void Error(string message, Exception ex) => Write("ERROR", message + " " + ex);
    }
}
