/*
 * Tests the built program end to end. Each test starts SecurityManager.exe under mono as a child
 * process, in a temporary working folder that the test instance creates and Dispose deletes, so
 * tests share no rules file. The tests then check the exit code, the printed output and the
 * firewall-rules.txt left in that folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Versioning;
using Xunit;

namespace SecurityManager.Tests
{
    // Runs the built SecurityManager.exe with mono in a fresh working folder; the tests run as root, the administrator here.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Four levels up from the test output folder (for example bin/Debug/net8.0) is
        /// src/SecurityManager; the test output's parent folder name, such as Debug, picks the
        /// matching configuration under SecurityManager/bin.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
            "SecurityManager", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name, "net48", "SecurityManager.exe"));

        private readonly string folder = Directory.CreateTempSubdirectory("securitymanager-").FullName;

        private string RulesFile => Path.Combine(folder, "firewall-rules.txt");

        public void Dispose() => Directory.Delete(folder, true);

        private (int ExitCode, string Output) Run(string fileName, params string[] arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(fileName, arguments)
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using Process process = Process.Start(startInfo)!;
            // Closing input means any read by the program gets end of stream instead of waiting
            // forever.
            process.StandardInput.Close();
            // Output is read to the end before WaitForExit, so a full pipe cannot block the child
            // while the test waits for it to exit.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        /// <summary>
        /// The exe targets net48, so mono hosts it.
        /// </summary>
        private (int ExitCode, string Output) RunProgram(params string[] arguments) => Run("mono", [Exe, .. arguments]);

        /// <summary>
        /// Builds the exact line written for an inbound TCP (protocol 6) allow rule: name,
        /// description, protocol, ports, direction, enabled, profiles 2147483647, action.
        /// </summary>
        private static string Rule(string name, string description, string ports) =>
            $"{name}\t{description}\t6\t{ports}\tNET_FW_RULE_DIR_IN\tTrue\t2147483647\tNET_FW_ACTION_ALLOW";

        [Fact]
        public void EnableCreatesInboundTcpAllowRuleAndReplacesOneOfTheSameName()
        {
            Assert.Equal(0, RunProgram("-task=enable", "-name=Web", "-ports=80,8000-8080", "-description=Web server").ExitCode);
            Assert.Equal(0, RunProgram("-task=enable", "-description=Domain name server", "-name=DNS", "-ports=53").ExitCode);
            // The lines follow the order of the enable calls.
            Assert.Equal([Rule("Web", "Web server", "80,8000-8080"), Rule("DNS", "Domain name server", "53")], File.ReadAllLines(RulesFile));

            Assert.Equal(0, RunProgram("-task=enable", "-name=Web", "-ports=443", "-description=Secure web server").ExitCode);
            // Web moves after DNS, which shows that re-enabling deletes the old line and appends a
            // new one rather than editing it in place.
            Assert.Equal([Rule("DNS", "Domain name server", "53"), Rule("Web", "Secure web server", "443")], File.ReadAllLines(RulesFile));
        }

        [Fact]
        public void DisableDeletesOnlyTheNamedRule()
        {
            RunProgram("-task=enable", "-name=Web", "-ports=80", "-description=Web server");
            RunProgram("-task=enable", "-name=Database", "-ports=5432", "-description=PostgreSQL");

            Assert.Equal(0, RunProgram("-task=disable", "-name=Web").ExitCode);
            Assert.Equal([Rule("Database", "PostgreSQL", "5432")], File.ReadAllLines(RulesFile));
        }

        /// <summary>
        /// Each case makes one check fail: no arguments fails check 1, an unknown task check 2,
        /// disable without a name check 3, enable without ports check 4, and enable without a
        /// description check 5.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2, "-task=open", "-name=Web")]
        [InlineData(3, "-task=disable")]
        [InlineData(4, "-task=enable", "-name=Web", "-description=Web server")]
        [InlineData(5, "-task=enable", "-name=Web", "-ports=80")]
        public void WrongCommandLinePrintsUsageWithFailedCheck(int check, params string[] arguments)
        {
            (int exitCode, string output) = RunProgram(arguments);

            Assert.Equal(1, exitCode);
            Assert.Contains("SecurityManager -task=enable -ports=", output);
            Assert.Contains("Error at " + check, output);
            // A rejected command line must leave no rules file behind.
            Assert.False(File.Exists(RulesFile));
        }

        [Fact]
        [SupportedOSPlatform("linux")]
        public void WithoutAdministratorRightsSaysSoAndExits2()
        {
            string program = Directory.CreateDirectory(Path.Combine(folder, "program")).FullName;
            File.Copy(Exe, Path.Combine(program, "SecurityManager.exe"));
            // The 755 mode lets nobody read and run the copied program, and the 777 mode lets it
            // use the folder as its working directory.
            File.SetUnixFileMode(program, (UnixFileMode)Convert.ToInt32("755", 8));
            File.SetUnixFileMode(folder, (UnixFileMode)Convert.ToInt32("777", 8));

            (int exitCode, string output) = Run("runuser", "-u", "nobody", "--", "mono", Path.Combine(program, "SecurityManager.exe"),
                "-task=enable", "-name=Web", "-ports=80", "-description=Web server");

            // The unprivileged run fails with exit code 2, distinct from code 1 for bad arguments.
            Assert.Equal(2, exitCode);
            Assert.Contains("Administrator privileges required !", output);
            Assert.False(File.Exists(RulesFile));
        }
    }
}
