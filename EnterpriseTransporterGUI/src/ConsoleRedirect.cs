/*
 * A TextWriter that collects console lines in an in-memory buffer so they can be read later.
 * Setting Redirected to true installs it as Console.Out, and setting it to false restores the
 * writer that was Console.Out when this object was created. WriteLine calls append under waitLock,
 * and LogStream returns everything collected so far and starts a fresh buffer.
 */
using System;
using System.IO;
using System.Text;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    class ConsoleRedirect : TextWriter
    {
        public override void WriteLine(string messageFormat)
        {
            lock (this.waitLock)
            {
                this.logStream.AppendLine(messageFormat);
            }
        }

        public override void WriteLine(string messageFormat, params object[] arguments)
        {
            // Formatting happens outside the lock, so only the append is serialized.
            String result = string.Format(messageFormat, arguments);
            lock (this.waitLock)
            {
                this.logStream.AppendLine(result);
            }
        }

        public bool Redirected
        {
            get { return redirected; }
            set
            {
                redirected = value;
                if (redirected)
                {
                    Console.SetOut(this);
                }
                else
                {
                    Console.SetOut(consoleOut);
                }
            }
        }

        private bool redirected;
        protected readonly Object waitLock = new Object();
        private TextWriter consoleOut = Console.Out;
        private StringBuilder logStream = new StringBuilder();

        /// <summary>
        /// Swaps in a new buffer under the lock, so each line is returned by exactly one read. For
        /// example, writing two lines and reading gives both, and an immediate second read gives an
        /// empty string.
        /// </summary>
        public string LogStream
        {
            get
            {
                StringBuilder targetStream;
                lock (this.waitLock)
                {
                    targetStream = this.logStream;
                    this.logStream = new StringBuilder();
                }

                return targetStream.ToString();
            }
        }

        public int Length
        {
            get
            {
                lock (this.waitLock)
                {
                    return logStream.Length;
                }
            }
        }

        public override Encoding Encoding
        {
            get { return Encoding.ASCII; }
        }
    }
}
