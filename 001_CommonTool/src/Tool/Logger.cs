using System.Collections.Generic;
using System.IO;

namespace CommonTool.Tool
{
    /// <summary>
    /// The writers that log output goes to.
    /// </summary>
    public class Logger
    {
        private readonly List<TextWriter> writers = new List<TextWriter>();

        public void Register(TextWriter writer)
        {
            lock (writers)
                writers.Add(writer);
        }
    }
}
