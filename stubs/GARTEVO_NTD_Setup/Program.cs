// Stand-in for GARTEVO_NTD_Setup.exe, the no-touch-deployment updater (an installer) that Setup starts.
// It installs nothing: it appends the arguments it was given to the file named by NTD_STUB_RECORD (if set)
// and ends with the exit code given in NTD_STUB_EXIT_CODE (0 when unset).
using System;
using System.IO;

static class Program
{
    static int Main(string[] args)
    {
        var record = Environment.GetEnvironmentVariable("NTD_STUB_RECORD");
        if (!string.IsNullOrEmpty(record))
        {
            File.AppendAllText(record, string.Join(" ", args) + Environment.NewLine);
        }

        int exitCode;
        return int.TryParse(Environment.GetEnvironmentVariable("NTD_STUB_EXIT_CODE"), out exitCode) ? exitCode : 0;
    }
}
