/*
 * Starts an updater program, waits for it to finish and acts on its exit code, adding each step to
 * a log file under the common application data folder. Arguments can replace the default updater
 * and its arguments. They can also name an originating application, which is started again only
 * when the updater exits with 0. Main returns 1 when there are no arguments, the updater's own
 * code when it fails, 4 when a process cannot be started, and 0 otherwise, including the reboot
 * case.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace Setup
{
    class Setup
    {
        private static readonly string logDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Ixdalin\VMS\Log");
        /// <summary>
        /// The quoted log path follows the switch directly, with no space between them.
        /// </summary>
        private static readonly string UpdaterArgs = "/debuglog\"" + Path.Combine(logDirectory, @"Setup_NoTouchDeployment.log") + "\"";
        private const string UpdaterAN = "updater";
        private const string UpdaterArgsAN = "updaterArgs";
        private const string OriginatorAN = "originator";
        private const string OriginatorArgsAN = "originatorArgs";
        private const string Updater = @"GARTEVO_NTD_Setup.exe";

        [STAThread]
        static int Main(string[] args)
        {
            // The folder is created before the log is opened, because AppendText fails when the
            // folder is missing.
            Directory.CreateDirectory(logDirectory);
            string logFileName = Path.Combine(logDirectory, @"NoTouchDeployment.log");

            using (var log = File.AppendText(logFileName))
            {
                // With AutoFlush on, lines written before an abrupt end still reach the file.
                log.AutoFlush = true;
                log.WriteLine("{0} {3} started with {1} arguments: {2}", DateTime.Now, args == null ? 0 : args.Length, string.Join(", ", args), AppDomain.CurrentDomain.FriendlyName);

                if ((args == null) || args.Length == 0)
                {
                    DisplayHelp(logFileName);
                    log.WriteLine("Terminated because of wrong command line args. Application should have some arguments.");
                    log.WriteLine();
                    return 1;
                }

                string updater = Updater;
                string updaterArgs = UpdaterArgs;
                string originator = string.Empty;
                string originatorArgs = string.Empty;

                var cmdLine = new CmdLineArguments(args);
                // A missing name gives null, so the default stays in place; the originator and its
                // arguments have no default and may end up null.
                updater = cmdLine[UpdaterAN] ?? updater;
                updaterArgs = cmdLine[UpdaterArgsAN] ?? updaterArgs;
                originator = cmdLine[OriginatorAN];
                originatorArgs = cmdLine[OriginatorArgsAN];

                // An originator with this file name is sent to a path two levels up under bin, and
                // Replace changes every place the name occurs in the path.
                if (Path.GetFileName(originator) == "VrmOperatorClient.exe")
                {
                    originator = originator.Replace("VrmOperatorClient.exe", @"..\..\bin\OperatorClient.exe");
                }
                
                try
                {
                    log.WriteLine("{0} Try to start the updater program {1} with arguments {2} as a separate process.", DateTime.Now, updater, updaterArgs);

                    // The default updater has no directory part, so it is resolved from the current
                    // directory. An empty working directory leaves the inherited one in place.
                    var process = StartProcess(updater, string.Empty, updaterArgs, log);
                    // Blocks until the updater ends, so the originator is never started again
                    // while the update is running.
                    process.WaitForExit();
                    log.WriteLine("{0} Process exited: {1}", DateTime.Now, process.ExitCode);

                    // 3010 and 1641 are the Windows Installer codes for success with a reboot
                    // required and with a reboot started; in these cases Main returns 0 and does
                    // not start the originator.
                    if (process.ExitCode == 3010 || process.ExitCode == 1641)
                    {
                        MessageBox.Show("Setup has determined that a reboot is required to finish the installation.\n" +
                            "Please restart manually!", AppDomain.CurrentDomain.FriendlyName,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Exclamation);
                    }
                    else if (process.ExitCode != 0)
                    {
                        string text = string.Format("No-Touch-Deployment failed with error {0}.", process.ExitCode);
                        log.WriteLine(string.Format("{0} {1}", DateTime.Now, text));
                        log.Flush();
                        MessageBox.Show(string.Format("{0}\nPlease check logfile {1}.", text, logFileName), AppDomain.CurrentDomain.FriendlyName,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        // Starting a process on the log file path opens the file with the program
                        // linked to its file type.
                        ProcessStartInfo logOpenerPsi = new ProcessStartInfo(logFileName);
                        logOpenerPsi.WorkingDirectory = Path.GetDirectoryName(logFileName);
                        Process.Start(logOpenerPsi);
                        // The updater's exit code becomes this program's exit code, and the
                        // finally block still writes the closing log lines.
                        return process.ExitCode;
                    }
                    else if (!string.IsNullOrEmpty(originator))
                    {
                        // After a successful update the initiating application is started again.
                        StartProcess(originator, string.Empty, originatorArgs, log);
                    }
                }
                catch (Exception exp)
                {
                    Console.WriteLine(exp.Message);
                    log.WriteLine("{0} Execution failed. Underlying message: {1}", DateTime.Now, exp.Message);

                    // Reached when a process cannot be started, because StartProcess logs the
                    // failure and throws the exception again.
                    return 4;
                }
                finally
                {
                    log.WriteLine("{0} UpdateSetup.exe terminated.", DateTime.Now);
                    log.WriteLine();
                }
            }

            return 0;
        }

        private static Process StartProcess(string fileName, string workingDirectory, string args, StreamWriter log)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = fileName;
            // Only an empty string keeps the inherited working directory; any other value is
            // assigned.
            if (workingDirectory != string.Empty)
                psi.WorkingDirectory = workingDirectory;
            if (!string.IsNullOrEmpty(args))
                psi.Arguments = args;

            Process process = new Process();
            process.StartInfo = psi;

            try
            {
                // Start returns false when no new process was created; the process object is still
                // returned, but without a success line in the log.
                if (process.Start())
                {
                    log.WriteLine("{0} Process started successfully: '{1}' '{2}'.", DateTime.Now, fileName, args);
                }
            }
            catch
            {
                log.WriteLine("{0} Process failed to start: '{1}' '{2}'.", DateTime.Now, fileName, args);
                // Thrown again after logging, so the handler in Main receives the original
                // exception.
                throw;
            }

            return process;
        }

        private static void DisplayHelp(string logFileName)
        {
            // Help goes only to the console; Main writes the argument error to the log separately.
            Console.WriteLine("Auxilliary application for the updating process.");
            Console.WriteLine("Use following syntax:");
            Console.WriteLine(AppDomain.CurrentDomain.FriendlyName);
            Console.WriteLine("      /updater=\"path to setup application\" /updaterArgs=\"command line args for the setup application\" ");
            Console.WriteLine("      /originator=\"path to initiating application (re-executed after the update)\" /originatorArgs=\"command line args for the initiating application\" ");
            Console.WriteLine("\n\nCheck file \"{0}\" to get detailed logging information about the execution progress.", logFileName);
        }
    }
}
