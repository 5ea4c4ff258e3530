/*
 * Integration tests that launch the built ObtaLor.exe under mono with a single pipe-separated
 * command line, serve a zip package from a one-shot local HTTP listener, and then inspect the
 * destination folder. Each test gets its own temp root with a dest subfolder, which Dispose
 * deletes. RunUpdate puts the downloadFile, URL and destinationFolder prefix before the rest of
 * the command line. RunWithPostProcess uses a shell script as the post process and returns the
 * arguments it was started with. Serve starts its listener at once, so it is called before
 * RunUpdate.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Runs the built ObtaLor.exe as the main program does: a new mono process (MONO_IOMAP=all, the
// display that xvfb-run gives) on a pipe-separated command line, with the package served from 127.0.0.1.
public class UpdateRunTests : IDisposable
{
    /// <summary>
    /// Climbs five levels from the test output directory to the updater's Debug net48 build, so
    /// that build must exist before the tests run.
    /// </summary>
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "../../../../../src/valdabex-fiscal/ObtaLor/bin/Debug/net48/ObtaLor.exe"));

    readonly string root = Path.Combine(Path.GetTempPath(), "valdabex-" + Guid.NewGuid().ToString("N"));
    readonly string dest;

    public UpdateRunTests()
    {
        // The trailing slash lets both the command line and these tests append names directly,
        // e.g. dest + "Fiscal.dll".
        dest = Path.Combine(root, "dest") + "/";
        Directory.CreateDirectory(dest);
    }

    /// <summary>
    /// The recursive delete also removes backup, updates and args.txt created under root.
    /// </summary>
    public void Dispose() => Directory.Delete(root, true);

    [Fact]
    public void StartWithoutCommandLineExitsAndCreatesNoFolders()
    {
        RunObtaLor(null);

        // Without a command line there is no destinationFolder, so the check is that no folders
        // appear at the filesystem root.
        Assert.False(Directory.Exists("/updates"));
        Assert.False(Directory.Exists("/backup"));
    }

    [Fact]
    public void UpdateClosesTheProgramDownloadsBacksUpInstallsAndCleansUp()
    {
        Directory.CreateDirectory(dest + "data");
        Directory.CreateDirectory(dest + "ObtaLor");
        File.WriteAllText(dest + "Fiscal.dll", "old fiscal");
        File.WriteAllText(dest + "data/config.txt", "old config");
        File.WriteAllText(dest + "ObtaLor/ObtaLor.exe", "old updater");
        File.WriteAllText(dest + "ObtaLor/ObtaLor.exe.Updated", "left by the last update");
        Directory.CreateDirectory(dest + "backup");
        File.WriteAllText(dest + "backup/stale.txt", "stale");
        // A copy of sleep named ValdabexFiscal gives processToEnd a running process with that
        // name; 300 seconds keeps it alive until the updater closes it.
        File.Copy("/bin/sleep", dest + "ValdabexFiscal");
        using var running = Process.Start(dest + "ValdabexFiscal", "300");

        RunUpdate(Serve(("Fiscal.dll", "new fiscal"), ("data/config.txt", "new config"), ("ObtaLor/ObtaLor.exe", "new updater")),
            "|processToEnd|ValdabexFiscal|postProcess|" + dest + "ValdabexFiscal");

        Assert.True(running.WaitForExit(5000));
        Assert.Equal("new fiscal", File.ReadAllText(dest + "Fiscal.dll"));
        Assert.Equal("new config", File.ReadAllText(dest + "data/config.txt"));
        // The updater's own executable keeps its old content, and the new copy replaces the
        // leftover .Updated file.
        Assert.Equal("old updater", File.ReadAllText(dest + "ObtaLor/ObtaLor.exe"));
        Assert.Equal("new updater", File.ReadAllText(dest + "ObtaLor/ObtaLor.exe.Updated"));
        Assert.False(File.Exists(dest + "update.zip"));
        Assert.Equal("old fiscal", File.ReadAllText(dest + "backup/Fiscal.dll"));
        Assert.Equal("old config", File.ReadAllText(dest + "backup/data/config.txt"));
        Assert.Equal("old updater", File.ReadAllText(dest + "backup/ObtaLor/ObtaLor.exe"));
        Assert.False(File.Exists(dest + "backup/stale.txt"));
        // The updates folder must still exist but be emptied.
        Assert.Empty(Directory.GetFileSystemEntries(dest + "updates"));
    }

    [Fact]
    public void UpdateRestartsThePostProcessWithCommandsAndUpdatedFlags()
    {
        string args = RunWithPostProcess(Serve(("Fiscal.dll", "new fiscal"), ("ObtaLor/ObtaLor.exe", "new updater")));

        Assert.Contains("/first", args);
        Assert.Contains("/second", args);
        Assert.Contains("ValdabexFiscal Updated", args);
        Assert.Contains("ObtaLor Updated", args);
    }

    [Fact]
    public void FailedDownloadLeavesFilesAndBackupAndRestartsWithoutUpdatedFlags()
    {
        File.WriteAllText(dest + "Fiscal.dll", "old fiscal");
        Directory.CreateDirectory(dest + "backup");
        File.WriteAllText(dest + "backup/Fiscal.dll", "older fiscal");

        // FreePort returns a port that has no listener, so the download fails.
        string args = RunWithPostProcess("http://127.0.0.1:" + FreePort() + "/update.zip");

        Assert.Equal("old fiscal", File.ReadAllText(dest + "Fiscal.dll"));
        Assert.Equal("older fiscal", File.ReadAllText(dest + "backup/Fiscal.dll"));
        Assert.Contains("/first", args);
        Assert.DoesNotContain("Updated", args);
    }

    string RunWithPostProcess(string url)
    {
        string script = dest + "restart.sh", output = root + "/args.txt";
        // The script writes one argument per line to a .part file and then renames it, so the poll
        // below never reads a half-written file.
        File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" > " + output + ".part && mv " + output + ".part " + output + "\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);

        RunUpdate(url, "|processToEnd|restart|postProcess|" + script + "|command|first|command|second");

        // Waits up to 100 × 100 ms = 10 s for the restarted script, since ObtaLor may exit before
        // it runs.
        for (int i = 0; i < 100 && !File.Exists(output); i++) Thread.Sleep(100);
        return File.ReadAllText(output);
    }

    void RunUpdate(string url, string rest) =>
        RunObtaLor("|downloadFile|update.zip|URL|" + url + "|destinationFolder|" + dest + rest);

    static void RunObtaLor(string commandLine)
    {
        var start = new ProcessStartInfo("mono") { UseShellExecute = false, WorkingDirectory = Path.GetTempPath() };
        start.ArgumentList.Add(Exe);
        // ArgumentList passes the whole command line as one argument, so its spaces and pipes are
        // not split.
        if (commandLine != null) start.ArgumentList.Add(commandLine);
        start.Environment["MONO_IOMAP"] = "all";
        using var obtaLor = Process.Start(start);
        bool exited = obtaLor.WaitForExit(60000);
        // On timeout the whole process tree is killed, then the assert fails.
        if (!exited) obtaLor.Kill(true);
        Assert.True(exited, "ObtaLor did not close by itself");
    }

    static string Serve(params (string name, string text)[] entries)
    {
        var zip = new MemoryStream();
        // leaveOpen keeps the MemoryStream usable after the archive is disposed, which writes the
        // zip's central directory.
        using (var archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
            foreach (var (name, text) in entries)
                using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                    writer.Write(text);
        byte[] package = zip.ToArray();

        string url = "http://127.0.0.1:" + FreePort() + "/";
        var listener = new HttpListener();
        listener.Prefixes.Add(url);
        listener.Start();
        // Answers exactly one request and then closes the listener.
        listener.BeginGetContext(result => {
            var response = listener.EndGetContext(result).Response;
            response.ContentLength64 = package.Length;
            response.OutputStream.Write(package, 0, package.Length);
            response.Close();
            listener.Close();
        }, null);
        return url + "update.zip";
    }

    static int FreePort()
    {
        // Binding port 0 lets the OS choose a free port, which is released before its number is
        // returned.
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        return port;
    }
}
