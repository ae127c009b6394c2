using System;
using System.Linq;

namespace ModuleUpdater {
    /// <summary>
    /// Encapsulates operations to update an existing application.
    /// </summary>
    public class ModuleUpdater {
        /// <summary>
        /// Five seconds; also used as the pause after every error message.
        /// </summary>
        int defaultTimeOut = 5000; // The default methods for waiting for things in mSeconds.

        /// <summary>
        /// The default operating constructor.
        /// </summary>
        public ModuleUpdater(string[] args) {
            try {
                // A parse failure is printed and paused on here, not rethrown, so the caller still
                // receives an instance.
                Parse(args); // Get the input parameters.
            }
            catch (Exception ex) {
                OutputError("COULD NOT PARSE UPDATER ARGUMENTS", ex);
            }
        }

        #region AttributesAndProperties

        /// <summary>
        /// The original file which needed to be updated and is restarted when this exits.
        /// </summary>
        private string OldFileName { get; set; }

        /// <summary>
        /// The installer file.
        /// </summary>
        private string InstallerFile { get; set; }

        /// <summary>
        /// The arguments to pass to the executable when it is restarted.
        /// </summary>
        private string ExecutableArgs { get; set; }

        /// <summary>
        /// The process id of the parent process. This process is notified when the parent exits so that it can proceed with the updating.
        /// </summary>
        private int ParentPID { get; set; }

        /// <summary>
        /// The amount of time this application waits for various processes to commence and complete. Changing this could prevent
        /// the application from updating, which would be unfortunate.
        /// </summary>
        private int DefaultTimeout {
            get { return this.defaultTimeOut; }
            set { this.defaultTimeOut = value; }
        }
        #endregion

        /// <summary>
        /// Force the specified updated to occur.
        /// </summary>
        public void Execute() {
            try {
                System.Diagnostics.Process parent = null;
                bool exited = false;

                // Checked before the installer runs so that afterwards the code can tell whether
                // the installer added the shortcut.
                var shortcutFile = System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), 
                    "Gizmo Client.lnk");

                // check for the shortcut file because some installations of MSIEXEC delete the shortcut and others dont
                var shortcutPresent = System.IO.File.Exists(shortcutFile);

                try {
                    // GetProcessById throws ArgumentException when no process has that id, which
                    // is handled below as the parent having already exited.
                    parent = System.Diagnostics.Process.GetProcessById(ParentPID);
                    exited = parent.HasExited;
                } catch (ArgumentException) {
                    exited = true; // If the process id is no longer running, it's gone.
                }

                // Only a parent that was found and was still running at the check is waited on.
                if(false == exited && null != parent) {
                    Console.WriteLine("WAITING FOR PARENT PROCESS TO EXIT");

                    // Only update when the parent process has exited and: 
                    // Wait for the parent process to terminate for 5 seconds. If it has not shutdown within that time
                    // it most likely the user is updating while the application is running. Abandoning the update is
                    // preferable as the user probably does not want to restart the application at this moment.
                    if(parent.WaitForExit(this.DefaultTimeout)) {
                        exited = true;
                    }
                }

                if(true == exited) { // if the parent exited properly
                    Console.Clear();

                    // APPDIR is the folder of the old executable, so the install lands where the
                    // program already lives. The paths are quoted to allow spaces, and /quiet with
                    // /norestart keeps msiexec from showing UI or rebooting.
                    string commandArgs = string.Format("/i \"{0}\" APPDIR=\"{1}\" /quiet /norestart", this.InstallerFile, System.IO.Path.GetDirectoryName(this.OldFileName));

                    Console.WriteLine("STARTING INSTALLER");
                    Console.WriteLine(string.Format("INSTALL PARAMETERS {0}", commandArgs));

                    // Use the built in installer (or upgrader) for the executable
                    System.Diagnostics.Process result = System.Diagnostics.Process.Start(
                        new System.Diagnostics.ProcessStartInfo("msiexec", commandArgs) { 
                            UseShellExecute = false, 
                            CreateNoWindow = true 
                        });
                    // This wait has no timeout and blocks until msiexec finishes.
                    result.WaitForExit();

                    // Any nonzero exit code counts as failure, and Win32Exception turns the code
                    // into a system message.
                    if (0 != result.ExitCode) {
                        OutputError("INSTALL FAILED", new System.ComponentModel.Win32Exception(result.ExitCode));
                    } else {
                        // clean up if it was not there before and the installer created it
                        if(!shortcutPresent && System.IO.File.Exists(shortcutFile)) {
                            try {
                                System.IO.File.Delete(shortcutFile);
                            }
                            catch {
                                Console.WriteLine("FAILED DELETING SHORTCUT");
                            }
                        }
                    }
                } else {
                    Console.WriteLine("PARENT PROCESS FAILED TO EXIT");
                }

                // If the update was unsucessful, the original executable still exists so we can restart it
                if(exited && System.IO.File.Exists(this.OldFileName)) {
                    Console.Clear();
                    Console.WriteLine("STARTING PROCESS");
                    System.Diagnostics.Process.Start(this.OldFileName, this.ExecutableArgs);
                }
            }
            catch (Exception ex) {
                OutputError("EXECUTION FAILED", ex);
            }
            finally {
                // Attempt to clean up the file if we hit a problem or not.
                try {
                    // This runs on every path, including an abandoned update, so the installer
                    // file never outlives this run.
                    if (System.IO.File.Exists(this.InstallerFile)) {
                        System.IO.File.Delete(this.InstallerFile);
                    }
                }
                catch (Exception ex) {
                    OutputError("COULD NOT DELETE TEMP FILE", ex);
                }
            }
        }

        /// <summary>
        /// Parses the arguments passed into the configuration
        /// </summary>
        /// <param name="args">The arguments as passed by the main thread.</param>
        /// <exception cref="System.ArgumentException">Thrown if the arguments do not meet expectations.</exception>
        private void Parse(string[] args) {            
            // Fewer than four arguments is rejected, and any extra arguments are ignored.
            if(args.Length < 4)
                throw new ArgumentException("NOT ALL ARGUMENTS PRESENT");

            InstallerFile = args[0];
            if(string.IsNullOrEmpty(InstallerFile))
                throw new ArgumentNullException("TempFileName");

            // A value that is not a whole number or is out of range throws here before the range
            // check.
            ParentPID = int.Parse(args[1]);
            if (ParentPID <= 0)
                throw new ArgumentException("ParentPID");

            OldFileName = args[2];
            if (string.IsNullOrEmpty(OldFileName))
                throw new ArgumentNullException("OldFileName");

            ExecutableArgs = args[3]; // can be empty or null.
        }       

        /// <summary>
        /// Outputs an error message.
        /// </summary>
        /// <param name="message">The message to output.</param>
        /// <param name="ex">The exception being it.</param>
        private void OutputError(string message, Exception ex) {
            OutputError(message, ex, this.DefaultTimeout);
        }

        private void OutputError(string message, Exception ex, int timeout) {
            Console.WriteLine("UPDATE ROUTINE ERROR:\n" + message + "\n" + ex.ToString());
            // This keeps the console message readable before the window closes, and it blocks for
            // the whole timeout.
            System.Threading.Thread.Sleep(timeout);
        }
    }
}
