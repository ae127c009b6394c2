/*
 * Builds the updater from the command-line arguments and runs it; any exception that escapes is
 * printed, then the process sleeps five seconds before exiting.
 */
using System;

namespace ModuleUpdater {
    static class Program {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args) {
            try {
                // The constructor catches its own parse errors, so Execute still runs after bad
                // arguments.
                ModuleUpdater updater = new ModuleUpdater(args);
                updater.Execute();
            }
            catch (Exception ex) {
                Console.Clear();
                Console.WriteLine(string.Format("ERROR OCCURRED DURRING EXCEXUTION OF UPDATER \n{0}.", ex.ToString()));
                System.Threading.Thread.Sleep(5000);
            }
        }
    }
}
