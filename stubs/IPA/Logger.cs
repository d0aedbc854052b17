// Stand-in for BSIPA's IPA.Logging.Logger: writes each line to the console and keeps it for the start
// and the tests to read.
using System;
using System.Collections.Generic;

namespace IPA.Logging
{
    public class Logger
    {
        private readonly string _name;
        private readonly List<string> _messages = new List<string>();

        public Logger(string name)
        {
            _name = name;
        }

        public IReadOnlyList<string> Messages => _messages;

        private void Write(string level, string message)
        {
            var line = $"[{level} @ {_name}]: {message}";
            lock (_messages) _messages.Add(line);
            Console.WriteLine(line);
        }

        public void Debug(string message) => Write("DEBUG", message);
        public void Info(string message) => Write("INFO", message);
        public void Error(string message) => Write("ERROR", message);
        public void Critical(string message) => Write("CRITICAL", message);
    }
}
