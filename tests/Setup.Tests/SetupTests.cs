/*
 * Runs the built Setup.exe under mono with a temporary working directory, and checks its exit
 * codes, its console output and the shared log file. A copy of the updater executable, driven
 * through environment variables, returns a chosen exit code and appends the arguments it is
 * started with to a record file. A second copy under another name plays the originator that Setup
 * restarts. Two further classes test the command-line parser and the prerequisite lookups against
 * the file system, the registry and the default settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Setup.Tests
{
    public class SetupRunTests
    {
        /// <summary>
        /// Setup.exe and the updater executable are taken from the test assembly's own folder.
        /// </summary>
        static readonly string BinDir = Path.GetDirectoryName(typeof(SetupRunTests).Assembly.Location);
        /// <summary>
        /// Every run appends to this one machine-wide log, so the tests read its latest lines.
        /// </summary>
        static readonly string LogFile = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Ixdalin", "VMS", "Log", "NoTouchDeployment.log");

        // Runs Setup.exe as the README does, from a working directory that may hold the stand-in updater.
        static (int ExitCode, string Output) Run(string workingDirectory, string arguments, int? updaterExitCode = null, string record = null)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(BinDir, "Setup.exe") + "\" " + arguments)
            {
                WorkingDirectory = workingDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // MONO_IOMAP=all makes Mono map Windows-style paths, such as backslashes and mixed
            // case, onto the file system.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // These values tell the copied updater which exit code to return and which file to
            // record its arguments in. Without a record path, the variable is empty.
            psi.EnvironmentVariables["NTD_STUB_EXIT_CODE"] = updaterExitCode?.ToString() ?? "0";
            psi.EnvironmentVariables["NTD_STUB_RECORD"] = record ?? "";
            using (var process = Process.Start(psi))
            {
                // Output is read to the end before waiting, so a full pipe cannot block the child.
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, output);
            }
        }

        static string NewFolder(bool withUpdater)
        {
            var folder = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            if (withUpdater)
            {
                // The updater is copied into the working directory only when asked for, since its
                // absence is a case under test.
                File.Copy(Path.Combine(BinDir, "GARTEVO_NTD_Setup.exe"), Path.Combine(folder, "GARTEVO_NTD_Setup.exe"));
            }
            return folder;
        }

        [Fact]
        public void NoArgumentsShowsHelpLogsAndExitsWithOne()
        {
            // With no arguments, Setup prints help that mentions /updater=, exits with 1 and logs
            // why.
            var (exitCode, output) = Run(NewFolder(false), "");

            Assert.Equal(1, exitCode);
            Assert.Contains("/updater=", output);
            Assert.Contains("Terminated because of wrong command line args.", File.ReadAllText(LogFile));
        }

        [Fact]
        public void UpdaterIsStartedWithTheDebugLogAndItsSuccessIsZero()
        {
            var folder = NewFolder(true);
            var record = Path.Combine(folder, "record.txt");
            // The stand-in, under another name, is the originator too: it records the arguments it is restarted with.
            File.Copy(Path.Combine(folder, "GARTEVO_NTD_Setup.exe"), Path.Combine(folder, "client.exe"));

            // The exit code 0 given to the updater becomes Setup's exit code 0.
            var (exitCode, _) = Run(folder, "/originator=\"client.exe\" /originatorArgs=restarted", 0, record);

            Assert.Equal(0, exitCode);
            // The first recorded line is the updater's own arguments, which start with /debuglog
            // and name the Setup log.
            var arguments = File.ReadAllText(record);
            Assert.StartsWith("/debuglog", arguments);
            Assert.Contains("Setup_NoTouchDeployment.log", arguments);
            // The originator restart may be recorded after Setup has exited, so this polls for the
            // second line for up to 100 × 100 ms, which is 10 seconds.
            for (var i = 0; i < 100 && File.ReadAllLines(record).Length < 2; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            Assert.Equal("restarted", File.ReadAllLines(record).ElementAtOrDefault(1));
            // The line before the log's last one must report that the updater ended.
            Assert.Contains("UpdateSetup.exe terminated.", File.ReadAllLines(LogFile).Reverse().Skip(1).First());
        }

        [Fact]
        public void MissingUpdaterGivesFourUnlessUpdaterNamesOne()
        {
            // With no updater in the working folder, Setup exits with 4. Naming an existing
            // updater with /updater turns the same situation into 0.
            var (exitCode, _) = Run(NewFolder(false), "/originator=client.exe");

            Assert.Equal(4, exitCode);
            Assert.Equal(0, Run(NewFolder(false), "/updater=\"" + Path.Combine(BinDir, "GARTEVO_NTD_Setup.exe") + "\"").ExitCode);
        }
    }

    public class CmdLineArgumentsTests
    {
        [Fact]
        public void ParsesEveryForm()
        {
            // Covers /name=value, -name:value, --name followed by a separate value, a bare flag,
            // quotes and a duplicate. The flag reads as "true", and quotes are stripped. The
            // duplicate /a keeps its first value, "1". Names are case-sensitive, so "last" finds
            // nothing, and an absent name gives null.
            var args = new CmdLineArguments(new[] { "/a=1", "-b:2", "--c", "3", "/flag", "/d=\"quoted\"", "/a=again", "/Last" });

            Assert.Equal("1", args["a"]);
            Assert.Equal("2", args["b"]);
            Assert.Equal("3", args["c"]);
            Assert.Equal("true", args["flag"]);
            Assert.Equal("quoted", args["d"]);
            Assert.Equal("true", args["Last"]);
            Assert.Null(args["last"]);
            Assert.False(args.Contains("absent"));
        }

        [Fact]
        public void ValueWithoutNameIsDropped()
        {
            // A value with no name before it is dropped, leaving no arguments at all.
            var args = new CmdLineArguments(new[] { "value" });

            Assert.True(args.IsEmpty);
        }
    }

    public class PrerequisiteTests
    {
        [Fact]
        public void DefaultSettingBecomesPrerequisites()
        {
            // The default setting parses into 8 prerequisites. The first is the .NET installer
            // with a single registry lookup on value "SP", and the fifth has two lookups.
            var prerequisites = Properties.Settings.Default.Prerequisites.ToList();

            Assert.Equal(8, prerequisites.Count);
            Assert.Equal("PreReq\\dotNetFx.exe", prerequisites[0].Path);
            Assert.Equal("SP", prerequisites[0].Lookups.Single().RegistryValue);
            Assert.Equal(2, prerequisites[4].Lookups.Count);
        }

        [Fact]
        public void FileSystemLookups()
        {
            // The folder path ends with a separator, so the directory itself is checked, and a
            // file name can be appended to it.
            var folder = Path.Combine(Path.GetTempPath(), "prereq-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            var assembly = typeof(PrerequisiteTests).Assembly.Location;

            Assert.True(new Prerequisite.Lookup { Filesystem = folder }.IsSatisfied);
            Assert.False(new Prerequisite.Lookup { Filesystem = folder + "missing.dll" }.IsSatisfied);
            Assert.True(new Prerequisite.Lookup { Filesystem = assembly }.IsSatisfied);
            Assert.False(new Prerequisite.Lookup { Filesystem = assembly, FilesystemFileVersion = "9.9.9.9" }.IsSatisfied);
            Assert.False(new Prerequisite.Lookup().IsSatisfied);
            Directory.Delete(folder);
        }

        [Fact]
        public void RegistryLookupsAndIsInstalled()
        {
            // A fresh subkey under HKEY_CURRENT_USER keeps this run's values apart from others.
            var keyName = @"SOFTWARE\IxdalinSetupTests\" + Guid.NewGuid().ToString("N");
            using (var key = Registry.CurrentUser.CreateSubKey(keyName))
            {
                key.SetValue("SP", "1");
            }
            // Lookups take the key with its hive name in front.
            var fullKey = @"HKEY_CURRENT_USER\" + keyName;
            var satisfied = new Prerequisite.Lookup { RegistryKey = fullKey, RegistryValue = "SP", RegistryData = "1" };

            // Only the exact key, value name and data together satisfy the lookup. Changing any
            // one of the three fails it.
            Assert.True(satisfied.IsSatisfied);
            Assert.False(new Prerequisite.Lookup { RegistryKey = fullKey, RegistryValue = "SP", RegistryData = "2" }.IsSatisfied);
            Assert.False(new Prerequisite.Lookup { RegistryKey = fullKey, RegistryValue = "Other", RegistryData = "1" }.IsSatisfied);
            Assert.False(new Prerequisite.Lookup { RegistryKey = fullKey + "Missing", RegistryValue = "SP", RegistryData = "1" }.IsSatisfied);

            Assert.True(new Prerequisite { Lookups = new List<Prerequisite.Lookup> { satisfied } }.IsInstalled);
            // One unsatisfied lookup, here an empty one, is enough to make IsInstalled false.
            Assert.False(new Prerequisite { Lookups = new List<Prerequisite.Lookup> { satisfied, new Prerequisite.Lookup() } }.IsInstalled);
            // Deleting the whole parent tree also removes subkeys left by any earlier run.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\IxdalinSetupTests");
        }
    }
}
