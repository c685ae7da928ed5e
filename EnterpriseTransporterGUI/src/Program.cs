using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using Torrora.Enterprise.Brk.EnterpriseTransporter;

namespace Torrora.Enterprise.Brk.EnterpriseTransporterGUI
{
    /// <summary>
    /// Starts EnterpriseTransporter.exe: the main window, or with /console a preview or migration
    /// of a manifest from the command line.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            ArgProperties argProperties = new ArgProperties(args);
            // Without /console the main window runs and the process always exits with 0, whatever
            // happens in the window.
            if (argProperties["console"] == null)
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new FormMainDialog(args));
                return 0;
            }

            if (!argProperties.ProcessArgs())
            {
                return 1;
            }

            // Like the main window, the console keeps its controller to the end: its own thread stops the handlers
            UmtController controller = new UmtController(args);
            try
            {
                controller.UseManifest(argProperties["manifestpath"], null);
            }
            catch (Exception ex)
            {
                // Only manifest read or parse failures turn into exit code 1; any other exception
                // still propagates.
                if (!(ex is XmlException || ex is XmlSchemaException || ex is IOException || ex is InvalidOperationException))
                {
                    throw;
                }
                Log.ConsoleError("Unable to load manifest {0}: {1}", argProperties["manifestpath"], ex.Message);
                return 1;
            }

            if (!controller.Initialize())
            {
                return 1;
            }

            // Ctrl-C aborts the run the way the Abort buttons do
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                // Cancelling the event keeps the process alive, so the soft stop can finish and
                // Join below can return.
                e.Cancel = true;
                Log.ConsoleWarning("Ctrl-C pressed, aborting...");
                controller.TransporterModel.Stop(ShutdownType.Soft);
            };

            try
            {
                // Start gets true only when /execute is present.
                if (!controller.Start(argProperties["execute"] != null))
                {
                    return 1;
                }
            }
            catch (DominoException)
            {
                // Notes has already said why (e.g. no /dominopassword)
                return 1;
            }
            controller.Join();
            // Exit code 1 whenever the model reports Abort after the run has ended.
            return controller.TransporterModel.Abort ? 1 : 0;
        }
    }
}
