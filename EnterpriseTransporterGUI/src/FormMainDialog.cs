/*
 * Runs a five-step wizard. The user picks or creates a manifest, configures the source and
 * destination databases, selects users, runs a preview, then runs the migration. Load creates a
 * UmtController and subscribes to NotifyEvent on its manifest, transporter and database models and
 * on the shared properties model; each handler re-posts itself to the UI thread with BeginInvoke
 * when it is raised on another thread. The StepNEnable, StepNDisable and StepNClear helpers turn
 * each step's group on or off. The flags controllerInitialized, step3, hasAborted, hardshutdown
 * and shutdownCalled decide when the controller re-initialises, when the report refreshes, and how
 * closing waits for a hard shutdown. A one-second timer shows elapsed time and pulls redirected
 * console text, and the option checkboxes write their state into the manifest model.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Configuration;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using System.Data.SqlClient;
using Torrora.Enterprise.Brk.EnterpriseTransporter;
using Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    public partial class FormMainDialog : Form
    {
        readonly object waitLock = new object();
        /// <summary>
        /// One-pixel image that the Complete column shows for false, null or non-bool values, so
        /// every cell in that image column gets a bitmap instead of only the true ones.
        /// </summary>
        Bitmap blankBitmap = new Bitmap(1,1);
        /// <summary>
        /// Turned on by CheckForDominoConfig once IsDomino is true for either database;
        /// buttonPreview_Click then insists on a stored dominoPassword before a preview may start.
        /// </summary>
        bool dominoConfigEnabled;
        /// <summary>
        /// Mirrors the "basConfigEnabled" property set by CheckForBasConfig; when true,
        /// buttonPreview_Click asks for credentials if the manifest has assignments, and when false
        /// with assignments present the manifest-details handler shows a warning.
        /// </summary>
        bool basConfigEnabled;
        /// <summary>
        /// Keeps the abort message from showing more than once per run. After an abort the
        /// completed picture boxes stay hidden, so the completion branches of OnTransporterNotify
        /// can run again on later notifications. Each Preview or Migrate click resets the flag.
        /// </summary>
        bool hasAborted = false;
        /// <summary>
        /// Set when the user confirms closing during a run; from then on FormMainDialog_Closing
        /// cancels every close until the transporter reports ShutdownDone, and the completion
        /// branches in OnTransporterNotify are skipped.
        /// </summary>
        bool hardshutdown = false;
        /// <summary>
        /// Set just before the form closes itself after a hard shutdown, so later transporter
        /// notifications return at once instead of updating or posting to a form that is closing.
        /// </summary>
        bool shutdownCalled = false;
        /// <summary>
        /// Folder opened by the application-data menu item; Load builds it from the log's running
        /// directory using backslash separators.
        /// </summary>
        string applicationDirectory = null;

        /// <summary>
        /// Main GUI for Enterprise Transporter tool
        /// </summary>
        ///
        public FormMainDialog(string[] args)
        {
            // One stopwatch times both preview and migration: each run's click handler resets and
            // starts it, and the completion branches or OnHandlerException stop it.
            stopWatch = new Stopwatch();
            // Kept until Load, which hands them to the UmtController constructor.
            arguments = args;

            // Builds every control and wires all event handlers, including the Load and Closing
            // handlers below.
            InitializeComponent();
        }

        /// <summary>
        /// Startup code that occurs when the Form is initialized.
        /// </summary>
        private void FormMainDialog_Load(object sender, EventArgs e)
        {
            // Registers three error routes before anything else in Load can fail: exceptions on
            // any thread of the AppDomain, exceptions on the UI thread, and exceptions that
            // ExceptionHandler reports through its event.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(OnUnhandledException);
            Application.ThreadException += new ThreadExceptionEventHandler(OnGuiUnhandledException);
            ExceptionHandler.ExceptionEvent += new EventHandler<ErrorEventArgs>(OnHandlerException);

            // Redirected console output collects in this object; timerMain_Tick copies it into
            // textBoxConsole only while the console tab is selected.
            consoleRedirect = new ConsoleRedirect();
            consoleRedirect.Redirected = true;
            applicationDirectory = EnterpriseTransporter.Log.RunningDirectory + @"\Example Vendor\BlackBerry Enterprise Transporter";
            try
            {
                // The controller owns the manifest, transporter and database models read below, so
                // if construction throws none of those fields are set.
                controller = new UmtController(arguments);
            }
            catch (ConfigurationException ce)
            {
                Log.Error(ce.ToString());
                string message;
                // The message is chosen by searching the exception's full text, which includes
                // inner exceptions, for "Failed to decrypt". Any other configuration failure shows
                // the inner exception's message, or the outer one's when there is no inner
                // exception.
                if (ce.ToString().Contains("Failed to decrypt"))
                {
                    message = "Enterprise Transporter is unable to decrypt the configuration file and must exit.\nIt may have been encrypted on another machine.\n\nConfiguration file encryption must be disabled to proceed.\n\nPlease consult the help documentation for more information.";
                }
                else
                {
                    message = "There was a problem with the Enterprise Transporter configuration file and the application must exit.\n\n"+(ce.InnerException ?? ce).Message+"\n\nPlease check the log file for more details.";
                }
                MessageBox.Show(this, message, "Configuration file error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Application.Exit only ends the message loop later, so the return is what keeps
                // the rest of Load from using the null controller.
                Application.Exit();
                return;
            }

            // Only warns on a small screen; the result is ignored and start-up continues either
            // way.
            DetectScreenResolution();
            manifestModel = controller.ManifestModel;
            transporterModel = controller.TransporterModel;
            databaseModel = controller.DatabaseModel;
            propertiesModel = PropertiesModel.Instance;
            // These events can be raised from worker threads, which is why each handler below
            // checks InvokeRequired before touching controls.
            manifestModel.NotifyEvent += OnManifestNotify;
            propertiesModel.NotifyEvent += OnPropertiesNotify;
            transporterModel.NotifyEvent += OnTransporterNotify;
            databaseModel.NotifyEvent += OnDatabaseNotify;
            // Leaves only step 1 usable; steps 2 to 5 stay disabled until a manifest is chosen or
            // created.
            Step1Enable();

            //Set advanced configuration options defaults
            labelMaxMoves.Text = propertiesModel["maxMovesPerServer"];
            // The turbo checkbox and its label are shown only when the property is exactly "true".
            // A missing property, or any other spelling such as "True", hides both.
            if (propertiesModel["turboModeVisible"] != null && propertiesModel["turboModeVisible"] == "true")
            {
                checkBoxTurboMode.Visible = true;
                labelTurboMode.Visible = true;
            }
            else
            {
                checkBoxTurboMode.Visible = false;
                labelTurboMode.Visible = false;
            }
        }

        /// <summary>
        /// Delegate called after the manifest object is updated.
        /// </summary>
        public void OnManifestNotify(object sender, EventArgs e)
        {
            // Off the UI thread the handler re-posts itself with BeginInvoke and returns; the
            // posted call then comes back through here with InvokeRequired false and reaches
            // UpdateManifestConfiguration.
            if (InvokeRequired)
            {
                // it's a good practice to let the previous invocation end before starting a new one
                if (manifestResult != null)
                    EndInvoke(this.manifestResult);
                // EndInvoke on the previous result blocks the raising thread until the UI thread
                // has run the earlier posted call, so at most one manifest update waits in the
                // queue at a time.
                manifestResult = this.BeginInvoke(new EventHandler<EventArgs>(OnManifestNotify), sender, e);
                return;
            }

            UpdateManifestConfiguration();
        }

        /// <summary>
        /// Delegate called after the properties object is updated.
        /// </summary>
        public void OnPropertiesNotify(object sender, EventArgs e)
        {
            if (InvokeRequired)
            {
                // it's a good practice to let the previous invocation end before starting a new one
                if (propertiesResult != null)
                    EndInvoke(this.propertiesResult);
                // Same one-in-flight marshalling as OnManifestNotify, tracked through
                // propertiesResult.
                propertiesResult = this.BeginInvoke(new EventHandler<EventArgs>(OnPropertiesNotify), sender, e);
                return;
            }

            // A properties change refreshes the connection labels and re-evaluates which steps are
            // usable through UpdateDatabaseInfo.
            UpdateDatabaseInfo();
        }

        /// <summary>
        /// Delegate called after the transporter model is updated.
        /// </summary>
        public void OnTransporterNotify(object sender, EventArgs e)
        {
            // Once the form has started closing itself, every further notification is dropped,
            // both here and again before re-posting below.
            if (shutdownCalled)
            {
                return;
            }

            if (InvokeRequired)
            {
                // it's a good practice to let the previous invocation end before starting a new one
                if (transporterResult != null)
                    EndInvoke(this.transporterResult);
                // Checked again because the EndInvoke above may have waited while the UI thread
                // ran a call that set shutdownCalled and closed the form.
                if (!shutdownCalled)
                {
                    transporterResult = this.BeginInvoke(new EventHandler<EventArgs>(OnTransporterNotify), sender, e);
                }
                return;
            }

            // Preview completion needs PreviewComplete set, migration not started, the green check
            // still hidden and no hard shutdown. A successful preview makes the check visible,
            // which closes this branch. After an abort the check stays hidden, so the branch can
            // repeat on later notifications, and hasAborted keeps the message from repeating.
            if (transporterModel.PreviewComplete && !transporterModel.ExecuteStarted && !pictureBoxPreCompleted.Visible && !hardshutdown) //stop the counter once preview is finished
            {
                if (stopWatch.IsRunning)
                {
                    stopWatch.Stop();
                }

                //Step 4
                buttonPreviewAbort.Enabled = false;
                buttonPreview.Enabled = true;

                // Steps 1 to 3 were locked by buttonPreview_Click for the length of the preview.
                EnableStep123();

                if (transporterModel.Abort)
                {
                    //Avoid showing abort twice if called from the ctl-c handler
                    if (!hasAborted)
                    {
                        toolStripStatusLabel1.Text = "Preview Aborted.";
                        MessageBox.Show(this, "Preview aborted.", "Preview", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        hasAborted = true;
                    }

                    buttonPreview.Enabled = true;
                }
                else
                {
                    pictureBoxPreCompleted.Visible = true;

                    MessageBox.Show(this, "Preview completed.", "Preview", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    // Step5Enable decides from the preview counts whether the Migrate button
                    // becomes usable.
                    Step5Enable();
                }

                progressBar1.Visible = false;
                // Index 1 is the report tab; changing the selection fires
                // tabControl1_SelectedIndexChanged, which rebinds the grid while step 3 is active.
                tabControl1.SelectedIndex = 1;
            }

            // Migration completion, latched the same way: it runs while pictureBoxMigCompleted is
            // hidden and no hard shutdown is in progress.
            if (transporterModel.ExecuteComplete && !pictureBoxMigCompleted.Visible && !hardshutdown) //stop the counter once migration is finished
            {
                if (stopWatch.IsRunning)
                {
                    stopWatch.Stop();
                }

                //Step 5
                EnableStep123();
                // Step 4 was disabled by buttonMigrate_Click for the length of the migration.
                groupBoxStep4.Enabled = true;

                if (transporterModel.Abort)
                {
                    toolStripStatusLabel1.Text = "Migration aborted!";

                    if (!hasAborted)
                    {
                        MessageBox.Show(this, "Migration was aborted!", "Migration", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    // Unlike the preview branch, hasAborted is set on every pass here, and Migrate
                    // stays enabled so the run can be retried.
                    hasAborted = true;
                    buttonMigrate.Enabled = true;
                }
                else
                {
                    // Fills the bar completely, since the estimate used while running may stop
                    // short of Maximum.
                    progressBar1.Value = progressBar1.Maximum;

                    MessageBox.Show(this, "Migration completed.", "Migration", MessageBoxButtons.OK, MessageBoxIcon.Information);

                    pictureBoxMigCompleted.Visible = true;
                    // A finished migration cannot be started again from this button; a new
                    // preview, left enabled below, goes through Step5Enable again.
                    buttonMigrate.Enabled = false;

                    toolStripStatusLabel1.Text = "Migration completed.";

                    // Rebinds the grid to the manifest's user table so the report shows each
                    // user's final state.
                    UpdateReportView();
                    tabControl1.SelectedIndex = 1;
                }

                buttonPreview.Enabled = true;
                buttonMigrateAbort.Enabled = false;

                progressBar1.Visible = false;

                // Unlocks the turbo, slow-sync, ignore-warnings and WLAN options that
                // buttonMigrate_Click locked for the run.
                checkBoxTurboMode.Enabled = true;
                checkBoxTriggerSlowSync.Enabled = true;
                checkBoxIgnoreWarnings.Enabled = true;
                checkBoxMigrateWlan.Enabled = true;
            }

            if (transporterModel.PreviewStarted && !transporterModel.PreviewComplete)
            {
                // Live preview counters. With 7 of 20 users processed the box shows "7/20" and the
                // bar moves to 7, because buttonPreview_Click set Maximum to PreviewTotal.
                textBoxPreProcessed.Text = String.Format("{0}/{1}",
                    transporterModel.PreviewProcessed,
                    transporterModel.PreviewTotal);
                textBoxPreValid.Text = transporterModel.PreviewValid.ToString();
                textBoxPreWarnings.Text = transporterModel.PreviewWarnings.ToString();
                textBoxPreInvalid.Text = transporterModel.PreviewInvalid.ToString();
                textBoxPreSkipped.Text = transporterModel.PreviewSkipped.ToString();

                if (progressBar1.Value <= progressBar1.Maximum)
                {
                    progressBar1.Value = transporterModel.PreviewProcessed;
                }
            }

            if (transporterModel.ExecuteStarted && !transporterModel.ExecuteComplete)
            {
                // Live migration counters; MigrateActive, the users still in progress, goes to
                // textBoxMigMovedMaybe.
                textBoxMigProcessed.Text = String.Format("{0}/{1}",
                    transporterModel.MigrateProcessed,
                    transporterModel.MigrateTotal);
                textBoxMigMoved.Text = transporterModel.MigratedMoved.ToString();
                textBoxMigFailed.Text = transporterModel.MigrateFailed.ToString();
                textBoxMigWarnings.Text = transporterModel.MigrateWarnings.ToString();
                textBoxMigMovedMaybe.Text = transporterModel.MigrateActive.ToString();
                textBoxMigSkipped.Text = transporterModel.MigrateSkipped.ToString();

                // Worked example: with PreviewTotal 20, buttonMigrate_Click set Maximum to 21.
                // With 3 active and 10 processed the value is (3+1)/2 + 10 = 12 by integer
                // division, and Math.Min keeps the value from going past 21.
                if (progressBar1.Value <= progressBar1.Maximum)
                {
                    // The first migrate does a search by name rather than by PIN, therefore it can take longer causing an inaccurate progress bar.
                    // Factor in *active* entries to allow for a more accurate percentage.
                    progressBar1.Value = Math.Min(progressBar1.Maximum, ((transporterModel.MigrateActive + 1) / 2) + transporterModel.MigrateProcessed);
                }
            }

            // The live block above stops once ExecuteComplete is set, so the active count is
            // refreshed here for the final state.
            if (transporterModel.ExecuteComplete)
            {
                textBoxMigMovedMaybe.Text = transporterModel.MigrateActive.ToString();
            }

            // Catch errors after shutdown was called
            if (hardshutdown && transporterModel.ShutdownDone)
            {
                // Second half of the hard shutdown started in FormMainDialog_Closing. Once
                // ShutdownDone is reported, Closing no longer cancels, and shutdownCalled makes
                // any notification that arrives during or after the close return at once.
                shutdownCalled = true;
                Close();
            }
        }

        /// <summary>
        /// Delegate called after the database model is updated.
        /// </summary>
        public void OnDatabaseNotify(object sender, EventArgs e)
        {
            // Only marshals to the UI thread; the UI-thread call has nothing more to do.
            if (InvokeRequired)
            {
                // it's a good practice to let the previous invocation end before starting a new one
                if (databaseResult != null)
                    EndInvoke(this.databaseResult);
                databaseResult = this.BeginInvoke(new EventHandler<EventArgs>(OnDatabaseNotify), sender, e);
                return;
            }
        }

        /// <summary>
        /// Hanlde unhandled exceptions in the GUI thread
        /// </summary>
        private void OnGuiUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            string message = "An unexpected exception occurred and the application is shutting down.";
            Exception ex = e.Exception;
            // With no exception object nothing is logged or shown, and the application keeps
            // running.
            if (ex != null)
            {
                Log.Error("Unhandled GUI exception: {0}", ex.ToString());
                ExceptionMessageBox emb = new ExceptionMessageBox(message, ex.ToString());
                emb.ShowDialog();
                Application.Exit();
                // Under mono a dialog's own message loop takes the quit that Application.Exit posts, and the main loop runs on
                Environment.Exit(1);
            }
        }

        /// <summary>
        /// Hanlde unhandled exceptions thrown by the app
        /// </summary>
        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            string message = "An unexpected exception occurred and the application is shutting down.";
            // ExceptionObject is typed as object; a thrown value that is not an Exception fails
            // this cast and is ignored here.
            Exception ex = e.ExceptionObject as Exception;
            if (ex != null)
            {
                Log.Error("Unhandled App Exception: {0}", ex.ToString());
                ExceptionMessageBox emb = new ExceptionMessageBox(message, ex.ToString());
                emb.ShowDialog();
                Application.Exit();
            }
        }

        /// <summary>
        /// Hanlde exceptions raised by handlers
        /// </summary>
        private void OnHandlerException(object sender, ErrorEventArgs e)
        {
            Exception ex = e.GetException();
            // Built from the type of the object that reported the error; on the first, off-thread
            // pass it is discarded and rebuilt when the posted call runs.
            string message = "An unexpected exception was caught by " + sender.GetType().Name + ". Please check the logs.";

            if (InvokeRequired)
            {
                EventHandler<ErrorEventArgs> d = new EventHandler<ErrorEventArgs>(OnHandlerException);
                // Posted without keeping the IAsyncResult, so several reported exceptions each
                // queue their own dialog.
                this.BeginInvoke(d, sender, e);
                return;
            }

            // Freezes the elapsed time and hides the bar, but the step groups and run buttons keep
            // whatever state they had.
            stopWatch.Stop();
            progressBar1.Visible = false;
            toolStripStatusLabel1.Text = "Exception occurred! Transport aborted!";

            ExceptionMessageBox emb = new ExceptionMessageBox(message, ex.ToString());
            emb.ShowDialog();
        }

        /// <summary>
        /// Handle the shutdown action requested by the user
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormMainDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //Already called
            if (hardshutdown && !transporterModel.ShutdownDone)
            {
                // A hard shutdown is running: every close request is refused until the transporter
                // reports ShutdownDone, after which OnTransporterNotify calls Close again.
                e.Cancel = true;
                return;
            }

            // transporterModel is null when Load stopped on a configuration error, and the null
            // test lets the form close then. During a run the first close asks for confirmation
            // and is cancelled whatever the answer.
            if (transporterModel != null && (transporterModel.PreviewStarted || transporterModel.ExecuteStarted))
            {
                if (!hardshutdown)
                {
                    string message = "Some users are still being processed.\nDo you wish to shut down the process?";
                    DialogResult result = MessageBox.Show(this, message, "Shutdown Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                    if (result == DialogResult.OK)
                    {
                        buttonMigrateAbort.Enabled = false;
                        Log.ConsoleWarning("Shutdown selected...");
                        hardshutdown = true;
                        // A hard stop, unlike the soft stop requested by the two abort buttons.
                        transporterModel.Stop(ShutdownType.Hard);
                        toolStripStatusLabel1.Text = "Shutting down...";
                    }

                    e.Cancel = true;       // cancel the closure if we choose to shutdown next
                    return;
                }
            }
            // Reached when nothing is running, or on the Close that follows a completed hard
            // shutdown.
            Log.Debug("Closing the main form");
        }

        /// <summary>
        /// Event handler to display clipart for each status value.
        /// </summary>
        private void dataGridViewReport_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // Only the Complete column is changed: its bound bool is swapped for an image at
            // display time, and the underlying table keeps the bool.
            if (dataGridViewReport.Columns[e.ColumnIndex].Name.Equals("Complete"))
            {
                if (e.Value != null && e.Value.GetType() == typeof(bool))
                {
                    bool v = (bool)e.Value;
                    if (v)
                    {
                        e.Value = Torrora.Enterprise.Brk.EnterpriseTransporterGUI.Properties.Resources.Green_CheckMark;
                    }
                    else
                    {
                        e.Value = blankBitmap;
                    }
                }
                else
                {
                    e.Value = blankBitmap;
                }
            }
        }

        /// <summary>
        /// Event handler for Email menu item
        /// </summary>
        private void emailConfigurationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FormEmailConfig formEmailConfig = new FormEmailConfig();
            formEmailConfig.ShowDialog();
        }

        /// <summary>
        /// Event handler for textBoxConsole text change event.
        /// </summary>
        private void textBoxConsole_TextChanged(object sender, EventArgs e)
        {
            // Moving the caret to the end after each append keeps the console scrolled to the
            // newest output.
            textBoxConsole.SelectionStart = textBoxConsole.Text.Length;
            textBoxConsole.ScrollToCaret();
        }

        /// <summary>
        /// Event handler for tabControl1 (console window) index change.
        /// </summary>
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 2 is the console tab; moving the caret on entry shows the latest output, which
            // the timer appends only while this tab is selected.
            if (tabControl1.SelectedIndex == 2)
            {
                textBoxConsole.SelectionStart = textBoxConsole.Text.Length;
                textBoxConsole.ScrollToCaret();
            }

            // step3 is true only while step 3 is enabled, so the report is not bound before a
            // manifest and both databases are set up.
            if (tabControl1.SelectedIndex == 1 && step3 == true)
            {
                UpdateReportView();
            }
        }

        /// <summary>
        /// Event handler for manifest details buttons.
        /// </summary>
        private void buttonManifestDetails_Click(object sender, EventArgs e)
        {
            // OK means the selected users may have changed, so preview and migration results are
            // cleared. Step 4 is enabled only if users remain, and step 5 waits for a new preview.
            FormUserConfig formManifestDetail = new FormUserConfig(manifestModel, databaseModel);
            if (formManifestDetail.ShowDialog(this) == DialogResult.OK)
            {
                Step4Clear();
                Step4Enable();

                Step5Clear();
                Step5Disable();

                // Warns when the destination reports HasBasInstalled but CheckForBasConfig left
                // basConfigEnabled false, and the manifest assigns users to groups, policies or
                // software configurations.
                if (DestinationDatabase.Instance.HasBasInstalled && !basConfigEnabled
                    && manifestModel.HasAssignments)
                {
                    MessageBox.Show(this, "Warning: 5.0 destination server detected but BlackBerry User Administration Client not found!\n\nThe BlackBerry User Administration Client must be installed locally in order to assign users to\nGroups, IT Policies, or Software Configurations in a 5.0 domain.\n\nPlease install the BlackBerry User Administration Client or remove any assignments from your manifest\nconfiguration to prevent warnings during the migration process.\n\nIf the BlackBerry User Administration Client is already installed, please refer to the log file to\ndetermine why Enterprise Transporter was unable to detect it.\n\nRefer to the help documentation for more details.", "BlackBerry Administration Service Setup", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            // Under mono the closed dialog's grid goes on following the users table that the Report tab shows
            formManifestDetail.dataGridViewManifest.DataSource = null;
            // Runs however the dialog closed; clearing DataSource first unhooks the dialog's grid
            // from the users table.
            formManifestDetail.Dispose();
        }

        /// <summary>
        /// Turning bulk mode on, after confirmation, forces ignore-warnings and turbo on and slow
        /// sync off, and locks all three; turning it off unlocks them and unchecks all three.
        /// Either way the preview and migration results are cleared and both steps disabled, since
        /// they no longer match the options.
        /// </summary>
        private void checkBoxBulkServerMode_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBoxBulkServerMode.Checked)
            {
                string message = "Are you sure you want to enable bulk mode?" +
                    "\n\nBulk mode migration requires the following:" +
                    "\n -Source and destination servers must have the same SRPid " +
                    "\n -Source and destination servers must have the same BlackBerry Enterprise Server Instance name (Exchange and GroupWise platforms only) " +
                    "\n -Source and destination BlackBerry services must be offline during migration " +
                    "\n -Destination BlackBerry Administration Service must be running during migration if applicable " +
                    "\n -Source and destination Domino services must be running during migration if applicable " +
                    "\n -All users on the source server will be migrated, but not deleted. Source server must remain off." +
                    "\n\nRefer to the help documentation for more details.";
                DialogResult result = MessageBox.Show(this, message, "Bulk Mode Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    // checkBoxBulkServerMode is already checked while this runs, so the turbo and
                    // ignore-warnings handlers take their bypass branches and store the options
                    // without showing their own confirmations.
                    checkBoxIgnoreWarnings.Checked = true;
                    checkBoxIgnoreWarnings.Enabled = false;

                    checkBoxTurboMode.Checked = true;
                    checkBoxTurboMode.Enabled = false;
                    labelTurboMode.Enabled = false;

                    checkBoxTriggerSlowSync.Checked = false;
                    checkBoxTriggerSlowSync.Enabled = false;
                    labelTriggerSlowSync.Enabled = false;

                    // With AutoCheck false, clicking these boxes leaves their state unchanged,
                    // even if something enables them again.
                    checkBoxTurboMode.AutoCheck = false;
                    checkBoxTriggerSlowSync.AutoCheck = false;
                    checkBoxIgnoreWarnings.AutoCheck = false;

                    // Users are cleared only when the manifest was not already in bulk mode. When
                    // buttonFileBrowse_Click checks this box for a bulk manifest, the loaded users
                    // are kept.
                    if(!manifestModel.OptionBulk)
                    {
                        manifestModel.ClearUsers();
                    }
                    manifestModel.SetBulkOption(true);
                }
                else
                {
                    // Unchecking re-enters this handler through the else branch, which resets the
                    // other options and the bulk setting before this outer call carries on to
                    // clear steps 4 and 5.
                    checkBoxBulkServerMode.Checked = false;
                }
            }
            else
            {
                // Each assignment that changes a box's state fires that box's handler, so these
                // also store false in the manifest.
                checkBoxIgnoreWarnings.Checked = false;
                checkBoxIgnoreWarnings.Enabled = true;

                checkBoxTurboMode.Checked = false;
                checkBoxTurboMode.Enabled = true;
                labelTurboMode.Enabled = true;

                checkBoxTriggerSlowSync.Checked = false;
                checkBoxTriggerSlowSync.Enabled = true;
                labelTriggerSlowSync.Enabled = true;

                checkBoxTurboMode.AutoCheck = true;
                checkBoxTriggerSlowSync.AutoCheck = true;
                checkBoxIgnoreWarnings.AutoCheck = true;

                // Drops the bulk source server chosen for bulk mode; UpdateDatabaseInfo clears it
                // the same way when a connection string changes.
                databaseModel.SrcBulkServer = null;
                manifestModel.SetBulkOption(false);
            }
            Step4Clear();
            Step4Disable();

            Step5Clear();
            Step5Disable();
        }

        /// <summary>
        /// Event handler for source database configuration button
        /// </summary>
        private void buttonConfigSrc_Click(object sender, EventArgs e)
        {
            // The third argument is true for the source database here and false in
            // buttonConfigDest_Click; the dialog result is not checked.
            FormDBConf c = new FormDBConf(manifestModel, databaseModel, true);
            c.ShowDialog();
        }

        /// <summary>
        /// Event handler for destination database configuration button
        /// </summary>
        private void buttonConfigDest_Click(object sender, EventArgs e)
        {
            FormDBConf c = new FormDBConf(manifestModel, databaseModel, false);
            c.ShowDialog();
        }

        /// <summary>
        /// Event handler for source/destination file selection button
        /// </summary>
        private void buttonFileBrowse_Click(object sender, EventArgs e)
        {
            // Set up the dialog window
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Example Vendor\BlackBerry Enterprise Transporter\Manifests";
            openFileDialog1.Title = "Select Manifest File...";
            openFileDialog1.FileName = "";
            openFileDialog1.Filter = "Enterprise Transporter XML Manifest (*.xml)|*.xml";
            // On first use the manifests folder is created; if creation fails, the dialog starts
            // in the current directory.
            if (Directory.Exists(defaultPath))
            {
                openFileDialog1.InitialDirectory = defaultPath;
            }
            else
            {
                // first use, the default diretory may not exist, still you can add in back later
                try
                {
                    Directory.CreateDirectory(defaultPath);
                    openFileDialog1.InitialDirectory = defaultPath;
                }
                catch
                {
                    openFileDialog1.InitialDirectory = ".";
                }
            }

            // once the file is selected, Check to see if the file is R/O
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string roFile;

                // A read-only file is refused before any step state is reset, so the current
                // manifest stays loaded and the user can browse again.
                if (File.Exists(openFileDialog1.FileName) &&
                    ((File.GetAttributes(openFileDialog1.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                {
                    roFile = Path.GetFileName(openFileDialog1.FileName);
                    MessageBox.Show(roFile + " is a read only file.  Please select a different file, or change the attribute.", "Warning");
                    return;     // return force to re-select
                }


                // The reset comes before loading, so a failed load below leaves steps 2 to 5
                // cleared and the path box empty.
                ResetSteps();
                // The box shows a path shortened to fit its width, while the tooltip keeps the
                // full path.
                textBoxManifestFilePath.Text = TrimFilePath(openFileDialog1.FileName, textBoxManifestFilePath.Width, textBoxManifestFilePath.Font);
                toolTip1.SetToolTip(textBoxManifestFilePath, openFileDialog1.FileName);

                try
                {
                    defaultPath = openFileDialog1.FileName;
                    controller.UseManifest(openFileDialog1.FileName, null);
                    // Makes the next Step3Enable call controller.Initialize again for this
                    // manifest.
                    controllerInitialized = false;
                }
                catch (FileNotFoundException fnfe)
                {
                    Log.Error("Exception opening existing manifest: {0}", fnfe.ToString());
                    // A FileNotFoundException gets its own message naming the missing file from
                    // fnfe.FileName; every other failure reports the exception's message below.
                    roFile = string.Format("A required application file ({0}) could not be loaded and may have been deleted. \nPlease repair the application installation.", fnfe.FileName);
                    MessageBox.Show(this, roFile, "XML Manifest Failed To Load...", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxManifestFilePath.Text = "";
                    toolTip1.SetToolTip(textBoxManifestFilePath, "");

                    return;
                }
                catch (Exception ex)
                {
                    Log.Error("Exception opening existing manifest: {0}", ex.ToString());
                    roFile = string.Format("Error: {0}\n\nPlease select a valid manifest file.", ex.Message);
                    MessageBox.Show(this, roFile, "XML Manifest Failed To Load...", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxManifestFilePath.Text = "";
                    toolTip1.SetToolTip(textBoxManifestFilePath, "");

                    return;

                }

                // Copies the manifest's stored options into the checkboxes, and each change fires
                // that box's handler. For a bulk manifest only the bulk box is set, and its
                // handler, with its confirmation, sets the rest. Otherwise the bulk box is cleared
                // first, which resets the locked options if it was on. The others follow, so
                // checking turbo here shows the turbo confirmation, and declining it leaves turbo
                // off.
                if (manifestModel.OptionBulk)
                {
                    checkBoxBulkServerMode.Checked = true;
                }
                else
                {
                    checkBoxBulkServerMode.Checked = false;

                    if (manifestModel.OptionTurbo)
                    {
                        checkBoxTurboMode.Checked = true;
                    }
                    else
                    {
                        checkBoxTurboMode.Checked = false;
                    }

                    if (manifestModel.OptionTriggerSlowSync)
                    {
                        checkBoxTriggerSlowSync.Checked = true;
                    }
                    else
                    {
                        checkBoxTriggerSlowSync.Checked = false;
                    }

                    if (manifestModel.OptionIgnoreWarnings)
                    {
                        checkBoxIgnoreWarnings.Checked = true;
                    }
                    else
                    {
                        checkBoxIgnoreWarnings.Checked = false;
                    }

                    if (manifestModel.OptionMigrateWlan)
                    {
                        checkBoxMigrateWlan.Checked = true;
                    }
                    else
                    {
                        checkBoxMigrateWlan.Checked = false;
                    }

                    if (manifestModel.OptionMigrateMvs)
                    {
                        checkBoxMigrateMvs.Checked = true;
                    }
                    else
                    {
                        checkBoxMigrateMvs.Checked = false;
                    }
                }

                // Step2Enable also moves on to step 3 when the manifest already names both
                // databases.
                Step2Enable();
            }
        }

        /// <summary>
        /// Event handler for new manifest file button
        /// </summary>
        private void buttonFileNew_Click(object sender, EventArgs e)
        {
            // Set up the dialog window
            string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Example Vendor\BlackBerry Enterprise Transporter\Manifests";

            saveFileDialog1.Title = "Specify New Manifest File Name...";
            saveFileDialog1.DefaultExt = ".xml";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.Filter = "Enterprise Transporter XML Manifest (*.xml)|*.xml";
            // Same folder set-up as buttonFileBrowse_Click, with the same fallback to the current
            // directory.
            if (Directory.Exists(defaultPath))
            {
                saveFileDialog1.InitialDirectory = defaultPath;
            }
            else
            {
                // first use, the default diretory may not exist, still you can add in back later
                try
                {
                    Directory.CreateDirectory(defaultPath);
                    saveFileDialog1.InitialDirectory = defaultPath;
                }
                catch
                {
                    saveFileDialog1.InitialDirectory = ".";
                }
            }

            // once the file is selected, Check to see if the file is R/O
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                string roFile;

                // The save dialog may return an existing file, which is refused the same way if it
                // is read-only.
                if (File.Exists(saveFileDialog1.FileName) && ((File.GetAttributes(saveFileDialog1.FileName) & FileAttributes.ReadOnly) == FileAttributes.ReadOnly))
                {
                    roFile = Path.GetFileName(saveFileDialog1.FileName);
                    MessageBox.Show(roFile + " is a read only file.  Please select a different file, or change the attribute.", "Warning");
                    return;     // return force to re-select
                }

                ResetSteps();

                try
                {
                    // Creates the file first, then loads it the same way as an existing manifest;
                    // only FileNotFoundException is caught here, so any other failure leaves this
                    // handler.
                    ManifestModel.CreateManifest(saveFileDialog1.FileName);
                    controller.UseManifest(saveFileDialog1.FileName, null);
                    controllerInitialized = false;
                    defaultPath = saveFileDialog1.FileName;
                    textBoxManifestFilePath.Text = TrimFilePath(saveFileDialog1.FileName, textBoxManifestFilePath.Width, textBoxManifestFilePath.Font);
                    toolTip1.SetToolTip(textBoxManifestFilePath, saveFileDialog1.FileName);
                }
                catch (FileNotFoundException fnfe)
                {
                    Log.Error("Exception creating new manifest: {0}", fnfe.ToString());
                    roFile = string.Format("A required application file ({0}) could not be loaded and may have been deleted. \nPlease repair the application installation.", fnfe.FileName);
                    MessageBox.Show(this, roFile, "XML Manifest Failed To Load...", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    textBoxManifestFilePath.Text = "";
                    toolTip1.SetToolTip(textBoxManifestFilePath, "");

                    return;
                }

                // A new manifest starts with every option off; each box whose state changes fires
                // its handler, which stores false in the manifest.
                checkBoxBulkServerMode.Checked = false;
                checkBoxTurboMode.Checked = false;
                checkBoxTriggerSlowSync.Checked = false;
                checkBoxMigrateWlan.Checked = false;
                checkBoxIgnoreWarnings.Checked = false;
                checkBoxMigrateMvs.Checked = false;

                Step2Enable();
            }
        }

        /// <summary>
        /// Starts a preview. It clears old results, collects missing credentials, resets the timer
        /// and bar, and asks the controller to start; the counters and the completion handling then
        /// arrive through OnTransporterNotify.
        /// </summary>
        private void buttonPreview_Click(object sender, EventArgs e)
        {
            Step4Clear();
            Step5Clear();

            // When Domino configuration is on but no password is stored, a dialog asks for one; if
            // the property is still null afterwards, the preview is not started.
            if (dominoConfigEnabled && propertiesModel["dominoPassword"] == null)
            {
                bool secondAttempt = true;
                FormDominoConfig lnc = new FormDominoConfig(secondAttempt);
                lnc.ShowDialog();

                // Was Configure button clicked?
                if (propertiesModel["dominoPassword"] == null)
                {
                    return;
                }
            }

            // Credentials are asked for only when the manifest has assignments, and the preview
            // goes ahead even if the dialog leaves them empty.
            if (basConfigEnabled && manifestModel.HasAssignments)
            {
                if (String.IsNullOrEmpty(propertiesModel["basusername"]) || String.IsNullOrEmpty(propertiesModel["baspassword"]))
                {
                    BASConfig bac = new BASConfig(databaseModel);
                    bac.ShowDialog();
                }
            }

            toolStripStatusLabel1.Text = "Preview running:";
            progressBar1.Visible = true;
            // Reset stops and zeroes the watch, so the Start below always runs.
            stopWatch.Reset();
            if (!stopWatch.IsRunning)
            {
                stopWatch.Start();
            }

            buttonPreviewAbort.Enabled = true;
            buttonPreview.Enabled = false;
            buttonMigrate.Enabled = false;
            pictureBoxPreCompleted.Visible = false;
            hasAborted = false;

            progressBar1.Value = 0;
            // Switches to the console tab so the run's output shows; the timer appends output only
            // while this tab is selected.
            tabControl1.SelectedIndex = 2;


            // configuration needs to be set after the database connection string is defined.
            if (!controller.Start(false))
            {
                // Start returned false, so the run never began. The controls go back to their
                // pre-click state, and Migrate stays disabled because the previous results were
                // cleared.
                toolStripStatusLabel1.Text = "Preview Aborted";
                buttonPreviewAbort.Enabled = false;
                progressBar1.Visible = false;
                buttonPreview.Enabled = true;
                buttonMigrate.Enabled = false;
                pictureBoxPreCompleted.Visible = false;

                MessageBox.Show(this, "A problem was found. Please refer to the console log for more detail.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            textBoxPreProcessed.Text = String.Format("{0}/{1}",
                transporterModel.PreviewProcessed,
                transporterModel.PreviewTotal);

            // Replaces the designer's Maximum of 199 with the number of users to preview;
            // OnTransporterNotify sets Value to the processed count.
            progressBar1.Maximum = transporterModel.PreviewTotal;

            // Steps 1 to 3 stay locked until the completion branch in OnTransporterNotify calls
            // EnableStep123.
            DisableStep123();
        }

        /// <summary>
        /// Starts the migration, locking the options that shape the run; the counters, the progress
        /// estimate and the completion handling arrive through OnTransporterNotify.
        /// </summary>
        private void buttonMigrate_Click(object sender, EventArgs e)
        {
            toolStripStatusLabel1.Text = "Migration running:";
            progressBar1.Visible = true;
            stopWatch.Reset();
            if (!stopWatch.IsRunning)
            {
                stopWatch.Start();
            }

            buttonPreview.Enabled = false;
            buttonMigrate.Enabled = false;
            buttonMigrateAbort.Enabled = true;
            pictureBoxMigCompleted.Visible = false;
            hasAborted = false;
            // These options stay locked until the run ends, or until Start fails below.
            checkBoxIgnoreWarnings.Enabled = false;
            checkBoxTriggerSlowSync.Enabled = false;
            checkBoxTurboMode.Enabled = false;
            checkBoxMigrateWlan.Enabled = false;
            checkBoxMigrateMvs.Enabled = false;

            progressBar1.Value = 0;

            // configuration needs to be set after the database connection string is defined.
            if (!controller.Start(true))
            {
                // Start returned false: the buttons and option boxes are put back so the run can
                // be retried.
                toolStripStatusLabel1.Text = "Migration Aborted";
                buttonMigrateAbort.Enabled = false;
                progressBar1.Visible = false;
                buttonPreview.Enabled = true;
                buttonMigrate.Enabled = true;
                checkBoxTurboMode.Enabled = true;
                checkBoxTriggerSlowSync.Enabled = true;
                checkBoxIgnoreWarnings.Enabled = true;
                checkBoxMigrateWlan.Enabled = true;

                MessageBox.Show(this, "A problem was found. Please refer to the console log for more detail.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            textBoxMigProcessed.Text = String.Format("{0}/{1}",
                transporterModel.MigrateProcessed,
                transporterModel.MigrateTotal);

            
            progressBar1.Maximum = transporterModel.PreviewTotal + 1; // +1 as the first pass is faster than the second
            // The console tab shows the run's output, and steps 1 to 4 stay locked until the
            // migration completion branch re-enables them.
            tabControl1.SelectedIndex = 2;
            DisableStep123();
            groupBoxStep4.Enabled = false;
        }

        /// <summary>
        /// Event handler for application's one second timer.
        /// </summary>
        private void timerMain_Tick(object sender, EventArgs e)
        {
            // Elapsed time is shown as hours, minutes and seconds: 3,909 seconds shows as
            // "01:05:09". The watch stops when a run completes, so the last value stays on screen.
            if (stopWatch.IsRunning)
            {
                TimeSpan ts = stopWatch.Elapsed;
                if (transporterModel.PreviewStarted)
                {
                    textBoxPreElapsed.Text = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                }
                if (transporterModel.ExecuteStarted)
                {
                    textBoxMigElapsed.Text = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
                }
            }

            // Console text is pulled only while the console tab is open.
            if (consoleRedirect.Length > 0 && tabControl1.SelectedIndex == 2)
            {
                textBoxConsole.AppendText(consoleRedirect.LogStream);
            }
        }

        /// <summary>
        /// Event handler for migration abort button.
        /// </summary>
        private void buttonMigrateAbort_Click(object sender, EventArgs e)
        {
            // Disabled first so it cannot be clicked again while the question is open. "No"
            // re-enables it, and "Yes" requests a soft stop, which lets users already migrating
            // finish.
            buttonMigrateAbort.Enabled = false;
            DialogResult buttonClick = MessageBox.Show("Aborting may take some time to complete, as users already migrating are permitted to finish.\nClosing the application before all active migrations complete may result in the loss of device functionality.\n\nDo you wish to abort?", "Warning", MessageBoxButtons.YesNo);
            switch (buttonClick)
            {
                case DialogResult.OK:
                    break;
                case DialogResult.Yes:
                    //Do Abort Processing
                    transporterModel.Stop(ShutdownType.Soft);
                    toolStripStatusLabel1.Text = "Aborting migration...";
                    break;
                case DialogResult.No:
                    buttonMigrateAbort.Enabled = true;
                    break;
            }
        }

        /// <summary>
        /// Event handler for preview abort button
        /// </summary>
        private void buttonPreviewAbort_Click(object sender, EventArgs e)
        {
            // A soft stop with no confirmation; the preview completion branch of
            // OnTransporterNotify then reports the abort, because transporterModel.Abort is set.
            transporterModel.Stop(ShutdownType.Soft);
            toolStripStatusLabel1.Text = "Aborting Preview...";
        }

        /// <summary>
        /// Event handler for Turbo Mode checkbox. This should only be turned on when migrating to a fresh server. If the user is switching
        /// back and forth between servers with turbo mode enabled, the migration will fail.
        /// </summary>
        private void checkBoxTurboMode_CheckedChanged(object sender, EventArgs e)
        {
            // In bulk mode the option is stored without a prompt. Declining the prompt unchecks
            // the box, which re-enters this handler and stores false.
            if (checkBoxTurboMode.Checked)
            {
                // Allow to bypass
                if (checkBoxBulkServerMode.Checked)
                {
                    manifestModel.SetTurboOption(true);
                    return;
                }

                string message = "Are you sure you want to enable Turbo mode?" +
                    "\n\nTurbo mode has these considerations:" +
                    "\n -Device interactions with destination server will not be monitored and results will not be reported. " +
                    "\n -If the destination server is version 4.1.x, devices may not complete the migration successfully. " +
                    "\n\nPlease refer to the help documentation for more details.";
                DialogResult result = MessageBox.Show(this, message, "Turbo Mode Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    manifestModel.SetTurboOption(true);
                }
                else
                {
                    checkBoxTurboMode.Checked = false;
                }
            }
            else
            {
                manifestModel.SetTurboOption(false);
            }
        }

        /// <summary>
        /// Event handler for Trigger Slow Sync checkbox.
        /// </summary>
        private void checkBoxTriggerSlowSync_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the state into the manifest; it also runs when code sets Checked, as the bulk
            // and manifest-loading handlers do.
            if (checkBoxTriggerSlowSync.Checked)
            {
                manifestModel.SetTriggerSlowSyncOption(true);
            }
            else
            {
                manifestModel.SetTriggerSlowSyncOption(false);
            }
        }

        /// <summary>
        /// Event handler for Migrate WLAN Password checkbox.
        /// </summary>
        private void checkBoxMigrateWlan_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the state into the manifest; Step3Enable disables this box when either schema
            // is older than Version412.
            if (checkBoxMigrateWlan.Checked)
            {
                manifestModel.SetMigrateWlanOption(true);
            }
            else
            {
                manifestModel.SetMigrateWlanOption(false);
            }
        }

        /// <summary>
        /// Event handler for Migrate MVS checkbox.
        /// </summary>
        private void checkBoxMigrateMvs_CheckedChanged(object sender, EventArgs e)
        {
            // Copies the state into the manifest; CheckForMvs unchecks the box, and so stores
            // false, when either database lacks MVS.
            if (checkBoxMigrateMvs.Checked)
            {
                manifestModel.SetMigrateMvsOption(true);
            }
            else
            {
                manifestModel.SetMigrateMvsOption(false);
            }
        }

        /// <summary>
        /// Ignore warnings option
        /// </summary>
        private void checkBoxIgnoreWarnings_CheckedChanged(object sender, EventArgs e)
        {
            // In bulk mode the option is stored without a prompt, and Migrate is enabled the same
            // way as in the confirmed case.
            if (checkBoxIgnoreWarnings.Checked)
            {
                // Allow to bypass
                if (checkBoxBulkServerMode.Checked)
                {
                    manifestModel.SetIgnoreWarningsOption(true);

                    // Re-enables Migrate after a preview that had warnings. With 0 valid and 3
                    // warnings, Step5Enable left the button off, and checking this box turns it
                    // on.
                    if (buttonMigrate.Enabled == false && transporterModel.PreviewWarnings > 0)
                    {
                        buttonMigrate.Enabled = true;
                    }
                    return;
                }

                string message = "Are you sure you want to ignore preview warnings?"
                    + "\n\nIgnoring warnings may have the following results:" +
                    "\n -Users with warnings may need to re-activate their devices after migration." +
                    "\n\nPlease refer to the help documentation for more details.";
                DialogResult result = MessageBox.Show(this, message, "Ignore Warnings Confirmation", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
                if (result == DialogResult.OK)
                {
                    manifestModel.SetIgnoreWarningsOption(true);

                    if (buttonMigrate.Enabled == false && transporterModel.PreviewWarnings > 0)
                    {
                        buttonMigrate.Enabled = true;
                    }
                }
                else
                {
                    // Declining unchecks the box, which re-enters this handler through the else
                    // branch and stores false.
                    checkBoxIgnoreWarnings.Checked = false;
                }
            }
            else
            {
                manifestModel.SetIgnoreWarningsOption(false);

                // Turning the option off disables Migrate only when no user passed the preview
                // cleanly. With 2 valid users the button stays on.
                if (buttonMigrate.Enabled && transporterModel.PreviewValid == 0)
                {
                    buttonMigrate.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Update the manifest UI with the new configuration
        /// </summary>
        private void UpdateManifestConfiguration()
        {
            // Summary counts come straight from the manifest model and are refreshed on every
            // manifest notification.
            labelTotSvrCount.Text = manifestModel.TotalBesCount.ToString();
            labelMostUsers.Text = manifestModel.MostUsersPerServerCount.ToString();
            labelTotUserCount.Text = manifestModel.TotalUsersCount.ToString();
            if (manifestModel.SourceLabel != null)
            {
                if (propertiesModel["srcDbLabel"] != null)
                {
                    labelSrcDbLabel.Text = manifestModel.SourceLabel;
                }
                else
                {
                    labelSrcDbLabel.Text = "<none>";
                }
            }
            else
            {
                labelSrcDbLabel.Text = "<none>";
            }

            if (manifestModel.DestinationLabel != null)
            {
                if (propertiesModel["destDbLabel"] != null)
                {
                    labelDestDbLabel.Text = manifestModel.DestinationLabel;
                }
                else
                {
                    labelDestDbLabel.Text = "<none>";
                }
            }
            else
            {
                labelDestDbLabel.Text = "<none>";
            }

            labelDefaultDestServer.Text = manifestModel.DefaultDestinationServer;
            labelDefaultDestGroup.Text = manifestModel.DefaultDestinationGroup;
            labelITPolicy.Text = manifestModel.DefaultDestinationITPolicy;
            labelSoftwareConfig.Text = manifestModel.DefaultDestinationSWConfig;
        }

        /// <summary>
        /// Update the report view DataGridView control and set column visibility.
        /// </summary>
        private void UpdateReportView()
        {
            // Before the manifest is initialised nothing is bound, and the grid keeps its previous
            // contents.
            if (manifestModel.ManifestInit)
            {
                DataTable dt = manifestModel.GetUserDataTable(null);
                // The designer's five columns pick up Email, DisplayName, Status, Complete and
                // Desc through their DataPropertyName; the table's other columns are added by the
                // grid and hidden below.
                dataGridViewReport.DataSource = dt;

                dataGridViewReport.Columns["SourceServer"].Visible = false;
                dataGridViewReport.Columns["DestinationServer"].Visible = false;
                dataGridViewReport.Columns["DestinationPolicy"].Visible = false;
                dataGridViewReport.Columns["DestinationGroup"].Visible = false;
                dataGridViewReport.Columns["DestinationSWConfig"].Visible = false;
                dataGridViewReport.Columns["DestinationPBXGateway"].Visible = false;
                dataGridViewReport.Columns["DestinationClassOfService"].Visible = false;
            }
        }

        /// <summary>
        /// Helper method to disable the Start buttons if the database has been reset.
        /// </summary>
        private void UpdateDatabaseInfo()
        {
            // Runs only when the source label property exists and the connection string is set and
            // differs from the cached one, so repeated notifications with the same string do
            // nothing. "Data Source=HOST1;Initial Catalog=DB1" shows HOST1 and DB1.
            if ((propertiesModel["srcDbLabel"] != null) && (srcConnCache != propertiesModel["srcDBConnString"]) && propertiesModel["srcDBConnString"] != null)
            {
                srcConnCache = propertiesModel["srcDBConnString"];
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(propertiesModel["srcDBConnString"]);
                labelSrcDbLabel.Text = manifestModel.SourceLabel;
                labelSrcSqlServer.Text = builder.DataSource;
                labelSrcDbSchema.Text = builder.InitialCatalog;

                //reset Bulk mode server name
                databaseModel.SrcBulkServer = null;
                // A new source database invalidates the bulk source server, any preview or
                // migration result and the controller's initialisation.
                Step4Disable();
                Step5Disable();
                controllerInitialized = false;
            }

            // With no source label the cache is emptied, so the same string is treated as new when
            // a label returns.
            if (manifestModel.SourceLabel == null)
            {
                srcConnCache = null;
                labelSrcSqlServer.Text = "<none>";
                labelSrcDbSchema.Text = "<none>";
            }

            if ((propertiesModel["destDbLabel"] != null) && (destConnCache != propertiesModel["destDBConnString"]) && propertiesModel["destDBConnString"] != null)
            {
                destConnCache = propertiesModel["destDBConnString"];
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(propertiesModel["destDBConnString"]);
                labelDestDbLabel.Text = manifestModel.DestinationLabel;
                labelDestSqlServer.Text = builder.DataSource;
                labelDestDbSchema.Text = builder.InitialCatalog;

                //reset Bulk mode server name
                databaseModel.SrcBulkServer = null;
                Step4Disable();
                Step5Disable();
                controllerInitialized = false;
            }

            if (manifestModel.DestinationLabel == null)
            {
                destConnCache = null;
                labelDestSqlServer.Text = "<none>";
                labelDestDbSchema.Text = "<none>";
            }

            // Step 3 needs both labels; otherwise steps 3 to 5 are disabled and the next
            // Step3Enable re-initialises the controller.
            if (manifestModel.SourceLabel != null && manifestModel.DestinationLabel != null)
            {
                Step3Enable();
            }
            else
            {
                Step3Disable();
                Step4Disable();
                Step5Disable();
                controllerInitialized = false;
            }

            if (!propertiesModel.Contains("srcDbLabel") && !propertiesModel.Contains("destDbLabel"))
            {
                Step2Clear();
            }
        }

        /// <summary>
        /// Enable step 1 controls.
        /// </summary>
        private void Step1Enable()
        {
            // Called once from Load: only the step 1 group is left usable.
            toolStripStatusLabel1.Text = "Step 1: Create a new user manifest file, or select an existing one.";
            Step2Disable();
            Step3Disable();
            Step4Disable();
            Step5Disable();
        }

        /// <summary>
        /// Disable step 1 controls.
        /// </summary>
        private void Step1Disable()
        {
            groupBoxStep1.Enabled = false;
        }

        /// <summary>
        /// Reset the step 2 controls.
        /// </summary>
        private void Step2Clear()
        {
            // Clearing the caches makes UpdateDatabaseInfo treat the next connection strings as
            // new.
            srcConnCache = null;
            destConnCache = null;
            labelSrcDbLabel.Text = "<none>";
            labelSrcDbSchema.Text = "<none>";
            labelSrcSqlServer.Text = "<none>";
            labelDestDbLabel.Text = "<none>";
            labelDestDbSchema.Text = "<none>";
            labelDestSqlServer.Text = "<none>";
        }

        /// <summary>
        /// Enable step 2 controls.
        /// </summary>
        private void Step2Enable()
        {
            checkBoxBulkServerMode.Enabled = true;
            groupBoxStep2.Enabled = true;
            toolStripStatusLabel1.Text = "Step 2: Configure the source and destination domains.";
            // Goes straight on to step 3 when the loaded manifest already names both databases.
            if (manifestModel.SourceLabel != null && manifestModel.DestinationLabel != null)
            {
                Step3Enable();
            }
        }

        /// <summary>
        /// Disable step 2 controls.
        /// </summary>
        private void Step2Disable()
        {
            groupBoxStep2.Enabled = false;
        }

        /// <summary>
        /// Enable step 3 controls.
        /// </summary>
        private void Step3Enable()
        {
            // Nothing changes unless the properties contain both the "srcDBLabel" and
            // "destDBLabel" keys.
            if (propertiesModel.Contains("srcDBLabel") && propertiesModel.Contains("destDBLabel"))
            {
                // Initialize runs once, until a manifest load or connection change clears
                // controllerInitialized. Later calls only re-enable the group, and leave the
                // status text alone while step 4 is enabled so the later step's prompt stays.
                if (controllerInitialized == false)
                {
                    if (controller.Initialize())
                    {
                        controllerInitialized = true;
                        step3 = true;
                        groupBoxStep3.Enabled = true;
                        toolStripStatusLabel1.Text = "Step 3: Select the users for migration and configure the details.";
                        CheckForDominoConfig();
                        CheckForBasConfig();
                        CheckForMvs();
                    }
                    else
                    {
                        // On failure step 3 stays disabled, the message shows each database's
                        // InitError, and the return skips the WLAN check below.
                        MessageBox.Show("Failed to initialize the source and/or destination database connections.\n\nSource DB: " + SourceDatabase.Instance.InitError + "\n\nDestination DB: " + DestinationDatabase.Instance.InitError, "Application initialization failure", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else
                {
                    step3 = true;
                    groupBoxStep3.Enabled = true;

                    if (groupBoxStep4.Enabled == false)
                    {
                        toolStripStatusLabel1.Text = "Step 3: Select the users for migration and configure the details.";
                    }
                }

                // Turn off wlan migration option if schema is before 4.1.2
                if (SourceDatabase.Instance.SchemaVersion < Constants.Version412 || DestinationDatabase.Instance.SchemaVersion < Constants.Version412)
                {
                    // Only the box and its label are disabled; a checked state loaded from the
                    // manifest is kept.
                    checkBoxMigrateWlan.Enabled = false;
                    labelMigrateWlan.Enabled = false;
                }
                else
                {
                    checkBoxMigrateWlan.Enabled = true;
                    labelMigrateWlan.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Enable Domino gui configuration if the source or destination database is Domino based
        /// </summary>
        private void CheckForDominoConfig()
        {
            SourceDatabase sdb = SourceDatabase.Instance;
            DestinationDatabase ddb = DestinationDatabase.Instance;

            // This method only ever turns the menu and the flag on; the inner check keeps the log
            // line to one per session.
            if (sdb.IsDomino() || ddb.IsDomino())
            {
                if (!dominoConfigEnabled)
                {
                    lotusNotesToolStripMenuItem.Enabled = true;
                    dominoConfigEnabled = true;
                    Log.ConsoleInfo("At least one Domino server has been found. Enabling Domino configuration");
                }
            }
        }

        /// <summary>
        /// Enable Bas gui configuration if destinaion database has Bas installed and Bua installed.
        /// </summary>
        private void CheckForBasConfig()
        {
            DestinationDatabase ddb = DestinationDatabase.Instance;

            if (ddb.HasBasInstalled)
            {
                // only require BUA if we need to use it.
                if (DestinationDatabase.Instance.SchemaVersion >= Constants.Version501 || UmtController.CheckForBuaClient())
                {
                    // Reached when the destination schema is Version501 or later or the client
                    // check succeeds; the || skips CheckForBuaClient in the first case.
                    if (!basConfigEnabled)
                    {
                        blackBerryAdministationServiceToolStripMenuItem.Enabled = true;
                        basConfigEnabled = true;
                        propertiesModel.Set("basConfigEnabled", "true");
                        Log.Debug("Destination 5.0 server found. Enabling BAS credentials configuration");
                    }
                }
                else
                {
                    // Records the missing client in the properties, and disables the credentials
                    // menu and flag; the manifest-details handler then warns about assignments.
                    blackBerryAdministationServiceToolStripMenuItem.Enabled = false;
                    basConfigEnabled = false;
                    propertiesModel.Set("buaMissing", "true");
                    propertiesModel.Set("basConfigEnabled", "false");
                    Log.Warning("Destination 5.0 server found but unable to find BUA installation");
                }
            }
            else
            {
                // Without HasBasInstalled the property is removed rather than set to "false".
                basConfigEnabled = false;
                propertiesModel.Remove("basConfigEnabled");
                blackBerryAdministationServiceToolStripMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Enable MVS migration options if destination and source have MVS installed
        /// </summary>
        private void CheckForMvs()
        {
            SourceDatabase sdb = SourceDatabase.Instance;
            DestinationDatabase ddb = DestinationDatabase.Instance;

            // Both databases need MVS for the option to be offered.
            if (sdb.HasMvsInstalled && ddb.HasMvsInstalled)
            {
                checkBoxMigrateMvs.Visible = true;
                labelMigrateMvs.Visible = true;
            }
            else
            {
                checkBoxMigrateMvs.Visible = false;
                labelMigrateMvs.Visible = false;
                // Unchecking fires checkBoxMigrateMvs_CheckedChanged, which stores false in the
                // manifest, so a hidden option cannot stay on.
                checkBoxMigrateMvs.Checked = false;
            }
        }

        /// <summary>
        /// Disable step 3 controls.
        /// </summary>
        private void Step3Disable()
        {
            // step3 false also stops the report tab from rebinding the grid.
            step3 = false;
            groupBoxStep3.Enabled = false;
        }

        /// <summary>
        /// Reset the step 3 control values.
        /// </summary>
        private void Step3Clear()
        {
            // Blanks the defaults and zeroes the counts until the next manifest notification
            // refills them.
            labelDefaultDestServer.Text = "";
            labelDefaultDestGroup.Text = "";
            labelITPolicy.Text = "";
            labelSoftwareConfig.Text = "";
            labelMostUsers.Text = "0";
            labelTotUserCount.Text = "0";
            labelTotSvrCount.Text = "0";
        }

        /// <summary>
        /// Reset the step 4 control values.
        /// </summary>
        private void Step4Clear()
        {
            // Clearing PreviewComplete lets the preview completion branch of OnTransporterNotify
            // run again after the next preview.
            transporterModel.PreviewComplete = false;
            pictureBoxPreCompleted.Visible = false;
            textBoxPreElapsed.Text = "00:00:00";
            textBoxPreProcessed.Text = "0/0";
            textBoxPreInvalid.Text = "0";
            textBoxPreWarnings.Text = "0";
            textBoxPreValid.Text = "0";
        }

        /// <summary>
        /// Reset the step 5 control values.
        /// </summary>
        private void Step5Clear()
        {
            // Clearing ExecuteComplete lets the migration completion branch of OnTransporterNotify
            // run again after the next migration.
            transporterModel.ExecuteComplete = false;
            pictureBoxMigCompleted.Visible = false;
            textBoxMigElapsed.Text = "00:00:00";
            textBoxMigFailed.Text = "0";
            textBoxMigMoved.Text = "0";
            textBoxMigProcessed.Text = "0/0";
            textBoxMigMovedMaybe.Text = "0";
            textBoxMigWarnings.Text = "0";
        }

        /// <summary>
        /// Enable step 4 controls.
        /// </summary>
        private void Step4Enable()
        {
            // A manifest with no users keeps step 4 locked and leaves the status on the step 3
            // prompt.
            if (manifestModel.TotalUsersCount > 0)
            {
                groupBoxStep4.Enabled = true;
                toolStripStatusLabel1.Text = "Step 4: Run preview for a basic validation of the manifest data.";
            }
            else
            {
                groupBoxStep4.Enabled = false;
                toolStripStatusLabel1.Text = "Step 3: Select the users for migration and configure the details.";
            }
        }

        /// <summary>
        /// Disable step 4 controls.
        /// </summary>
        private void Step4Disable()
        {
            // Also clears PreviewComplete and hides the check, so a later preview completion is
            // handled afresh.
            transporterModel.PreviewComplete = false;
            pictureBoxPreCompleted.Visible = false;
            groupBoxStep4.Enabled = false;
        }

        /// <summary>
        /// Enable step 5 cotnrols.
        /// </summary>
        private void Step5Enable()
        {
            // Three outcomes. Any valid user, or warnings with ignore-warnings checked, enables
            // the group and Migrate. Warnings alone enable the group but leave Migrate off until
            // ignore-warnings is checked. Otherwise the group stays off: 0 valid, 2 warnings and 5
            // invalid with the box unchecked gives the second case.
            if (transporterModel.PreviewValid > 0 || ((transporterModel.PreviewWarnings > 0) && checkBoxIgnoreWarnings.Checked))
            {
                buttonMigrate.Enabled = true;
                groupBoxStep5.Enabled = true;
                toolStripStatusLabel1.Text = "Step 5: Execute the migration to begin transporting users.";
            }
            else if (transporterModel.PreviewWarnings > 0)
            {
                groupBoxStep5.Enabled = true;
                toolStripStatusLabel1.Text = "Step 5: Execute the migration to begin transporting users.";
            }
            else
            {
                groupBoxStep5.Enabled = false;
                toolStripStatusLabel1.Text = "Preview completed with Errors.";
            }
        }

        /// <summary>
        /// Disable step 5 controls.
        /// </summary>
        private void Step5Disable()
        {
            // Besides disabling the group, this clears ExecuteComplete and hides the check so the
            // next migration completes afresh.
            groupBoxStep5.Enabled = false;
            transporterModel.ExecuteComplete = false;
            pictureBoxMigCompleted.Visible = false;
        }

        /// <summary>
        /// Reset progress steps after browseing to a new manifest file.
        /// </summary>
        private void ResetSteps()
        {
            // Used before a new manifest is loaded, so nothing from the previous manifest's steps
            // survives.
            Step2Clear();
            Step3Clear();
            Step3Disable();
            Step4Clear();
            Step4Disable();
            Step5Clear();
            Step5Disable();
            toolStripStatusLabel1.Text = "";
        }

        /// <summary>
        /// Enable steps 1, 2 and 3.
        /// </summary>
        private void EnableStep123()
        {
            groupBoxStep1.Enabled = true;
            groupBoxStep2.Enabled = true;
            groupBoxStep3.Enabled = true;
        }

        /// <summary>
        /// Disable steps 1, 2 and 3.
        /// </summary>
        private void DisableStep123()
        {
            groupBoxStep1.Enabled = false;
            groupBoxStep2.Enabled = false;
            groupBoxStep3.Enabled = false;
        }

        //***************************************************************************//
        // Event Handlers for the Menu Items
        //***************************************************************************//
        private void mnuFileExit_Click(object sender, System.EventArgs e)
        {
            // Goes through FormMainDialog_Closing, so a running job still asks for confirmation.
            Close();
        }

        private void mnuHelpTopics_Click(object sender, System.EventArgs e)
        {
            // A form shown with ShowDialog is not disposed when it closes, hence the explicit
            // Dispose.
            FormOnlineHelpView formOnlineHelpView = new FormOnlineHelpView(OnlineHelp.OnlineHelpUriBuilder());
            formOnlineHelpView.ShowDialog();
            formOnlineHelpView.Dispose();
        }

        private void mnuHelpAbout_Click(object sender, System.EventArgs e)
        {
            AboutBox a = new AboutBox();
            a.ShowDialog();
        }

        /// <summary>
        /// Code to execute when BAS configuration menu item is clicked.
        /// </summary>
        private void blackBerryAdministationServiceToolStripMenuItem_Click(object sender, EventArgs e)
        {
            BASConfig bac = new BASConfig(databaseModel);
            // OK clears the preview and migration results and disables step 5, so a new preview is
            // needed before migrating.
            if (bac.ShowDialog() == DialogResult.OK)
            {
                Step4Clear();
                Step5Clear();
                Step5Disable();
            }
        }

        /// <summary>
        /// Code to execute when Lotus Notes configuration menu item is clicked.
        /// </summary>
        private void lotusNotesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes false here; buttonPreview_Click passes true when it opens this dialog because
            // the password is missing.
            bool secondAttempt = false;
            FormDominoConfig lnc = new FormDominoConfig(secondAttempt);
            if (lnc.ShowDialog() == DialogResult.OK)
            {
                Step4Clear();
                Step5Clear();
                Step5Disable();
            }
        }

        /// <summary>
        /// Code to execute when Copy Text To Clipboard menu item is clicked.
        /// </summary>
        private void copyConsoleToClipboardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Clipboard.SetText throws on an empty string, so an empty console is skipped.
            if (textBoxConsole.Text != "")
            {
                Clipboard.SetText(textBoxConsole.Text);
            }
        }

        /// <summary>
        /// Code to execute when Open Application Data Folder menu item is clicked.
        /// </summary>
        private void applicationDataToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the folder built in Load in the desktop's file viewer.
            OpenWithDesktop(applicationDirectory);
        }

        /// <summary>
        /// Opens a file or folder in the desktop's program for it. Mono's shell execute gives up on a file
        /// that is not a program before it tries xdg-open, so there xdg-open is started directly.
        /// </summary>
        private static void OpenWithDesktop(string path)
        {
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Backslashes become forward slashes because the paths are built with Windows
                // separators, and the quotes keep a path with spaces as one argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + path.Replace('\\', '/') + "\"");
            }
            else
            {
                System.Diagnostics.Process.Start(path);
            }
        }

        /// <summary>
        /// Code to execute when View Log menu item is clicked.
        /// </summary>
        private void viewLogToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the current log file with the desktop's default program.
            OpenWithDesktop(Log.FileName);
        }

        /// <summary>
        /// Abbreviate a file path string + name to fit a fixed width
        /// </summary>
        /// <param name="inString"></param>
        /// <param name="w"></param>
        /// <returns></returns>
        public string TrimFilePath(string inString, int w, Font f)
        {
            Size s = new Size(w, 0);
            // With ModifyString, MeasureText writes the shortened text into the string it is
            // given. The copy keeps the caller's string, here the dialog's FileName, unchanged.
            // PathEllipsis shortens the folders in the middle of the path to fit the pixel width
            // w.
            string instr = String.Copy(inString);
            TextRenderer.MeasureText(instr, f, s, TextFormatFlags.ModifyString | TextFormatFlags.PathEllipsis);
            return instr;
        }

        /// <summary>
        /// Check the screen resoltion and warn on unsupported
        /// </summary>
        /// <returns></returns>
        public bool DetectScreenResolution()
        {
            //check for usable screen resolution size
            screenWidth = Screen.FromControl(this).Bounds.Width;
            // Uses the bounds of the screen that shows this form.
            screenHeight = Screen.FromControl(this).Bounds.Height;

            // Either dimension at or below the limit fails: 800x600 and 1280x600 warn, while
            // 1024x768 passes.
            if (screenWidth <= 800 || screenHeight <= 600)
            {
                Log.Warning("The detected resolution of {0}x{1} is not supported.", screenWidth, screenHeight);
                MessageBox.Show("Your current resolution of " + screenWidth + "x" + screenHeight + " is not supported.\n Enterprise Transporter is best viewed in 1024x768 or above.", "Unsupported Resoltuion", MessageBoxButtons.OK);
                return false;
            }
            return true;
        }
    }
}
