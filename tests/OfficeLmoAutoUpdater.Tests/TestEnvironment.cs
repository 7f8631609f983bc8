/*
 * Fixtures for the tests. They write VersionData.xml, prepare and watch the downloaded installer,
 * serve that installer over HTTP on the loopback address, and keep a process named WINWORD
 * running. The installer is a shell script that records its arguments next to itself, so a test
 * can see whether it ran and with which command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Telbeno.Lmo.Common;
using Xunit;

// The tests share VersionData.xml, the downloads folder and the current folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OfficeLmoAutoUpdater.Tests
{
    /// <summary>
    /// The files the tests share with the program.
    /// </summary>
    public static class TestEnvironment
    {
        /// <summary>
        /// The folder and name match where VersionDataLoader puts a download whose URL ends in
        /// LmoSetup.sh.
        /// </summary>
        public static readonly string InstallerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ZalsaRen", "Downloads", "LmoSetup.sh");

        /// <summary>
        /// The file that the served installer writes its arguments to.
        /// </summary>
        public static readonly string InstallerRunPath = InstallerPath + ".ran";

        /// <summary>
        /// The versionupdate status "update" selects the second versionerror entry; the "current"
        /// entry is there so that selection by status is exercised.
        /// </summary>
        public static void WriteVersionData(string download64Url, string download32Url)
        {
            Directory.CreateDirectory(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath);
            File.WriteAllText(TelbenoConfiguration.TelbenoConfigurationInstance.TelbenoUserFolderPath + "VersionData.xml",
                "<versionconfig><versionupdate status=\"update\" /><versionupdatedata>" +
                "<versionerror status=\"current\"><download64Url>http://127.0.0.1/current64.exe</download64Url><download32Url>http://127.0.0.1/current32.exe</download32Url></versionerror>" +
                "<versionerror status=\"update\"><download64Url>" + download64Url + "</download64Url><download32Url>" + download32Url + "</download32Url></versionerror>" +
                "</versionupdatedata></versionconfig>");
        }

        /// <summary>
        /// Leaves an empty executable installer that the download overwrites, and moves to its folder, where Mono looks for it.
        /// </summary>
        public static void PrepareInstaller()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(InstallerPath));
            File.WriteAllText(InstallerPath, "");
            File.Delete(InstallerRunPath);
            // Without the execute bit the downloaded script could not be started as a process.
            Process.Start("chmod", "755 " + InstallerPath).WaitForExit();
            Environment.CurrentDirectory = Path.GetDirectoryName(InstallerPath);
        }

        /// <summary>
        /// Returns the arguments the installer ran with, or null when it has not run within the timeout.
        /// </summary>
        public static string WaitForInstallerRun(int timeoutMilliseconds)
        {
            // Polls every 100 ms; a 1000 ms timeout gives at most 10 sleeps.
            for (int waited = 0; waited < timeoutMilliseconds && !File.Exists(InstallerRunPath); waited += 100)
            {
                Thread.Sleep(100);
            }
            // The shell creates the file before echo writes into it, so this pause lets the
            // arguments land before reading.
            Thread.Sleep(100);
            // Trim drops the newline that echo appends.
            return File.Exists(InstallerRunPath) ? File.ReadAllText(InstallerRunPath).Trim() : null;
        }
    }

    /// <summary>
    /// Serves the installer at /LmoSetup.sh on 127.0.0.1 and answers 404 to any other path.
    /// </summary>
    public sealed class InstallerServer : IDisposable
    {
        /// <summary>
        /// $0 is the script's own path, so running it as InstallerPath writes InstallerRunPath.
        /// </summary>
        public const string Installer = "#!/bin/sh\necho \"$@\" > \"$0.ran\"\n";
        private readonly HttpListener m_Listener = new HttpListener();
        private readonly string m_Prefix;
        private int m_RequestCount;

        public InstallerServer()
        {
            // Port 0 lets the system choose a free port, which is released again for HttpListener
            // to bind.
            TcpListener portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            m_Prefix = "http://127.0.0.1:" + ((IPEndPoint)portFinder.LocalEndpoint).Port + "/";
            portFinder.Stop();
            m_Listener.Prefixes.Add(m_Prefix);
            m_Listener.Start();
            // A background thread does not keep the test process alive.
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public int RequestCount
        {
            get { return m_RequestCount; }
        }

        public string Url(string path)
        {
            return m_Prefix + path;
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext throws once Dispose closes the listener, which ends this loop.
                    context = m_Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                // Interlocked because RequestCount is read from the test thread.
                Interlocked.Increment(ref m_RequestCount);
                if (context.Request.Url.AbsolutePath == "/LmoSetup.sh")
                {
                    byte[] installer = Encoding.ASCII.GetBytes(Installer);
                    context.Response.OutputStream.Write(installer, 0, installer.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                // Close sends the response, with the body or the 404 status.
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            m_Listener.Close();
        }
    }

    /// <summary>
    /// A running process named WINWORD: a copy of sleep.
    /// </summary>
    public sealed class FakeWord : IDisposable
    {
        private readonly Process m_Process;

        public FakeWord()
        {
            // The process name comes from the executable's file name, so a copy named WINWORD
            // shows up as WINWORD.
            string word = Path.Combine(Path.GetTempPath(), "WINWORD");
            // Overwrite is allowed so repeated runs reuse the same file.
            File.Copy("/bin/sleep", word, true);
            // Sleeps 60 seconds, enough to cover the test; the file is started directly rather
            // than through the shell.
            m_Process = Process.Start(new ProcessStartInfo(word, "60") { UseShellExecute = false });
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the process is gone before the next status check.
            m_Process.Kill();
            m_Process.WaitForExit();
            m_Process.Dispose();
        }
    }
}
