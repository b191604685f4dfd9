/*
 * Downloads an update archive from the URL given to the constructor into a temporary directory,
 * shows progress on the form, then unpacks and applies it. Loading the form starts the download;
 * the completion handler unzips, then RunUpdate stops running client processes and either launches
 * the installer package found in the archive or reads an XML file list and copies, deletes or
 * creates each entry before starting the given executable. Errors from that chain are shown in a
 * message box, and the application exits afterwards either way. Only the four-argument constructor
 * sets the URL, paths and WebClient.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;

namespace LolBoxClassLibrary
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Its two event handlers carry the flow from download through installation.
        /// </summary>
        private WebClient client;
        private string URL;
        private string tmpPath;
        private string updateZipfile;
        /// <summary>
        /// RunUpdate checks for this name and the one below in tmpPath after extraction; the
        /// installer wins if both exist.
        /// </summary>
        private String applicationFile = "LolBoxSetup.msi";
        private String updateFilesXml = "updatefiles.xml";
        /// <summary>
        /// Filled by getUpdateFiles in document order and walked by doUpdate in that same order.
        /// </summary>
        private List<UpdateFileItem> UpdateFiles = new List<UpdateFileItem>();
        private string startupExeFile = "";
        /// <summary>
        /// tmpdir is joined to file names by plain concatenation, so it needs a trailing separator,
        /// e.g. "C:\tmp\" + "u.zip".
        /// </summary>
        public MainForm(string url, string tmpdir, string zipfile, string lolcef)
        {
            this.InitializeComponent();
            this.URL = url;
            this.tmpPath = tmpdir;
            this.updateZipfile = zipfile;
            this.startupExeFile = lolcef;
            MainForm.CheckForIllegalCrossThreadCalls = false;
            this.client = new WebClient();
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);
            client.Proxy = WebRequest.DefaultWebProxy;
            client.Proxy.Credentials = new NetworkCredential();
        }

        public MainForm()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Raised once the download ends, whether it succeeded or failed; rethrowing e.Error sends
        /// failures to the same message box.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (e.Error != null) throw e.Error;
                this.label_display.Text = "文件接收完成";
                this.UnZip();
                this.label_display.Text = "执行安装更新程序";
                this.RunUpdate();
            }
            catch (Exception ex) {
                MessageBox.Show("更新遇到问题！\r\n错误原因：" + ex.Message, "LOL宝库-错误");
            }
            // Exit runs whether or not the update succeeded.
            Application.Exit();
        }

        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            label_display.Text = string.Format("开始下载文件{0}-{1}%...",this.updateZipfile,e.ProgressPercentage);
            // ProgressPercentage runs 0–100, which matches the bar's default range since the
            // designer sets no Minimum or Maximum.
            this.progressBar1.Value = e.ProgressPercentage;
        }


        private void StartDownload()
        {
            label_display.Text = string.Format("开始下载文件{0}...", updateZipfile);
            // Returns at once; only errors raised here, such as a malformed URL, reach
            // startUpdate's catch.
            client.DownloadFileAsync(new Uri(this.URL), this.tmpPath + this.updateZipfile);
        }

        /// <summary>
        /// 解压文件
        /// </summary>
        private void UnZip()
        {
            FastZip fz = new FastZip();
            fz.CreateEmptyDirectories = true;
            // Overwrites existing files without a confirm callback, applies empty file and
            // directory filters, and restores entry timestamps.
            fz.ExtractZip(tmpPath+updateZipfile, tmpPath, FastZip.Overwrite.Always, null, "", "", true);
            // Reached only if extraction did not throw.
            File.Delete(tmpPath+updateZipfile);
        }

        /// <summary>
        /// 获取更新文件
        /// </summary>
        private void getUpdateFiles()
        {
            XmlDocument xmldoc = new XmlDocument();
            // With no resolver, external resources referenced by the XML are not loaded.
            xmldoc.XmlResolver = null;
            this.label_display.Text = "解析更新文件。";
            xmldoc.Load(this.tmpPath + this.updateFilesXml);
            XmlNode rootnode = xmldoc.DocumentElement;
            // Only direct children named "file" are read, e.g. name="a.dll" destDir="C:\App\"
            // type="update" copies tmpPath+"a.dll" to "C:\App\a.dll".
            foreach (XmlNode n in rootnode.ChildNodes) {
                if (n.Name == "file")
                {
                    string fn = ((XmlElement)n).GetAttribute("name");
                    string dp = ((XmlElement)n).GetAttribute("destDir");
                    string tp = ((XmlElement)n).GetAttribute("type");
                    UpdateFileItem uf = new UpdateFileItem(fn,dp,tp);
                    UpdateFiles.Add(uf);
                }
            
            }
        }

        /// <summary>
        /// 更新文件
        /// </summary>
        /// <returns></returns>
        private bool doUpdate()
        {
            // Types are compared case-sensitively, and unknown types fall through every branch and
            // are skipped like "pass".
            foreach (UpdateFileItem f in UpdateFiles)
            {
                if (f.Type == "pass") continue;

                if (f.Type == "create" || f.Type == "update") {
                    label_display.Text = string.Format("拷贝文件-{0}", f.FileName);
                    // An exception here stops the loop, and the remaining items are not applied.
                    File.Copy(this.tmpPath+f.FileName, f.DestPath+f.FileName,true);
                    continue;
                }

                if (f.Type == "delete")
                {
                    if(File.Exists(f.DestPath+f.FileName)){
                        label_display.Text = string.Format("删除文件-{0}", f.FileName);
                        File.Delete(f.DestPath + f.FileName);
                    }
                    continue;
                }

                if (f.Type == "create_dir")
                {
                    if (!Directory.Exists(f.DestPath + f.FileName))
                    {
                        label_display.Text = string.Format("新建目录-{0}", f.FileName);
                        Directory.CreateDirectory(f.DestPath + f.FileName);
                    }
                    continue;
                }

                if (f.Type == "delete_dir") { 
                    
                    if(Directory.Exists(f.DestPath + f.FileName))
                    {
                        label_display.Text = string.Format("删除目录-{0}", f.FileName);
                        // Recursive: removes the directory with all its contents.
                        Directory.Delete(f.DestPath+ f.FileName, true);
                    }
                    continue;
                }
            
            }

            // Failures surface as exceptions, so the result is always true.
            return true;
        }

        /// <summary>
        /// 运行更新
        /// </summary>
        private void RunUpdate()
        {
            Process[] pros = Process.GetProcesses();
            foreach(Process p in pros){
                try
                {
                    // Per-process errors, such as a process that has already exited, are swallowed
                    // so the scan continues.
                    if (p.ProcessName.ToLower().StartsWith("lolboxclient"))
                    {
                        label_display.Text = "关闭正在运行的盒子程序。";
                        p.Kill();
                    }
                }
                catch
                {
                }
            }
            if (File.Exists(tmpPath+"\\"+applicationFile))
            {
                MessageBox.Show("更新下载完毕，请根据向导完成版本更新！", "LOL宝库-提示");
                Process.Start(tmpPath + "\\" + applicationFile);
                return;
            }

            // Kill does not wait for the process to end; the pause sits between the kills and the
            // file operations.
            if (File.Exists(tmpPath + "\\" + updateFilesXml))
            {
                Thread.Sleep(3000);
                this.getUpdateFiles();
                this.doUpdate();
                //启动盒子程序
                Process.Start(this.startupExeFile);
                return;
            }

            MessageBox.Show("未找到可执行文件或更新配置文件！", "LOL宝库-错误");
        }

        protected override void WndProc(ref Message msg)
        {
            // Answering No returns before base.WndProc, so the message is dropped and the window
            // stays open.
            if (msg.Msg == 274 && (int)msg.WParam == 61536) // 这里拦截窗体右上角叉叉
            {
                if (MessageBox.Show("是否关闭自动跟新程序？", "LOL宝库-提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    this.Close();
                else
                    return;
            }

            base.WndProc(ref msg);
        }

        /// <summary>
        /// Covers only errors thrown while starting; later ones arrive through the completion
        /// handler.
        /// </summary>
        private void startUpdate()
        {
            try
            {
                this.StartDownload();
            }
            catch (Exception ex)
            {
                MessageBox.Show("更新遇到问题！\r\n错误原因：" + ex.Message, "LOL宝库-错误");
            }
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            this.startUpdate();
        }
    } //end class
}
