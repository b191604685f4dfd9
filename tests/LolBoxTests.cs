/*
 * Runs the startup program and the updater end to end under mono, each test in its own copy of the
 * build folder with a python3 http.server on a free loopback port serving www/. The constructor
 * builds that folder and waits for the server, and Dispose stops the server and deletes the
 * folder. Helpers rewrite AppConfig.xml, publish updater.xml and an update.zip built from a pkg
 * folder, and launch the programs. A test counts the client as started once LolBoxClient.log
 * appears. Two tests call ClassBaseInfo in-process instead; its static settings outlive a single
 * test, so they reset what they read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using LolBoxStartup;
using Xunit;

namespace LolBox.Tests
{
    // Each test works in a copy of the build folder, with an update server on 127.0.0.1 serving www/ in it.
    public class LolBoxTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets a fresh folder named with a
        /// new GUID.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "lolbox-" + Guid.NewGuid().ToString("N"));
        private readonly string updateDir;
        private readonly string url;
        private readonly Process server;

        public LolBoxTests()
        {
            updateDir = P("www", "update");
            Directory.CreateDirectory(updateDir);
            Directory.CreateDirectory(P("tmp"));
            // Only top-level files of the build output are copied, not subfolders.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            int port = FreePort();
            url = "http://127.0.0.1:" + port + "/";
            // The relative --directory www resolves against WorkingDirectory, so the server's root
            // is dir/www and url + "update/updater.xml" maps to updateDir.
            ProcessStartInfo psi = new ProcessStartInfo("python3", "-m http.server " + port + " --bind 127.0.0.1 --directory www") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            server = Process.Start(psi);
            // stderr, where http.server logs requests, is drained asynchronously so a full pipe
            // cannot stall the server.
            server.BeginErrorReadLine();
            for (int i = 0; ; i++)
            {
                // Polls until the port accepts a connection, every 100 ms. When i reaches 100 the
                // filter fails and the SocketException escapes, failing the test after about 10 s.
                try { new TcpClient("127.0.0.1", port).Close(); break; }
                catch (SocketException) when (i < 100) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // The server is stopped and awaited before the folder is deleted, since it is serving
            // files from inside it.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Joins parts under the test folder, e.g. P("www", "update") gives dir/www/update.
        /// </summary>
        private string P(params string[] parts)
        {
            return Path.Combine(dir, Path.Combine(parts));
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick a free port. The listener is stopped at once, so nothing
            // listens there until the port is handed to the server, or used as a dead address.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Edits the AppConfig.xml copied from the build. It keeps every other setting and replaces
        /// the version and the whole server list, since RemoveAll drops the old server children.
        /// </summary>
        private void SetAppConfig(string version, params string[] servers)
        {
            XmlDocument x = new XmlDocument();
            x.Load(P("AppConfig.xml"));
            x.SelectSingleNode("/config/version").InnerText = version;
            XmlNode s = x.SelectSingleNode("/config/servers");
            s.RemoveAll();
            foreach (string srv in servers) s.AppendChild(x.CreateElement("server")).InnerText = srv;
            x.Save(P("AppConfig.xml"));
        }

        private void ServeVersion(string version)
        {
            // The zipfile entry names update.zip in the same folder, which RunUpdater fills.
            File.WriteAllText(Path.Combine(updateDir, "updater.xml"), "<updater><version>" + version + "</version><zipfile>update.zip</zipfile></updater>");
        }

        private Process Run(string exe, string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", exe + " " + args) { WorkingDirectory = dir, UseShellExecute = false };
            // MONO_IOMAP=all lets mono resolve the Windows-style backslash paths the programs use,
            // such as .\tmp\.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        private bool RunStartupToEnd(string appVersion, string serverVersion)
        {
            ServeVersion(serverVersion);
            SetAppConfig(appVersion, url);
            // Points the config at only the local server, then fails the test if startup has not
            // exited within 60 s.
            Assert.True(Run("LolBoxStartup.exe", "").WaitForExit(60000));
            return ClientStarted();
        }

        private Process RunUpdater(string updateFilesXml, params string[] files)
        {
            string pkg = P("pkg");
            Directory.CreateDirectory(pkg);
            if (updateFilesXml != null) File.WriteAllText(Path.Combine(pkg, "updatefiles.xml"), updateFilesXml);
            foreach (string f in files) File.WriteAllText(Path.Combine(pkg, f), "new");
            ZipFile.CreateFromDirectory(pkg, Path.Combine(updateDir, "update.zip"));
            // The doubled backslash before the closing quote makes the parsed argument .\tmp\ with
            // one trailing backslash. The four arguments are the zip URL, that temp folder,
            // update.zip and LolBoxClient.exe.
            return Run("AutoUpgrade.exe", "\"" + url + "update/update.zip\" \".\\tmp\\\\\" update.zip LolBoxClient.exe");
        }

        private bool ClientStarted()
        {
            // Waits up to 100 × 100 ms, about 10 s, for the log; false means the client never ran
            // in that time.
            for (int i = 0; i < 100 && !File.Exists(P("LolBoxClient.log")); i++) Thread.Sleep(100);
            return File.Exists(P("LolBoxClient.log"));
        }

        [Fact]
        public void GetConfigInfoTakesEverySetting()
        {
            SetAppConfig("2.5", "http://127.0.0.1:1/", "http://127.0.0.1:2/");
            ClassBaseInfo.AppConfigPath = P("AppConfig.xml");
            // Servers is static and survives earlier tests, so it is cleared. The assertion then
            // expects exactly the two configured entries; the other values come unchanged from the
            // copied AppConfig.xml.
            ClassBaseInfo.Servers.Clear();
            ClassBaseInfo.GetConfigInfo();
            Assert.Equal("2.5", ClassBaseInfo.AppVersion);
            Assert.Equal("update/", ClassBaseInfo.UpdaterDir);
            Assert.Equal("updater.xml", ClassBaseInfo.UpdaterXml);
            Assert.Equal(".\\tmp\\", ClassBaseInfo.FileTmpDir);
            Assert.Equal("LolBoxClient.exe", ClassBaseInfo.LOLBoxClientExeDir);
            Assert.Equal("AutoUpgrade.exe", ClassBaseInfo.AutoUpdaterExeDir);
            Assert.Equal("LolBoxStartup.exe", ClassBaseInfo.StarupExeDir);
            Assert.Equal(new[] { "http://127.0.0.1:1/", "http://127.0.0.1:2/" }, ClassBaseInfo.Servers);
        }

        [Fact]
        public void GetAvailableServerTakesFirstServerWithUpdaterXml()
        {
            string dead = "http://127.0.0.1:" + FreePort() + "/";
            Directory.CreateDirectory(P("www", "empty", "update"));
            // empty/update/updater.xml exists but has no content.
            File.WriteAllText(P("www", "empty", "update", "updater.xml"), "");
            ServeVersion("1.0.0");
            ClassBaseInfo.FileTmpDir = P("tmp") + "/";
            ClassBaseInfo.UpdaterDir = "update/";
            ClassBaseInfo.UpdaterXml = "updater.xml";
            ClassBaseInfo.ClientAppConfigPath = P("ClientAppConfig.xml");
            ClassBaseInfo.Servers.Clear();
            ClassBaseInfo.Servers.Add(dead);
            // With only a server nobody listens on, no server qualifies.
            Assert.False(ClassBaseInfo.GetAvailableServer());

            // The list is now dead, empty-file, working, dead. The working one must be chosen, so
            // a failing server and an empty updater.xml are both skipped.
            ClassBaseInfo.Servers.AddRange(new[] { url + "empty/", url, dead });
            Assert.True(ClassBaseInfo.GetAvailableServer());
            Assert.Equal(url, ClassBaseInfo.UpdaterRootURL);
            XmlDocument x = new XmlDocument();
            x.Load(P("ClientAppConfig.xml"));
            Assert.Equal(url, x.SelectSingleNode("/config/SkinNetServer").InnerText);
            Assert.Equal(url, x.SelectSingleNode("/config/HomePage").InnerText);
        }

        [Fact]
        public void StartupPutsNewUpdaterInPlaceAndEmptiesTmp()
        {
            // tmp holds a replacement updater and an empty update.zip before startup runs.
            File.WriteAllText(P("tmp", "AutoUpgrade.exe"), "new updater");
            File.WriteAllText(P("tmp", "update.zip"), "");
            RunStartupToEnd("1.0.0", "1.0.0");
            Assert.Equal("new updater", File.ReadAllText(P("AutoUpgrade.exe")));
            // Afterwards tmp must hold only the updater.xml fetched during the version check.
            Assert.Equal(new[] { P("tmp", "updater.xml") }, Directory.GetFiles(P("tmp")));
        }

        [Fact]
        public void StartupStartsClientWhenNotOlderThanServer()
        {
            Assert.True(RunStartupToEnd("1.0.0", "1.0.0"));
            // The log is deleted so the second check proves a new start.
            File.Delete(P("LolBoxClient.log"));
            // As strings "1.0.10" sorts before "1.0.9", so this passes only if the parts are
            // compared as numbers.
            Assert.True(RunStartupToEnd("1.0.10", "1.0.9"));
        }

        [Fact]
        public void UpdaterAppliesUpdateFilesAndStartsClient()
        {
            Directory.CreateDirectory(P("olddir"));
            File.WriteAllText(P("app.txt"), "old");
            File.WriteAllText(P("gone.txt"), "");
            // Each type is checked once: create_dir makes skins, create writes new.txt into it,
            // update overwrites app.txt, delete and delete_dir remove gone.txt and olddir, and
            // pass leaves kept.txt uncopied.
            Process p = RunUpdater("<files>" +
                "<file name=\"skins\" destDir=\".\\\" type=\"create_dir\" />" +
                "<file name=\"new.txt\" destDir=\".\\skins\\\" type=\"create\" />" +
                "<file name=\"app.txt\" destDir=\".\\\" type=\"update\" />" +
                "<file name=\"gone.txt\" destDir=\".\\\" type=\"delete\" />" +
                "<file name=\"olddir\" destDir=\".\\\" type=\"delete_dir\" />" +
                "<file name=\"kept.txt\" destDir=\".\\\" type=\"pass\" />" +
                "</files>", "new.txt", "app.txt", "kept.txt");
            Assert.True(p.WaitForExit(60000));
            Assert.False(File.Exists(P("tmp", "update.zip")));
            Assert.Equal("new", File.ReadAllText(P("skins", "new.txt")));
            Assert.Equal("new", File.ReadAllText(P("app.txt")));
            Assert.False(File.Exists(P("gone.txt")));
            Assert.False(Directory.Exists(P("olddir")));
            Assert.False(File.Exists(P("kept.txt")));
            Assert.True(ClientStarted());
        }

        [Fact]
        public void UpdaterWithoutUpdateFilesStopsAtErrorBox()
        {
            Process p = RunUpdater(null, "readme.txt");
            string title = "";
            for (int i = 0; i < 60 && title == ""; i++)
            {
                Thread.Sleep(500);
                // xdotool needs an X display; the search takes window names starting with LOL,
                // polled every 500 ms for up to 30 s.
                ProcessStartInfo psi = new ProcessStartInfo("xdotool", "search --name ^LOL getwindowname") { UseShellExecute = false, RedirectStandardOutput = true };
                title = Process.Start(psi).StandardOutput.ReadToEnd().Trim();
            }
            // Whether the updater still runs is recorded before the kill, showing it waits at the
            // box rather than exiting.
            bool running = !p.HasExited;
            p.Kill();
            Assert.Equal("LOL宝库-错误", title);
            Assert.True(running);
            // The zip was extracted into tmp and removed, yet the client must not start.
            Assert.True(File.Exists(P("tmp", "readme.txt")));
            Assert.False(File.Exists(P("tmp", "update.zip")));
            Assert.False(ClientStarted());
        }
    }
}
