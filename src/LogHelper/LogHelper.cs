using System;
using System.IO;

namespace LogHelper
{
    public enum LogType
    {
        Notice,
        Exception
    }

    /// <summary>
    /// The program's own log of unhandled and gateway exceptions: one file a day under
    /// Log/Exception in the working directory, each entry with its time and type. Safe from any
    /// thread.
    /// </summary>
    public class LogHelper
    {
        public static LogHelper Instance { get; } = new LogHelper();

        private readonly object _lock = new object();

        private const string LogFolder = "Log/Exception";

        /// <summary>
        /// Makes the log folder; writing also makes it when Start was not called.
        /// </summary>
        public void Start()
        {
            Directory.CreateDirectory(LogFolder);
        }

        public void WriteLog(string content, LogType type)
        {
            lock (_lock)
            {
                Start();
                File.AppendAllText(Path.Combine(LogFolder, DateTime.Now.ToString("yyyyMMdd") + ".log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {content}{Environment.NewLine}");
            }
        }

        public void WriteExceptionLog(Exception exception)
        {
            WriteLog(exception.GetType().FullName + ": " + exception.Message + Environment.NewLine + exception.StackTrace, LogType.Exception);
        }
    }
}
