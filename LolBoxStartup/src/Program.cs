/*
 * Runs the launcher: it loads the config, installs a staged updater executable and resets the temp
 * folder. It then picks a server and compares the local and server versions. It launches the
 * client when up to date, or asks first and then starts the updater with quoted arguments. Any
 * exception ends in an error dialog.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Text;


namespace LolBoxStartup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            try
            {
                ClassBaseInfo.GetConfigInfo();

                //本地更新工具更新
                if (File.Exists(ClassBaseInfo.FileTmpDir + ClassBaseInfo.AutoUpdaterExeDir))
                {
                    // Must run before the temp folder is deleted below, or the staged copy would
                    // be lost.
                    File.Copy(ClassBaseInfo.FileTmpDir + ClassBaseInfo.AutoUpdaterExeDir, ClassBaseInfo.AutoUpdaterExeDir,true);
                }

                // The empty check keeps Delete from being called with an empty path.
                if (ClassBaseInfo.FileTmpDir != "" && Directory.Exists(ClassBaseInfo.FileTmpDir)) 
                {
                    Directory.Delete(ClassBaseInfo.FileTmpDir,true);
                }
               
                Directory.CreateDirectory(ClassBaseInfo.FileTmpDir);
                bool isAvailableServer = ClassBaseInfo.GetAvailableServer();
                if (!isAvailableServer)
                {
                    MessageBox.Show("无可用服务器，不能自动更新程序，其他功能也可能会受影响！", "LOL宝库-提示");
                }
                // With no server available, no file was downloaded, so this throws and the outer
                // catch shows the error.
                ClassBaseInfo.GetUpdaterConfigFileInfo();
                // Compares numerically by component, so "1.10" is newer than "1.9"; an empty or
                // malformed version string throws.
                if (new Version(ClassBaseInfo.AppVersion).CompareTo(new Version(ClassBaseInfo.ServerVersion)) >= 0)
                {
                    Process.Start(ClassBaseInfo.LOLBoxClientExeDir);
                }
                else
                {
                    DialogResult upd = MessageBox.Show("检查到服务器有版本更新，更新后方可正常启动程序，是否下载更新？", "LOL宝库-程序更新提醒", MessageBoxButtons.OKCancel); 
                    // Cancel or closing the dialog exits without starting either program.
                    if (upd != DialogResult.OK)
                    {
                        return;
                    }
                    Process.Start(ClassBaseInfo.AutoUpdaterExeDir, string.Format("{0} {1} {2} {3}", QuoteArgument(ClassBaseInfo.UpdaterRootURL + ClassBaseInfo.UpdaterDir + ClassBaseInfo.UpdateZipFile), QuoteArgument(ClassBaseInfo.FileTmpDir), QuoteArgument(ClassBaseInfo.UpdateZipFile), QuoteArgument(ClassBaseInfo.LOLBoxClientExeDir)));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("启动出错，盒子无法启动！" + Environment.NewLine + "错误信息：" + ex.Message, "LOL宝库-错误");
            }
        }

        /// <summary>
        /// Quotes for standard Windows argument parsing: backslashes are doubled only before a
        /// quote or the closing quote. For example a\"b becomes "a\\\"b", C:\tmp\ becomes
        /// "C:\tmp\\", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string arg)
        {
            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in arg ?? string.Empty)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                {
                    sb.Append('\\', backslashes * 2 + 1);
                }
                else
                {
                    sb.Append('\\', backslashes);
                }
                backslashes = 0;
                sb.Append(c);
            }
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
    }
}
