/*
 * Loads startup settings from a local XML file into shared static fields, then probes the
 * configured servers for an updater XML file. The first server that yields a non-empty download is
 * recorded in memory and written into the client config file. The downloaded file is then read for
 * the server's version and zip file name. The calls depend on this order: GetConfigInfo, then
 * GetAvailableServer, then GetUpdaterConfigFileInfo, because each reads fields the one before it
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace LolBoxStartup
{
    public static class ClassBaseInfo
    {
        /// <summary>
        /// Compared against ServerVersion as a System.Version, so it must parse as one, such as
        /// "1.2.0".
        /// </summary>
        public static string AppVersion = "";

        /// <summary>
        /// Stays empty unless some server passes the check in GetAvailableServer.
        /// </summary>
        public static string UpdaterRootURL = "";

        public static string UpdaterXml = "";
        public static string UpdaterDir = "";
        public static string FileTmpDir = "";

        public static string AppConfigPath = @".\AppConfig.xml";
        public static string ClientAppConfigPath = @".\ClientAppConfig.xml";

        public static string LOLBoxClientExeDir = "";

        public static string AutoUpdaterExeDir = "";

        public static string StarupExeDir = "";

        public static string ServerVersion = "";

        public static string UpdateZipFile = "";
        /// <summary>
        /// List order sets probing priority; GetConfigInfo appends without clearing, so a second
        /// call repeats every entry.
        /// </summary>
        public static List<string> Servers = new List<string>();

        /// <summary>
        /// Matches the root's child elements by exact, case-sensitive name and ignores any other
        /// elements; if a scalar element repeats, the last one wins.
        /// </summary>
        public static void GetConfigInfo()
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(AppConfigPath);
                XmlNode xNode = xDoc.DocumentElement;
                foreach (XmlNode xNodeChild in xNode.ChildNodes)
                {
                    if (xNodeChild.Name == "version")
                    {
                        AppVersion = xNodeChild.InnerText;
                    }
                    if (xNodeChild.Name == "updaterdir")
                    {
                        UpdaterDir = xNodeChild.InnerText;
                    }
                    if (xNodeChild.Name == "updaterxml")
                    {
                        UpdaterXml = xNodeChild.InnerText;
                    }
                    if (xNodeChild.Name == "FileTmpDir")
                    {
                        FileTmpDir = xNodeChild.InnerText;
                    }
                    if (xNodeChild.Name == "LOLBoxClientExeDir")
                    {
                        LOLBoxClientExeDir = xNodeChild.InnerText;
                    }

                    if (xNodeChild.Name == "AutoUpdaterExeDir")
                    {
                        AutoUpdaterExeDir = xNodeChild.InnerText;
                    }

                    if (xNodeChild.Name == "StarupExeDir")
                    {
                        StarupExeDir = xNodeChild.InnerText;
                    }

                    if (xNodeChild.Name == "servers")
                    {
                        foreach (XmlNode item1 in xNodeChild.ChildNodes)
                        {
                            if (item1.Name == "server")
                            {
                                Servers.Add(item1.InnerText);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // After the dialog and Exit request the method returns normally, so the caller
                // goes on with whatever fields were set before the failure.
                MessageBox.Show("加载本地文件错误，系统无法启动!" + Environment.NewLine + ex.Message, "LOL宝库-错误");
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Tries servers in list order and returns true at the first one whose download produces a
        /// non-empty file; exceptions from one server are swallowed and the next is tried; an empty
        /// list returns false.
        /// </summary>
        public static bool GetAvailableServer()
        {
            foreach (string item in Servers)
            {
                try
                {
                    // Every attempt writes to the same temp path, overwriting the previous
                    // attempt's file.
                    downloadUpdaterConfigFileFromRemoteServer(item);
                    if (File.Exists(FileTmpDir + UpdaterXml))
                    {
                        FileInfo fi = new FileInfo(FileTmpDir + UpdaterXml);
                        // A zero-length file counts as a failure, like a missing one.
                        if (fi.Length !=0)
                        {
                            setServerUrl(item);
                            return true;
                        }
                    }
                }
                catch
                { 
                }
            }
            return false;
        }

        /// <summary>
        /// Sets only the SkinNetServer and HomePage elements to the chosen URL, leaving the rest of
        /// the client config untouched, and saves the whole file once after the loop.
        /// </summary>
        private static void setServerUrl(string srvUrl)
        {
            UpdaterRootURL = srvUrl;
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(ClientAppConfigPath);
            XmlNode xNode = xDoc.DocumentElement;
            foreach (XmlNode item in xNode.ChildNodes)
            {
                if (item.Name == "SkinNetServer")
                {
                    item.InnerText = srvUrl;
                }
                if (item.Name == "HomePage")
                {
                    item.InnerText = srvUrl;
                }
            }
            xDoc.Save(ClientAppConfigPath);
        }

        private static void downloadUpdaterConfigFileFromRemoteServer(string url)
        {
            WebClient myWebClient = new WebClient();
            myWebClient.Proxy = WebRequest.DefaultWebProxy;
            myWebClient.Proxy.Credentials = new NetworkCredential();
            // Builds the address as server root, then UpdaterDir, then UpdaterXml; DownloadFile
            // throws on network or HTTP errors, which the caller catches.
            string serverPath = url + UpdaterDir + UpdaterXml;
            myWebClient.DownloadFile(new Uri(serverPath), FileTmpDir + UpdaterXml);
        }

        public static void GetUpdaterConfigFileInfo()
        {
            XmlDocument xDoc = new XmlDocument();
            // A null resolver stops Load from fetching external DTDs or entities referenced by the
            // downloaded file.
            xDoc.XmlResolver = null;
            // Throws if no server produced the file, because Main clears the temp folder
            // beforehand; the exception reaches the caller.
            xDoc.Load(FileTmpDir + UpdaterXml);
            XmlNode xNode = xDoc.DocumentElement;
            foreach (XmlNode item in xNode.ChildNodes)
            {
                if (item.Name == "version")
                {
                    ServerVersion = item.InnerText;
                }
                if (item.Name == "zipfile")
                {
                    UpdateZipFile = item.InnerText;
                }
            }
        }
    }
}
