/*
 * Checks a software install against an update server and then updates it. On load it picks the
 * update source from the command line, then the saved config, then a prompt. On show it downloads
 * UpdateManifest.xml and compares each listed file with the copy in the install folder by MD5 and
 * file version. The update button downloads changed files into UpdateClientTemp, backs up existing
 * files into UpdateClientBak, stops the main program, copies the new files over the old ones, and
 * rolls back on failure. Load must set Config first, then Shown fills UpdateFileList, and
 * OkBtn_Click depends on both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Evrinia.Update.Properties;

namespace Evrinia.Update
{
    public partial class MainFm : Form
    {
        public MainFm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Holds the source URL and the optional main program path. It is set in MainFm_Load and
        /// read by Shown, DownloadFile and OkBtn_Click, and stays null only when every source of
        /// config failed.
        /// </summary>
        EnClientCfg Config { get; set; }

        private void MainFm_Load(object sender, EventArgs e)
        {
            // Starts hidden; pressing F12 toggles it in MainFm_KeyDown.
            SourceUriLab.Visible = false;

            if (!ClientCommon.IsAdministrator())
                MessageBox.Show("自动更新程序必须以管理员身份运行，否则可能更新失败");

            // A config from the command line takes priority; when it has both a main program name
            // and a URL it is saved to UpdateClient.cfg, a relative path resolved against the
            // working directory and overwritten each time.
            this.Config = ClientCommon.GetClientCfgFromArgs();
            if(    this.Config != null 
                && !string.IsNullOrEmpty(this.Config.MainProgramName)
                && !string.IsNullOrEmpty(this.Config.Url)   )
            {
                string NewCfgStr = null;
                try
                {
                    NewCfgStr = CommDefine.XmlSerializer<EnClientCfg>(this.Config);
                    using (StreamWriter writer = new StreamWriter("UpdateClient.cfg", false, Encoding.UTF8))
                    {
                        writer.WriteLine(NewCfgStr);
                    }
                }
                catch
                {
                    // A failed save only warns; the in-memory Config is kept and the update still
                    // goes ahead.
                    MessageBox.Show("自动更新程序须更改被更新软件，当前更改文件失败，请以管理员身份运行并去除'以受限的访问运行此程序'前的勾");
                }
            }

            // Second fallback: the saved config, used only when the command line gave none.
            if(this.Config == null)
                this.Config = ClientCommon.LoadClientCfgFile();

            if(this.Config == null)
            {
                InputUrlFm Fm = new InputUrlFm();
                if(Fm.ShowDialog() == DialogResult.OK)
                {
                    // A config built from the dialog holds only Url, so MainProgramName is empty
                    // and the later kill and restart steps are skipped.
                    this.Config = new EnClientCfg();
                    this.Config.Url = Fm.Url;
                }
            }

            // Shown checks Config for null again, so nothing runs against a missing config after
            // this exit request.
            if(this.Config == null)
                Application.Exit();
            else
            {
                SourceUriLab.Text = "更新源: " + this.Config.Url;
                // Lets the label repaint before Shown blocks the UI thread with the manifest
                // download.
                Application.DoEvents();
            }
        
        }

        /// <summary>
        /// Holds one entry per manifest item, in manifest order, and is filled once by Shown.
        /// OkBtn_Click works only on clones, so the States stored here stay as Shown left them.
        /// </summary>
        IList<EnFileDepict_View> UpdateFileList { get; set; }

        private void MainFm_Shown(object sender, EventArgs e)
        {
            // 未取得更新源时 MainFm_Load 已退出程序
            if(this.Config == null)
                return;

            // 下载清单文件
            WebClient webClient = new WebClient();
            // Sends the current Windows user's credentials to the server, both for this manifest
            // request and, in Download, for each file.
            webClient.UseDefaultCredentials = true;
            string ManifestURL = this.Config.Url + @"/" + "UpdateManifest.xml";
            try
            {
                Application.DoEvents();
                // A synchronous call that blocks the UI thread until the download finishes or
                // throws.
                webClient.DownloadFile(ManifestURL, "UpdateManifest.xml");
            }
            catch(Exception error)
            {
                MessageBox.Show("在指定URL下载清单文件:" + ManifestURL + "失败，错误信息: " + error.Message, "下载更新清单", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Application.Exit();
                return;
            }
            finally
            {
                webClient.Dispose();
            }

            // 加载清单文件
            Application.DoEvents();
            // A null result ends the program with no message shown here.
            EnManifestFile ManifestFile = CommDefine.LoadManifestFile("UpdateManifest.xml");
            if(ManifestFile == null)
            {
                Application.Exit();
                return;
            }

            // 分析需要更新的文件清单
            FileInfo AssemblyFileInfo = new FileInfo(Application.ExecutablePath);
            // Manifest names are relative to the executable's folder, not to the working
            // directory.
            string CurDir = AssemblyFileInfo.DirectoryName;
            Application.DoEvents();
            this.UpdateFileList = new List<EnFileDepict_View>();
            int UpdateCount = 0;
            foreach ( EnFileDepict item in ManifestFile.Items )
            {
                // An entry that resolves outside the install folder is marked DownloadError and
                // counted. OK therefore stays enabled, but OkBtn_Click then stops before backing
                // up anything.
                if(!IsInsideFolder(CurDir, item.FullName))
                {
                    EnFileDepict_View OutsideValue = new EnFileDepict_View(item);
                    OutsideValue.State = UpdateState.DownloadError;
                    OutsideValue.ErrorInfo = "文件路径超出程序目录";
                    this.UpdateFileList.Add(OutsideValue);
                    UpdateCount ++;
                    continue;
                }

                string CurFullName = CurDir + @"\" + item.FullName;
                FileInfo CurFileInfo = new FileInfo(CurFullName);

                EnFileDepict_View Value = new EnFileDepict_View(item);

                if(!CurFileInfo.Exists)
                {
                    Value.State = UpdateState.WillBeDownload;
                    this.UpdateFileList.Add(Value);
                    UpdateCount ++;
                }
                else
                {
                    EnFileDepict CurFileDepict = CommDefine.BuildFileDepict(CurFileInfo);
                    // A file counts as unchanged only when both its MD5 and its file version
                    // match; if either differs it becomes WillBeUpdate.
                    if(item.MD5Str == CurFileDepict.MD5Str && item.FileVersion == CurFileDepict.FileVersion)
                    {
                        Value.State = UpdateState.IsSame;
                    }
                    else
                    {
                        Value.State = UpdateState.WillBeUpdate;
                        UpdateCount ++;
                    }
                    this.UpdateFileList.Add(Value);
                }
            }

            // Lists files that need work first and unchanged files after them, keeping manifest
            // order within each group. The clones are separate row objects from UpdateFileList.
            List<EnFileDepict_View> ViewItems = new List<EnFileDepict_View>();
            foreach(EnFileDepict_View item in UpdateFileList)
                if(item.State != UpdateState.IsSame)
                    ViewItems.Add(item.Clone());
            foreach(EnFileDepict_View item in UpdateFileList)
                if(item.State == UpdateState.IsSame)
                    ViewItems.Add(item.Clone());
            this.ManifestFileGrid.DataSource = ViewItems;

            // Counts WillBeDownload, WillBeUpdate and out-of-folder entries. At zero only OK is
            // disabled; the form stays open so the list can be viewed.
            if(UpdateCount == 0)
            {
                MessageBox.Show("您的程序已经是最新版本,无需要更新. ", "更新检查", MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.OkBtn.Enabled = false;
            }
        }

        private void CancelBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OkBtn_Click(object sender, EventArgs e)
        {
            // Rebuilds the same ordered list from fresh clones, so a repeated click starts from
            // Shown's states. Download reads the grid's DataSource, so the states it writes land
            // on SortedItems, and the checks below read them there.
            List<EnFileDepict_View> SortedItems = new List<EnFileDepict_View>();
            foreach(EnFileDepict_View item in UpdateFileList)
                if(item.State != UpdateState.IsSame)
                    SortedItems.Add(item.Clone());
            foreach(EnFileDepict_View item in UpdateFileList)
                if(item.State == UpdateState.IsSame)
                    SortedItems.Add(item.Clone());
            this.ManifestFileGrid.DataSource = SortedItems;

            // 创建附件临时文件夹
            FileInfo AssemblyFileInfo = new FileInfo(Application.ExecutablePath);
            string CurDir = AssemblyFileInfo.DirectoryName;
            // The temp folder sits under the executable's folder and is kept between runs;
            // DownloadFile reuses any file in it whose MD5 and version still match.
            string TempFolder = CurDir + @"\" + "UpdateClientTemp";
            if(!Directory.Exists(TempFolder))
            {
                try
                {
                    Directory.CreateDirectory(TempFolder);
                }
                catch(Exception error)
                {
                    MessageBox.Show("创建临时文件夹失败：UpdateClientTemp, 错误信息: " + error.Message, "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // 下载文件到临时文件夹
            Download(TempFolder);

            // Runs after Download, so the log receives the states it set.
            ClientCommon.WriteUpdateLog(SortedItems);

            // Every entry that is neither IsSame nor DownloadSuccess blocks the update. For
            // example, with three changed files and one DownloadError the count is 1, and the
            // method returns before any backup or overwrite, leaving the install untouched.
            int DownloadFileCount = 0;
            foreach(EnFileDepict_View item in SortedItems)
            {
                if(item.State != UpdateState.IsSame && item.State != UpdateState.DownloadSuccess)
                    DownloadFileCount ++;
            }
            if(DownloadFileCount > 0)
            {
                MessageBox.Show("下载文件失败，请联系软件供应商", "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Mirrors relative paths under UpdateClientBak; backups from earlier runs are
            // overwritten.
            string BackupFolder = CurDir + @"\" + "UpdateClientBak";
            if(!Directory.Exists(BackupFolder))
            {
                try
                {
                    Directory.CreateDirectory(BackupFolder);
                }
                catch(Exception error)
                {
                    MessageBox.Show("创建备份文件夹失败：UpdateClientBak, 错误信息: " + error.Message, "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            // Backs up every listed file that exists, unchanged ones included. New files get no
            // backup, and rollback uses that to choose between restoring and deleting. Any failure
            // here returns before a target file is touched.
            foreach (EnFileDepict_View item in SortedItems)
            {
                Application.DoEvents();

                string CurExeFileName = CurDir + @"\" + item.FullName;
                if(!File.Exists(CurExeFileName))
                    continue;

                string BackExeFileName = CurDir + @"\" + "UpdateClientBak" + @"\" + item.FullName;
                FileInfo BackFileInfo = new FileInfo(BackExeFileName);
                try
                {
                    if(!Directory.Exists(BackFileInfo.DirectoryName))
                        Directory.CreateDirectory(BackFileInfo.DirectoryName);
                    File.Copy(CurExeFileName, BackExeFileName, true);
                }
                catch (Exception error)
                {
                    MessageBox.Show("备份文件夹失败，错误信息: " + error.Message, "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // 杀掉需要更新的应用程序
            if(!string.IsNullOrEmpty(Config.MainProgramName))
            {
                // Only the file name is passed on, so "C:\App\Main.exe" becomes "Main.exe".
                FileInfo MainProgramFileInfo = new FileInfo(Config.MainProgramName);
                int KillCount = ClientCommon.KillAppExe(MainProgramFileInfo.Name);
                if(KillCount == 0)
                    MessageBox.Show("没有找到应用程序进程,如果当前应用程序正在运行,请手动关闭它.", "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Information);
                else
                {
                    // Gives the stopped processes time to release file locks before their files
                    // are overwritten.
                    Thread.Sleep(3000);
                    Application.DoEvents();
                }
            }

            // 拷贝附件到指定目录
            for (int iFile = 0; iFile < SortedItems.Count; iFile ++)
            {
                EnFileDepict_View ViewItem = SortedItems[iFile];
                // Unchanged files are skipped; every other entry is copied from the temp folder
                // over the installed file.
                if(ViewItem.State == UpdateState.IsSame) continue;

                string SourceFileName= TempFolder + @"\" + ViewItem.FullName;
                string TargetFileName= CurDir + @"\" + ViewItem.FullName;

                FileInfo TargetFileInfo = new FileInfo(TargetFileName);
                try
                {
                    if(!Directory.Exists(TargetFileInfo.DirectoryName))
                        Directory.CreateDirectory(TargetFileInfo.DirectoryName);
                    File.Copy(SourceFileName, TargetFileName, true);
                }
                catch(Exception error)
                {
                    // 回滚: 有备份的文件恢复备份, 新增的文件删除
                    string RollbackError = null;
                    // Walks back over the indices before the failing one. Each earlier file is
                    // restored from backup when a backup exists, otherwise it is deleted as a
                    // newly added file. For example, a failure at index 2 reverts index 1 and then
                    // index 0. Errors are collected instead of stopping, so every earlier file is
                    // still tried.
                    for(int iRollback = iFile - 1; iRollback >= 0; iRollback --)
                    {
                        EnFileDepict_View ViewItem_ = SortedItems[iRollback];

                        string SourceFileName_= CurDir + @"\" + "UpdateClientBak"
                            + @"\" + ViewItem_.FullName;
                        string TargetFileName_= CurDir + @"\" + ViewItem_.FullName;

                        try
                        {
                            if(File.Exists(SourceFileName_))
                                File.Copy(SourceFileName_, TargetFileName_, true);
                            else
                                File.Delete(TargetFileName_);
                        }
                        catch(Exception rollbackError)
                        {
                            // RollbackError starts null and string concatenation treats null as
                            // empty; once it is non-null, the message below reports a failed
                            // rollback.
                            RollbackError += " " + ViewItem_.FullName + ": " + rollbackError.Message;
                        }
                    }

                    MessageBox.Show("覆盖文件失败，" + (RollbackError == null ? "操作已回滚" : "回滚失败:" + RollbackError) + "，错误信息: " + error.Message, "文件操作", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }

            // 启用应用程序
            if(!string.IsNullOrEmpty(Config.MainProgramName) 
                && MessageBox.Show("更新完成,是否立即运行?", "更新提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information)
                == DialogResult.Yes)
            {
                // MainProgramName is passed as given; a relative name resolves against the working
                // directory.
                ProcessStartInfo ProcStartInfo = new ProcessStartInfo(Config.MainProgramName);
                Process.Start(ProcStartInfo);
            }

            this.Close();

        }

        /// <summary>
        /// Walks the grid's current DataSource, which OkBtn_Click has just set to SortedItems, and
        /// reuses one WebClient for every file. Refresh and DoEvents after each file keep the State
        /// column current while the UI thread is busy.
        /// </summary>
        private void Download(string tempFolder)
        {
            WebClient webClient = new WebClient();
            webClient.UseDefaultCredentials =true;

            List<EnFileDepict_View> SourceItems = this.ManifestFileGrid.DataSource as List<EnFileDepict_View>;
            foreach(EnFileDepict_View item in SourceItems)
            {
                if(item.State != UpdateState.IsSame)
                {
                    DownloadFile(tempFolder, webClient, item);
                    this.ManifestFileGrid.Refresh();
                    Application.DoEvents();
                }
            }
            webClient.Dispose();
        }

        /// <summary>
        /// Resolves both paths to full form and checks the target against the base path with a
        /// trailing backslash. With base "C:\App", "sub\a.dll" passes and "..\x.dll" fails. The
        /// trailing separator also keeps "C:\AppX\..." from matching "C:\App". Paths that
        /// GetFullPath rejects return false.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string fullName)
        {
            try
            {
                string BasePath = Path.GetFullPath(baseFolder.TrimEnd('\\') + @"\");
                string TargetPath = Path.GetFullPath(baseFolder + @"\" + fullName);
                return TargetPath.StartsWith(BasePath, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reports its outcome only through item.State and ErrorInfo. It checks the path against
        /// both the temp and install folders, reuses a matching cached file, otherwise creates
        /// folders and downloads. Download failures are caught here, not passed to the caller.
        /// </summary>
        private void DownloadFile(string tempFolder, WebClient webClient, EnFileDepict_View item)
        {
            string InstallDir = new FileInfo(Application.ExecutablePath).DirectoryName;
            if(!IsInsideFolder(tempFolder, item.FullName) || !IsInsideFolder(InstallDir, item.FullName))
            {
                item.State = UpdateState.DownloadError;
                item.ErrorInfo = "文件路径超出程序目录";
                return;
            }

            string DownloadedFileName = tempFolder + @"\" + item.FullName;

            FileInfo DownloadedFileInfo = new FileInfo(DownloadedFileName);
            if(DownloadedFileInfo.Exists)
            {
                EnFileDepict Value = CommDefine.BuildFileDepict(DownloadedFileInfo);
                // A cached file that doesn't match falls through and is downloaded again over
                // itself.
                if(item.Value.MD5Str == Value.MD5Str && item.Value.FileVersion == Value.FileVersion)
                {
                    item.State = UpdateState.DownloadSuccess;
                    return;
                }
            }
            else
            {
                if(!Directory.Exists(DownloadedFileInfo.DirectoryName))
                {
                    try
                    {
                        Directory.CreateDirectory(DownloadedFileInfo.DirectoryName);
                    }
                    catch (Exception error)
                    {
                        item.State = UpdateState.DownloadError;
                        item.ErrorInfo = error.Message + (error.InnerException == null ? null : " " + error.InnerException.Message);
                        return;
                    }
                }
            }

            string UrlStr = this.Config.Url + @"/";
            if(item.Value.IsExtensionRepair)
                UrlStr += "ExtensionRepair" + @"/" + item.FullName + ".Data";
            else
                UrlStr += "UpdateTemplate" + @"/" + item.FullName;

            // Shows "downloading" in the grid before the blocking call starts.
            item.State = UpdateState.AtDownload;
            ManifestFileGrid.Refresh();
            Application.DoEvents();
            try
            {
                webClient.DownloadFile(UrlStr, DownloadedFileName);
                item.State = UpdateState.DownloadSuccess;
            }
            catch(Exception error)
            {
                item.State = UpdateState.DownloadError;
                item.ErrorInfo = error.Message + (error.InnerException == null ? null : " " + error.InnerException.Message);
            }
        }

        /// <summary>
        /// Works because the designer sets KeyPreview, so the form sees F12 before the grid does.
        /// </summary>
        private void MainFm_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.KeyCode == Keys.F12)
                SourceUriLab.Visible = ! SourceUriLab.Visible;
        }
    }

    /// <summary>
    /// Keeps the command-line arguments in Args before the form is created, then runs MainFm on the
    /// STA thread that WinForms needs.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Args = args;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainFm());
        }

        public static string[] Args { get; set; }

    }

    /// <summary>
    /// Shown sets IsSame, WillBeDownload, WillBeUpdate or DownloadError; DownloadFile then moves an
    /// entry to AtDownload and on to DownloadSuccess or DownloadError.
    /// </summary>
    public enum UpdateState
    {
        IsSame,
        WillBeDownload,
        WillBeUpdate,
        AtDownload,
        DownloadSuccess,
        DownloadError,
    }

    /// <summary>
    /// A grid row: the public properties bind to columns through DataPropertyName. State and Value
    /// are internal, so they get no column.
    /// </summary>
    public class EnFileDepict_View
    {
        public EnFileDepict_View(EnFileDepict value)
        {
            Value = value;
        }

        internal EnFileDepict Value { get; set; }

        internal UpdateState State { get; set; }
        /// <summary>
        /// Returns null for a State value not listed in the switch.
        /// </summary>
        public string StateStr 
        { 
            get
            {
                switch(this.State)
                {
                case UpdateState.IsSame:
                    return "文件一致";
                case UpdateState.WillBeDownload:
                    return "需要下载";
                case UpdateState.WillBeUpdate:
                    return "需更新";
                case UpdateState.AtDownload:
                    return "下载中...";
                case UpdateState.DownloadSuccess:
                    return "已下载";
                case UpdateState.DownloadError:
                    return "下载失败";
                }
                return null;
            }
    
        }

        public string FullName { get{return Value.FullName;} }

        /// <summary>
        /// Formats with group separators in the current culture, so 1234567 becomes "1,234,567"
        /// under en-US; the designer right-aligns this column.
        /// </summary>
        public string Length {  get { return Value.Length.ToString("N0"); } }
        public string Version { get { return Value.FileVersion; } }
        public string ErrorInfo {get; set;} 

        /// <summary>
        /// Gives the state text, the file name, the MD5 in parentheses and then any error text.
        /// </summary>
        public override string ToString()
        {
            return this.StateStr
                + " " + this.FullName 
                + "(" + this.Value.MD5Str + ") " 
                + this.ErrorInfo
                ;
        }

        /// <summary>
        /// A shallow copy: the clone shares the same EnFileDepict Value but has its own State and
        /// ErrorInfo, so changing a clone leaves UpdateFileList as it was.
        /// </summary>
        public EnFileDepict_View Clone()
        {
            return this.MemberwiseClone() as EnFileDepict_View;
        }
    }
}
