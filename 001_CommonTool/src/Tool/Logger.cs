using System;
using System.Collections.Generic;
using System.IO;

namespace CommonTool.Tool
{
    /// <summary>
    /// Writes each log line to every registered writer.
    /// </summary>
    public class Logger
    {
        private readonly List<TextWriter> writers = new List<TextWriter>();

        public void Register(TextWriter writer)
        {
            lock (writers)
                writers.Add(writer);
        }

        public void Log(LogLevel level, string message)
        {
            string line = $"{DateTime.Now:yyyy/MM/dd HH:mm:ss.fff} [{level}] {message}";
            lock (writers)
                foreach (var writer in writers)
                    writer.WriteLine(line);
        }
    }
}
