using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TALDANIX.Check.Server.Loggers
{
    /// <summary>
    /// Collects the lines of one run in memory and writes them to that run's log file.
    /// </summary>
    public static class FileLogger
    {
        private static readonly List<string> LogMessages = new List<string>();

        public static string LogFilePath { get; private set; } = string.Empty;

        /// <summary>
        /// Makes a new, empty log file for a run, named with the date and time, in the user's own
        /// application data folder.
        /// </summary>
        public static void CreateLogFile()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ObreFen Check", "Logs");
            Directory.CreateDirectory(folder);
            LogFilePath = Path.Combine(folder, $"ObreFen-Check_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log");
            File.WriteAllText(LogFilePath, string.Empty);
        }

        public static void ClearLogMessages()
        {
            lock (LogMessages)
            {
                LogMessages.Clear();
            }
        }

        /// <summary>
        /// Adds one time-stamped line to the run's log.
        /// </summary>
        public static void Log(string message)
        {
            lock (LogMessages)
            {
                LogMessages.Add($"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}");
            }
        }

        /// <summary>
        /// Writes the collected lines to the log file; with false it first adds that no network
        /// adapter with a gateway was found.
        /// </summary>
        public static async Task WriteAllTextToFile(bool networkAvailable)
        {
            if (!networkAvailable)
            {
                Log("No network adapter with a default gateway was found.");
            }

            string[] lines;
            lock (LogMessages)
            {
                lines = LogMessages.ToArray();
            }
            await File.WriteAllLinesAsync(LogFilePath, lines);
        }
    }
}
