/*
 * Runs the Uninstall program under mono with two /u= arguments and one unrelated argument. It then
 * checks that the program exits with 0 and prints exactly one "/x" line per product code.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

public class UninstallTests
{
    // Needs the Windows Installer stand-in linked at /msiexec.exe (README).
    [Fact]
    public void StartsTheInstallerForEachUninstallArgument()
    {
        string exe = typeof(Uninstall.CustomActions).Assembly.Location;
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" \"/u={A}\" other \"/u={B}\"");
        info.UseShellExecute = false;
        info.RedirectStandardOutput = true;
        using (Process p = Process.Start(info))
        {
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            // Empty lines from the trailing newline are dropped, and sorting keeps the check
            // independent of output order.
            Assert.Equal(new[] { "/x {A}", "/x {B}" }, output.Split('\n').Where(l => l != "").OrderBy(l => l));
        }
    }
}
