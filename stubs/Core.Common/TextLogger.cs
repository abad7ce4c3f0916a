// Stand-in for the host application's text logger: appends each entry as one tab-separated line to a text file.
using System;
using System.IO;

namespace Zensaro.Core.Common
{
    public class TextLogger : ILogger
    {
        private readonly string _path;
        private readonly object _lock = new object();

        public TextLogger(string path)
        {
            _path = path;
        }

        public void Write(Exception exception, Severity severity, string message)
        {
            Write(message + " " + exception, Category.Exception, severity);
        }

        public void Write(string message, Category category, Severity severity)
        {
            lock (_lock)
            {
                File.AppendAllText(_path, string.Format("{0:o}\t{1}\t{2}\t{3}{4}", DateTime.Now, category, severity, message, Environment.NewLine));
            }
        }
    }
}
