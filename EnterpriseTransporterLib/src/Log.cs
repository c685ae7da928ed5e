using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Static class used for logging to file
    /// </summary>
    public static class Log
    {
        /// <summary>
        /// Guards Init so a second call keeps the first writer and does not log the start message
        /// again.
        /// </summary>
        private static bool initialized = false;
        /// <summary>
        /// The process id
        /// </summary>
        private static string procId = Convert.ToString(Process.GetCurrentProcess().Id, CultureInfo.InvariantCulture);

        /// <summary>
        /// System.Diagnostics.TraceSwitch
        /// </summary>
        private static TraceSwitch traceSwitch = new TraceSwitch("LogLevel", "The global app log level", "4");

        /// <summary>
        /// My Application Data Directory
        /// </summary>
        private static string runningDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        /// <summary>
        /// My Application Data Directory + append the log sub directory
        /// </summary>
        private static string logDirectory = runningDirectory + "\\Example Vendor\\BlackBerry Enterprise Transporter\\Logs";

        /// <summary>
        /// The object that writes to file -- will rollover automatically
        /// </summary>
        private static RollingTextWriter myRollingTextListener = null;

        /// <summary>
        /// Public function to open the log
        /// </summary>
        /// <param name="identifier"></param>
        public static void Init(string identifier, string startMessage)
        {
            // Only the first call creates the writer; identifier and startMessage of later calls
            // are ignored.
            if (!initialized)
            {
                // The writer must exist before the first log line, because TraceLine drops lines
                // while it is null.
                myRollingTextListener = new RollingTextWriter(identifier, logDirectory);
                // ConsoleInfo runs after the writer exists, so the start message reaches both the
                // console and the file.
                Log.ConsoleInfo(startMessage);
                Log.Info("[ENV] Process starting with ID of {0}", procId);
                initialized = true;
            }
        }

        /// <summary>
        /// use debug and above for most logging
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="arguments">The arguments.</param>
        [Conditional("TRACE")]
        public static void Error(string msg, params object[] arguments)
        {
            // Calls are removed from callers compiled without TRACE; otherwise the LogLevel switch
            // filters at run time, and its default "4" (Verbose) lets every level through unless
            // configuration sets another value.
            if (traceSwitch.TraceError)
            {
                TraceLine(TraceLevel.Error, msg, arguments);
            }
        }

        /// <summary>
        /// This should be used for things that can't be checked at
        /// the time of code, but might occur at runtime. If debugging, can
        /// help you to find where a problem occured. 
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="arguments"></param>
        [Conditional("TRACE")]
        public static void Warning(string msg, params object[] arguments)
        {
            if (traceSwitch.TraceWarning)
            {
                TraceLine(TraceLevel.Warning, msg, arguments);
            }
        }

        /// <summary>
        /// Info should be used for diagnostic info such as results of lookups
        /// etc. It should only contain enough information to gauge where a
        /// problem might be when attempting to debug.
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="arguments"></param>
        [Conditional("TRACE")]
        public static void Info(string msg, params object[] arguments)
        {
            if (traceSwitch.TraceInfo)
            {
                TraceLine(TraceLevel.Info, msg, arguments);
            }
        }

        /// <summary>
        /// Verbose type of debugging that includes the return results of all method
        /// collection when a method is entered/exited. Used for deep scrutiny of processes
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="arguments"></param>
        [Conditional("TRACE")]
        public static void Debug(string msg, params object[] arguments)
        {
            if (traceSwitch.TraceVerbose)
            {
                TraceLine(TraceLevel.Verbose, msg, arguments);
            }
        }

        /// <summary>
        /// Logs to file and to the full version console window
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="arguments"></param>
        [Conditional("DEBUG")]
        public static void ConsoleDebug(string messageFormat, params object[] arguments)
        {
            // Removed from callers compiled without DEBUG; the inner Debug call is still also
            // subject to TRACE and the switch level.
            Log.WriteToConsole(messageFormat, arguments);
            Debug(messageFormat, arguments);
        }

        /// <summary>
        /// Logs to file and to the full version console window
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="arguments"></param>
        public static void ConsoleInfo(string messageFormat, params object[] arguments)
        {
            // The console line is always written; the file line only when the switch allows Info.
            Log.WriteToConsole(messageFormat, arguments);
            Info(messageFormat, arguments);
        }

        /// <summary>
        /// Logs to file and to the full version console window
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="arguments"></param>
        public static void ConsoleWarning(string messageFormat, params object[] arguments)
        {
            Log.WriteToConsole(messageFormat, arguments);
            Warning(messageFormat, arguments);
        }

        /// <summary>
        /// Logs to file and to the full version console window
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="arguments"></param>
        public static void ConsoleError(string messageFormat, params object[] arguments)
        {
            Log.WriteToConsole(messageFormat, arguments);
            Error(messageFormat, arguments);
        }

        /// <summary>
        /// Logs to the full version console window only
        /// </summary>
        /// <param name="messageFormat"></param>
        /// <param name="arguments"></param>
        public static void ConsoleOnly(string messageFormat, params object[] arguments)
        {
            Log.WriteToConsole(messageFormat, arguments);
        }

        /// <summary>
        /// Simple wrapper for writing a message out to the appropriate log file based on
        /// TraceLevel
        /// </summary>
        /// <param name="level"></param>
        /// <param name="msg"></param>
        /// <param name="arguments"></param>
        private static void TraceLine(TraceLevel level, string msg, params object[] arguments)
        {
            string prefix = null;
            // Verbose is labelled DEBUG to match the Debug method that writes at that level.
            switch (level)
            {
                case TraceLevel.Error:
                    prefix = "ERROR";
                    break;
                case TraceLevel.Warning:
                    prefix = "WARNING";
                    break;
                case TraceLevel.Info:
                    prefix = "INFO";
                    break;
                case TraceLevel.Verbose:
                    prefix = "DEBUG";
                    break;
                default:
                    prefix = "DEFAULT";
                    break;
            }

            // A malformed format string or a null msg becomes an error line in the file instead of
            // an exception in the caller; other exception types still propagate.
            try
            {
                // Formatting only when arguments are given lets a message with literal braces and
                // no arguments pass unchanged.
                if (arguments.Length != 0)
                {
                    msg = string.Format(CultureInfo.InvariantCulture, msg, arguments);
                }
                // Example: thread 420 on the 7th of March at 14:05:09.042 gives "(03/07
                // 14:05:09.042):{0x01A4:7} [INFO] msg"; the OS thread id is already hex-padded to
                // four digits before formatting.
                string str = string.Format(CultureInfo.InvariantCulture, "({0:00}/{1:00} {2:00}:{3:00}:{4:00}.{5:000}):{{0x{6,4:X}:{7}}} [{8:s}] {9}",
                                    DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour,
                                    DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond,
                                    AppDomain.GetCurrentThreadId().ToString("X", CultureInfo.InvariantCulture).PadLeft(4, '0'),
                                    System.Threading.Thread.CurrentThread.ManagedThreadId,
                                    prefix, msg);
                // Lines logged before Init are dropped silently.
                if (myRollingTextListener != null) { myRollingTextListener.WriteLine(str); }
            }
            catch (FormatException ex)
            {
                if (myRollingTextListener != null)
                {
                    myRollingTextListener.WriteLine("There was an error formatting the log line: " + ex.ToString());
                }
            }
            catch (ArgumentNullException ex)
            {
                if (myRollingTextListener != null)
                {
                    myRollingTextListener.WriteLine("Null argument in log line: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Write a message to the console.  We prepend the time to the front of the log line
        /// using ISO 8601 standard (without the longer date).
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="arguments"></param>
        private static void WriteToConsole(string msg, params object[] arguments)
        {
            // Console failures, including IOException from Console.WriteLine, are reported to the
            // file only, and only once the writer exists.
            try
            {
                if (arguments.Length != 0)
                {
                    msg = string.Format(CultureInfo.InvariantCulture, msg, arguments);
                }

                // Example: "(03/07 14:05:09) msg"; the console form has no milliseconds, thread
                // ids or level.
                string str = string.Format(CultureInfo.InvariantCulture, "({0:00}/{1:00} {2:00}:{3:00}:{4:00}) {5}",
                    DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour,
                    DateTime.Now.Minute, DateTime.Now.Second, msg);
                Console.WriteLine(str);
            }
            catch (FormatException ex)
            {
                if (myRollingTextListener != null)
                {
                    myRollingTextListener.WriteLine("There was an error formatting the console line: " + ex.ToString());
                }
            }
            catch (ArgumentNullException ex)
            {
                if (myRollingTextListener != null)
                {
                    myRollingTextListener.WriteLine("Null argument in console line: " + ex.ToString());
                }
            }
            catch (IOException ex)
            {
                if (myRollingTextListener != null)
                {
                    myRollingTextListener.WriteLine("Exception writing to console: " + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Get full filename of the log file being used
        /// </summary>
        public static string FileName
        {
            get
            {
                // Valid only after Init; before it the writer is null.
                return myRollingTextListener.FileName;
            }
        }

        /// <summary>
        /// Get the application data directory
        /// </summary>
        public static string RunningDirectory
        {
            get
            {
                return runningDirectory;
            }
        } // End RunningDirectory
    } // End Class
} // End Namespace
