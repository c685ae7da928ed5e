using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// A trace listener that writes output to a text file in the log directory and that
    /// automatically generates a new filename for each day.
    /// </summary>
    public class RollingTextWriter : TraceListener
    {
        private string filename = "";
        private string componentIdentifier;
        private string logDirectory;
        private DateTime currentDate;
        private FileStream fileStream;
        private StreamWriter traceWriter;
        private TextWriter syncedWriter;

        /// <summary>
        /// Clears the read-only flag on an existing file for the day so that Append can open it.
        /// FileShare.ReadWrite lets other handles use the log at the same time. AutoFlush pushes
        /// each write straight to disk.
        /// </summary>
        public RollingTextWriter(string componentIdentifier, string logDirectory)
        {
            this.componentIdentifier = componentIdentifier;
            this.logDirectory = logDirectory;

            filename = GenerateFilename();

            if (File.Exists(filename) && (File.GetAttributes(filename) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
            {
                File.SetAttributes(filename, FileAttributes.Normal);
            }

            fileStream = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            traceWriter = new StreamWriter(fileStream);
            traceWriter.AutoFlush = true;
            syncedWriter = TextWriter.Synchronized(traceWriter);
        }

        /// <summary>
        /// Write the output
        /// </summary>
        /// <param name="message">The output message</param>
        public override void Write(string message)
        {
            CheckRollover();
            syncedWriter.Write(message);
        }

        /// <summary>
        /// Write the output with a carriage return
        /// </summary>
        /// <param name="message">The output message</param>
        public override void WriteLine(string message)
        {
            CheckRollover();
            syncedWriter.WriteLine(message);
        }

        /// <summary>
        /// Log file name with embedded date
        /// </summary>
        public string FileName
        {
            get { return filename; }
        }

        /// <summary>
        /// Generate the new log file name
        /// </summary>
        /// <returns>The filename</returns>
        private string GenerateFilename()
        {
            // CheckRollover compares against this value, so it must be refreshed whenever a new
            // name is generated.
            currentDate = DateTime.Today;

            string machineName = System.Environment.MachineName;
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            Directory.CreateDirectory(logDirectory);

            // Yields names like MACHINE_component_yyyyMMdd.txt. The invariant culture keeps the
            // date digits independent of the user's locale.
            string shortFileName = machineName + "_" + componentIdentifier + "_" + currentDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".txt";
            string longFileName;

            // Falls back to the application-data folder if the log directory is still missing.
            if (Directory.Exists(logDirectory))
            {
                longFileName = logDirectory + "\\" + shortFileName;
            }
            else
            {
                longFileName = appData + "\\" + shortFileName;
            }

            return longFileName;
        }

        /// <summary>
        /// Check if the log should rollover to a new file
        /// </summary>
        private void CheckRollover()
        {
            // Compares date-only values, so the first write after midnight switches to the next
            // day's file. That file is opened in append mode.
            if (currentDate.CompareTo(DateTime.Today) != 0)
            {
                traceWriter.Close();
                syncedWriter.Close();

                filename = GenerateFilename();

                traceWriter = new StreamWriter(filename, true);
                traceWriter.AutoFlush = true;
                syncedWriter = TextWriter.Synchronized(traceWriter);
            }
        }

        /// <summary>
        /// Closes both writers and the stream opened in the constructor.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                traceWriter.Close();
                syncedWriter.Close();
                fileStream.Dispose();
            }
        }
    }
}
