using System;
using System.IO;
using System.Xml;
using System.Data;
using Microsoft.Win32;
using System.Threading;
using System.Management;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

using Reflection = System.Reflection;
using Runtime    = System.Runtime;

namespace Torrora.Enterprise.Brk.EnterpriseTransporter
{
    /// <summary>
    /// Manages flow of execution for batch re-parenting UMT.  The Exe consumer
    /// must catch exceptions that are thrown from methods of this class.  Some
    /// exceptions are non-fatal and can be handled gracefully by the consumer
    /// while others are fatal and indicate an unrecoverable error condition,
    /// such as being unable to create mialins on the destination server.
    /// </summary>
    public class UmtController : IDisposable
    {        
        #region Fields
        /// <summary>
        /// Shared singleton filled by Build in the constructor. CheckForBuaClient reads "buapath"
        /// from it, so it sees whatever Build has stored by the time it runs.
        /// </summary>
        static PropertiesModel properties   = PropertiesModel.Instance;

        private ManifestModel   manifestModel;
        private TransporterModel transporterModel;
        private DatabaseModel   databaseModel;

        private bool            initialized = false;
        private bool            started     = false;
        private string          OSVersion;

        /// <summary>
        /// Static, so every instance shares these two events; the ShutdownEvent setter can replace
        /// shutdownEvent for all of them.
        /// </summary>
        private static AutoResetEvent   shutdownEvent = new AutoResetEvent(false);
        private static AutoResetEvent   exceptionEvent= new AutoResetEvent(false);
        /// <summary>
        /// Order matters: WaitAny returns the lowest signalled index, so a shutdown at 0 wins over
        /// an exception at 1 when both are set.
        /// </summary>
        private        AutoResetEvent[] umtEvents     = new AutoResetEvent[2];
        /// <summary>
        /// Set by Stop and waited on by Join. It is auto-reset, so one Set releases one waiting
        /// Join.
        /// </summary>
        private        AutoResetEvent   fullyShutdown = new AutoResetEvent(false);
        #endregion 

    #region Constructors

        /// <summary>
        /// Initializes instance to manage entire UMT.  This ctor's job is to do the
        /// things that must be done based on command line arguments, if the operation
        /// fails, the exe will provide usage feedback to end user about how to specify
        /// properties that are required to properly run the utility or provide briefer
        /// information (e.g. file not found) to the end user to say what the problem is.
        /// </summary>
        /// <param name="args">Command line arguments to use when building properites.</param>
        /// <exception cref="IOException">
        /// If unable to read the configuration file specified by the command line parameters.
        /// </exception>
        public UmtController( string[] args )
        {
            // These four subscriptions on static and singleton sources are removed in
            // Dispose(true). While subscribed, those sources hold a reference to this instance and
            // call into it.
            ExceptionHandler.ExceptionEvent += this.OnHandlerException;

            SourceDatabase.Instance.SqlErrorEvent += this.HandleSqlErrorEvent;
            DestinationDatabase.Instance.SqlErrorEvent += this.HandleSqlErrorEvent;
            BasCommand.BasErrorEvent += this.HandleBasErrorEvent;

            // Start logging output and start performance counters
            // ***************************************************************
            Version currentVersion = Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            string   currentVersionString = currentVersion.ToString();

            OSVersion      = Environment.OSVersion.ToString();
            string userName    = Environment.UserName.ToString();
            string currentDir  = Environment.CurrentDirectory.ToString();
            string machineName = Environment.MachineName.ToString();
            string domainName  = Environment.UserDomainName.ToString();
            // GetEnvironmentVariable returns null when the variable is unset, and ToString on null
            // then throws out of the constructor.
            string procID      = Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER").ToString();
            string sysVer      = Runtime::InteropServices.RuntimeEnvironment.GetSystemVersion().ToString();
            string localTZName = TimeZone.CurrentTimeZone.StandardName.ToString();

            Log.Init("BBET","[ENV] BlackBerry Enterprise Transporter " + currentVersionString + " Starting Up...");
            Log.Info("[ENV] Processor: "           + procID);
            Log.Info("[ENV] Current Process: "     + currentDir + @"\EnterpriseTransporter.exe");
            Log.Info("[ENV] Computer Host Name: "  + machineName + ", OS Version: " + OSVersion);
            Log.Info("[ENV] Logged In User: "      + domainName + @"\" + userName);
            Log.Info("[ENV] .NET Version: "        + sysVer);
            Log.Info("[ENV] Local Time Zone: "     + localTZName);

            // Get memory info, this will only work on WindowsXP or later
            ObjectQuery os       = new ObjectQuery("SELECT * FROM Win32_OperatingSystem");
            ManagementObjectSearcher managementSearcher = new ManagementObjectSearcher(os);            
            // Win32_OperatingSystem reports these memory values in kilobytes. Any failure here is
            // only logged, so startup continues without them.
            try
            {
                foreach ( ManagementObject managementObject in managementSearcher.Get() )
                {
                    Log.Info("[ENV] Total Visable Memory Size\t = " + managementObject["TotalVisibleMemorySize"] +" KB");
                    Log.Info("[ENV] Free Physical Memory\t = "       + managementObject["FreePhysicalMemory"] + " KB");
                    Log.Info("[ENV] Total Virtual Memory Size\t = "    + managementObject["TotalVirtualMemorySize"] + " KB");
                    Log.Info("[ENV] Free Virtual Memory\t = "        + managementObject["FreeVirtualMemory"] + " KB");
                }
            }
            catch (Exception e)
            {
                Log.Error("Error retrieving memory information.  Exception: {0}", e.ToString());
            }
            // Runs after both the success path and the logged-failure path. An exception from
            // Dispose itself is not caught.
            managementSearcher.Dispose();
            // ***************************************************************

            // these events will control when we shut down
            umtEvents[0] = shutdownEvent;
            // umtEvents holds the static event objects current at this point. Replacing
            // ShutdownEvent later does not change what ThreadProc waits on.
            umtEvents[1] = exceptionEvent;

            // Store off command line properties first
            properties.Build(args);
            
            // create the ManifestModel that we'll give our TransporterModel
            manifestModel = new ManifestModel();
            // create TransporterModel which coordinates dataflow
            transporterModel = new TransporterModel();
            // not validating the batch file when loading so create database model here
            databaseModel = new DatabaseModel();
        }        
    #endregion

    #region Member Methods

        /// <summary>
        /// Tests whether BasSoap can log in to the Destination server
        /// </summary>
        public bool Initialize( )
        {
            Log.Info("Initializing UMTController");

            // Initialize the source and destination database connections
            Log.ConsoleInfo("Initializing source database connection: {0}", properties["srcDbLabel"]);
            // Both connections are always attempted, even when the source fails, so both errors
            // can be reported in one run.
            bool srcInit  = SourceDatabase.Instance.Initialize(properties["srcDBConnString"]);

            Log.ConsoleInfo("Initializing destination database connection: {0}", properties["destDbLabel"]);
            bool destInit = DestinationDatabase.Instance.Initialize(properties["destDBConnString"]);
            
            if ( srcInit && (destInit != false) )
            {
                initialized = true;
                Log.Info("UMTController initialized successfully");   
            }
            else
            {
                initialized = false;

                if ( !srcInit )
                {
                    Log.ConsoleError("Failed to initialize source database connection: {0}", SourceDatabase.Instance.InitError);
                }

                if ( !destInit )
                {
                    Log.ConsoleError("Failed to initialize destination database connection: {0}", DestinationDatabase.Instance.InitError);
                }
            }

            // Start refuses to run unless this stored value is true.
            return initialized;
        }

        /// <summary>Tells UMT to go.  This method will return immediately, and spawn an
        /// internal thread to do the work of migrating BlackBerry users.  The main thread
        /// should periodically call Join to determine when to exit.</summary>
        public bool Start( bool execute )
        {
            if ( !initialized )
            {
                Log.Error("UMTController not initialized");
                return false;
            }
            
            // Each BAS setting is copied only when its key is present. An absent key leaves the
            // BasCommand value unchanged.
            if ( properties.Contains("basusername") )
            {
                BasCommand.BasUserName = properties["basusername"];
            }
            if ( properties.Contains("baspassword") )
            {
                BasCommand.BasPassword = properties["baspassword"];
            }
            if ( properties.Contains("basdomain") )
            {
                BasCommand.BasDomain   = properties["basdomain"];
            }
            if ( properties.Contains("basauthtype") )
            {
                BasCommand.BasAuthType = properties["basauthtype"];
            }

            // If we are not doing bulk processing then perform the following
            // Blackberry user notification email setup.
            if ( !this.manifestModel.OptionBulk && properties.Contains("noticeEmailEnabled") && (properties["noticeEmailEnabled"] == "true") )
            {
                EmailSender.SendEmailEnabled = true; // enabling blackberry email notification set up

                // SMTP keys that are absent leave the matching EmailSender values as they are. The
                // port is passed through as a string.
                if ( properties.Contains("smtpServer") ) 
                {
                    EmailSender.Server = properties["smtpServer"];
                }
                if ( properties.Contains("smtpPort") ) 
                {
                    EmailSender.Port = properties["smtpPort"];
                }
                if ( properties.Contains("smtpAuthUser") )
                {
                    EmailSender.SmtpAuthUser = properties["smtpAuthUser"];
                }
                if ( properties.Contains("smtpAuthPassword") )
                {
                    EmailSender.SmtpAuthPassword = properties["smtpAuthPassword"];
                }
                if ( properties.Contains("noticeSmtpFrom") )
                {
                    EmailSender.FromAddress = properties["noticeSmtpFrom"];
                }
                if ( properties.Contains("noticeSmtpReplyTo") )
                {
                    EmailSender.ReplyToAddress = properties["noticeSmtpReplyTo"];
                }
                if ( properties.Contains("noticeSmtpSubject") )
                {
                    EmailSender.Subject = properties["noticeSmtpSubject"];
                }
                if ( properties.Contains("noticeSmtpBody") )
                {
                    EmailSender.Body = properties["noticeSmtpBody"];
                }
            }
            else
            {
                // Reached when bulk mode is on, the key is missing, or its value is anything but
                // the exact lowercase "true". This clears any earlier enabled state.
                EmailSender.SendEmailEnabled = false;
            }

            // Runs before the transporter starts, so it happens even when transporterModel.Start
            // returns false.
            manifestModel.UpdateLastRunMeta(execute);
            // On a false return no ThreadProc runs, so fullyShutdown is then set only by a direct
            // Stop call.
            if ( transporterModel.Start(execute) )
            {
                started = true;
                // This is a foreground thread, so the process stays alive until ThreadProc leaves
                // its loop through one of the two events.
                Thread thread = new Thread(this.ThreadProc);
                thread.Start();
                return true;
            }
            return false;
        }


        /// <summary>
        /// ThreadProc keeps track of things in the console if we are in an 
        /// OS other then Windows 2000, it then handles updating and logging 
        /// the performance counters every minute until shut down.
        /// </summary>
        private void ThreadProc()
        {
            // The counters stay null if creation fails. Each timeout then throws inside the loop's
            // try and is logged, so the thread keeps running.
            PerformanceCounter proc  = null;
            PerformanceCounter mem   = null;

            string applicationName   = AppDomain.CurrentDomain.FriendlyName;
            // Strips the extension from the domain's friendly name, e.g.
            // "EnterpriseTransporter.exe" becomes "EnterpriseTransporter", to match the process
            // counter instance name.
            string instanceName      = Path.GetFileNameWithoutExtension(applicationName);            

            try
            {
                if ( OSVersion.Contains("Microsoft Windows NT 5.0") )
                {
                    // Windows 2000 reports as NT 5.0, and there the name is cut to at most 15
                    // characters, e.g. "EnterpriseTransporter" becomes "EnterpriseTrans".
                    string instanceNameWin2k = instanceName.Substring(0, Math.Min(instanceName.Length, 15));                    
                    Log.Info("Instance Name Win2K: {0}", instanceNameWin2k);
                    proc = new PerformanceCounter("Process", "% Processor Time", instanceNameWin2k);
                    mem  = new PerformanceCounter("Process", "Working Set",      instanceNameWin2k);
                }
                else
                {
                    proc = new PerformanceCounter("Process", "% Processor Time", instanceName);
                    mem  = new PerformanceCounter("Process", "Working Set",      instanceName);
                }
            }
            catch (Exception e)
            {
                Log.Error("Error creating performance counters.  Exception: {0}", e.ToString());
            }

            while ( true )
            {
                // Waits up to 60000 ms. It returns 0 or 1 for the signalled event, or
                // WaitHandle.WaitTimeout on timeout, which falls to the else branch.
                int ix = WaitHandle.WaitAny(umtEvents, (int)TimeSpan.FromMinutes(1).TotalMilliseconds, false);
                if ( ix == 0 )
                {
                    Log.Debug("Shut down called");
                    started = false;                    
                    this.Stop(ShutdownType.Finished);
                    break;
                }
                else if ( ix == 1 )
                {
                    Log.Debug("Exception occured");
                    started = false;
                    // Hard stop first, then Finished. Each Stop sets fullyShutdown, but an
                    // auto-reset event holds only one pending signal.
                    this.Stop(ShutdownType.Hard);
                    this.Stop(ShutdownType.Finished);
                    break;
                }
                else
                {            
                    // get the performance counter vals and log the status, running here though lets us see the logs while we are running
                    try
                    {
                        // The first NextValue on "% Processor Time" returns 0 because it needs two
                        // samples. Values are summed across processors and can exceed 100.
                        float cpu = proc.NextValue();
                        string cpuString = cpu.ToString("N2", CultureInfo.InvariantCulture);
                        // Working Set is in bytes and is divided into decimal megabytes, e.g.
                        // 52,428,800 bytes gives "52.43". InvariantCulture fixes "." as the
                        // decimal point.
                        float mb  = mem.NextValue() / 1000000f;
                        string memString = mb.ToString("N2", CultureInfo.InvariantCulture);
                
                        Log.Info("[ENV] [CPU Usage:{0}%]\t[RAM Usage:{1}MB]", cpuString, memString);
                    }
                    catch ( Exception e ) 
                    {
                        Log.Error("Error retrieving counter next value.  Exception: {0}", e.ToString());
                    }
                }  
            }

            // Reached only after one of the two events ends the loop.
            if (proc != null)
            {
                proc.Dispose();
            }
            if (mem != null)
            {
                mem.Dispose();
            }
        }

        /// <summary>
        /// if we have an event that we handled as an exception and know it should cause us
        /// to shut down all threads, this method will keep track of that exception death
        /// event so when we wait on the shutdownEvent in Start we know to also have to
        /// return from Start.
        /// </summary>
        public void Join()
        {
            // Has no timeout, so it blocks until some Stop call sets fullyShutdown.
            fullyShutdown.WaitOne();
        }

        /// <summary>
        /// Checks for our static exception handler to say that it hit an unrecoverable
        /// exception. When this happens it will signal the exceptionEvent allowing us to 
        /// shut down our worker threads and other dataflow.
        /// </summary>
        private void OnHandlerException(object sender, ErrorEventArgs e)
        {
            // Runs on whichever thread raised the event. It only signals, so the stop itself
            // happens on ThreadProc's thread.
            exceptionEvent.Set();
        }

        /// <exception cref="XmlException">
        /// batch file problems
        /// </exception>
        public void UseManifest(string manifestPath, string xsdPath)
        {
            // null selects the schema under the startup folder. An empty string is passed through
            // unchanged.
            if ( xsdPath == null )
            {   xsdPath = Application.StartupPath + @"\System\manifest.xsd";   }

            manifestModel.Load(manifestPath, xsdPath);
            // Not reached if Load throws.
            transporterModel.SetManifestModel(manifestModel);
        }
        
        /// <summary>
        /// calls the stop methods on our transporter model, logs out, and 
        /// signals that shutdown is complete
        /// </summary>
        /// <param name="shutdownType">how the transporter model should stop</param>
        public void Stop(ShutdownType shutdownType)
        {
            Log.Info("Enterprise Transporter Shutting Down...");
            // Called from ThreadProc and also callable directly. Each call sets fullyShutdown only
            // after transporterModel.Stop returns.
            transporterModel.Stop(shutdownType);
            Log.Info("Enterprise Transporter Shutdown!");
            fullyShutdown.Set();
        }
        
        /// <summary>
        /// UMT can migrate users with "synced user" data, via the native mailbox replication capability
        /// of ROAP 4.2 or higher.  This method checks to see that the proper BlackBerry executables and
        /// DLLs are available to migrate such user data.
        /// </summary>
        public static bool CheckForBuaClient()
        {
            Log.Debug("Checking for BUA client installation");
            string buaRegPath  = @"HKEY_LOCAL_MACHINE\SOFTWARE\Research In Motion\BlackBerry Resource Kit\BESUserAdmin\";
            // Registry.GetValue returns the default "" when the value is missing, but null when
            // the key itself is absent, so both cases are checked.
            string buaPath     = (string) Registry.GetValue(buaRegPath, "InstallPath", "");
            if ( null == buaPath || 0 == buaPath.Length )
            {
                Log.Warning("BUA InstallPath not found in registry at {0}", buaRegPath);
                // Lookup order: registry first, then the "buapath" property, then the fixed
                // default path.
                if ( properties.Contains("buapath") )
                {
                    buaPath = (string) properties["buapath"];
                    Log.Debug("Using custom override \"buapath\" value from config file");
                }
                else
                {
                    buaPath = @"C:\Program Files\Research In Motion\BlackBerry Enterprise Server Resource Kit\BlackBerry Enterprise Server User Administration Tool\";
                    Log.Debug("Using default BUA path");
                }
            }
            // Ensures a trailing backslash so file names can be appended by plain concatenation.
            if ( !buaPath.EndsWith(@"\", StringComparison.Ordinal) ) { buaPath += @"\"; }
            // Set even when the executable then turns out to be missing.
            BasCommand.BuaPath = buaPath;

            string buaExe      = buaPath + "BESUserAdminClient.exe";
            bool buaInstalled  = File.Exists(buaExe);

            if (buaInstalled)
            {
                Log.Info("BUA client found at: {0}", buaExe);
            }
            else
            {
                Log.Warning("BUA client not found at: {0}", buaExe);
            }

            return buaInstalled;
        }

        /// <summary>
        /// Checks for presence of Notes client installation; sets NotesIniPath
        /// </summary>
        /// <exception cref="IOException">
        /// If any required Notes files are not found and/or are inaccessible
        /// </exception>
        public static bool CheckForNotes()
        {            
            Log.Debug("Checking for Notes client installation");
            string regRoot   = @"HKEY_LOCAL_MACHINE\SOFTWARE\Lotus\Notes\";
            string installerRegRoot = @"HKEY_CURRENT_USER\Software\Lotus\Notes\Installer\";
            // Same null-or-empty rule as for the BUA path. On failure this returns before
            // NotesInstallPath is set.
            string notesPath = (string)Registry.GetValue(regRoot, "Path", "");            
            if (null == notesPath || 0 == notesPath.Length)
            {                
                Log.Warning("Notes Install Path not found in registry at {0}", regRoot);
                return false;
            }

            //The following is used to Deterime if Notes client requires to be registered per domain
            string notesMode = (string)Registry.GetValue(installerRegRoot, "ApplicationUsers", "");
            object multiUserValue = Registry.GetValue(regRoot, "MultiUser", "");
            // Only a boxed int (REG_DWORD) counts. Any other type, or a missing value, is treated
            // as 0.
            int notesMultiUser = (multiUserValue is int) ? (int)multiUserValue : 0;
            bool notesMulti = false;
            if (notesMode == "AllUsers" || notesMultiUser > 0)
            {
                // If the value is AllUsers then this means that Notes is registered on a per user mode
                // and we only need to go down one more sting comparison to find the notes.ini path
                notesMulti = true;
            }                                    

            if (!notesPath.EndsWith(@"\", StringComparison.Ordinal)) { notesPath += @"\"; }            
            Notes.NotesInstallPath = notesPath;
            string notesDLL = notesPath + "nnotes.dll";            
            
            bool notesInstalled = File.Exists(notesDLL);                        
            if (notesInstalled)
            {
                Log.Debug("Notes client installation found in {0}", notesPath);
                if (notesMulti)
                {
                    Log.Debug("Notes Multi-User install detected.  Searching for notes.ini location.");
                    string notesIniPath = null;
                    string notesIniValue = null;
                    // Determine the location of the notes.ini file from one of two locations depending on the version of Notes
                    if (notesMode == null)
                    {
                        // notesMode is null only when the installer key is absent, because a
                        // missing value yields "". In that case the first subkey name listed under
                        // Software\Lotus\Notes is used.
                        RegistryKey currentKey;
                        // Look in the Lotus\Notes key for subkeys to find what we look for
                        currentKey = Registry.CurrentUser;
                        currentKey = currentKey.OpenSubKey(@"Software\Lotus\Notes");
                        // OpenSubKey returns null for a missing key, and an empty subkey list
                        // makes [0] throw. Either way the exception leaves this method.
                        notesIniValue = @"HKEY_CURRENT_USER\Software\Lotus\Notes\" + currentKey.GetSubKeyNames()[0];
                        notesIniPath = (string)Registry.GetValue(notesIniValue, "NotesIniPath", "");
                    }
                    else
                    {
                        // Find the notes version used so we know where to look for the notes.ini (versions back to 6)
                        string notesVersion = (string)Registry.GetValue(installerRegRoot, "NOTESVERSION", "");
                        // Only the first two characters are parsed, so the value must start with
                        // two digits or this throws. For example, 12 gives the key
                        // "...\Notes\12.0\".
                        int notesVer = Convert.ToInt32(notesVersion.Substring(0, 2), CultureInfo.InvariantCulture);
                        notesIniValue = @"HKEY_CURRENT_USER\Software\Lotus\Notes\" + notesVer + @".0\";
                        notesIniPath = (string)Registry.GetValue(notesIniValue, "NotesIniPath", "");
                    }
                    // Once we find the notes ini path strip out where the notes.ini is currrently installed
                    Notes.NotesIniPath = (notesIniPath.Length > 0 ? Path.GetDirectoryName(notesIniPath) : notesIniPath) + @"\";
                    // Lets just set the path where the ini file is for our use and verify it's existance
                    string notesIni = Notes.NotesIniPath + "notes.ini";
                    if (File.Exists(notesIni))
                    {
                        Log.Debug("Notes.ini found in {0}", Notes.NotesIniPath);
                    }
                    else
                    {
                        Log.Error("Notes Error: Notes.ini not found in {0}", Notes.NotesIniPath);
                    }
                }
                else
                {
                    Log.Debug("Notes Single User install detected.  Searching for notes.ini location.");                    
                    Notes.NotesIniPath = notesPath;
                    string notesIni = Notes.NotesIniPath + "notes.ini";
                    if (File.Exists(notesIni))
                    {
                        Log.Debug("Notes.ini found in {0}", Notes.NotesIniPath);
                    }
                    else
                    {
                        Log.Error("Notes Error: Notes.ini not found in {0}", Notes.NotesIniPath);
                    }
                }
            }
            else
            {
                Log.Error("Notes Error: Unable to find Notes client installation (nnotes.dll) in {0}", notesPath);                
            }
            // The result depends only on nnotes.dll. A missing notes.ini is logged but never makes
            // this false.
            return notesInstalled;
        }

        private void HandleSqlErrorEvent( object sender, EventArgs e)
        {
            Log.ConsoleError("Aborting migration due to critical database error");
            // Requests a Soft stop directly and does not signal exceptionEvent. ThreadProc
            // therefore keeps waiting, and fullyShutdown is not set on this path.
            transporterModel.Stop(ShutdownType.Soft);
        }

        private void HandleBasErrorEvent( object sender, EventArgs e)
        {
            Log.ConsoleError("Aborting migration due to critical BAS error(s)");
            transporterModel.Stop(ShutdownType.Soft);
        }
        #endregion
         
    #region Member Properties
        public ManifestModel ManifestModel
        {
            get { return manifestModel; }
        }

        public TransporterModel TransporterModel
        {
            get { return transporterModel; }
        }

        public DatabaseModel DatabaseModel
        {
            get { return databaseModel; }
        }

        public bool Started
        {
            get { return started; }
        }

        /// <summary>
        /// AutoResetEvent that gets set when the console signals for us to shut down
        /// </summary>
        public static AutoResetEvent ShutdownEvent
        {
            get { return UmtController.shutdownEvent; }
            // Replaces the event for every instance, but already-constructed instances keep
            // waiting on the object they captured in umtEvents.
            set { UmtController.shutdownEvent = value; }
        }

        /// <summary>
        /// When we process a shut down signal, we will stop all the jobs in 
        /// each step, and process them, and  when we are done we will set an
        /// event telling the console controller thread that it can shut down 
        /// its Join method call.
        /// </summary>
        public AutoResetEvent FullyShutdown
        {
            get { return fullyShutdown; }
            // A Join already blocked on the old event stays blocked on it.
            set { fullyShutdown = value; }
        }
        #endregion

    #region IDisposable
        /// <summary>
        /// Clean all *unmanaged* resources this class instance gets
        /// from objects OTHER than garbage collector.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // GC.SuppressFinalize should only be called from the method that implements
            // the protected Dispose(bool disposing).
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clean all objects that live outside the managed environment.
        /// </summary>
        /// <param name="disposing">True means that the call initiates
        /// from the Dispose() method; false, from Finalize().
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ExceptionHandler.ExceptionEvent -= this.OnHandlerException;
                SourceDatabase.Instance.SqlErrorEvent -= this.HandleSqlErrorEvent;
                DestinationDatabase.Instance.SqlErrorEvent -= this.HandleSqlErrorEvent;
                BasCommand.BasErrorEvent -= this.HandleBasErrorEvent;
                manifestModel.Dispose();
                transporterModel.Dispose();
                // These include the static events shared with any other instance.
                exceptionEvent.Close();
                shutdownEvent.Close();
                fullyShutdown.Close();
            }
        }
        #endregion
    }
}
