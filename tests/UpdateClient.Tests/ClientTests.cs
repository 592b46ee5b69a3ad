/*
 * xUnit tests that drive MainFm's private handlers and fields through reflection, because they are
 * not public. Each test instance makes a fresh temporary folder the current directory, since the
 * cfg, log and manifest files are all relative. Dispose restores the folder, clears the static
 * Program.Args and deletes the temporary tree. Parallel runs are disabled because the current
 * directory and Program.Args are shared by the whole process. The download test serves a source
 * tree over local HTTP through UpdateServer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Evrinia.Update.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Evrinia.Update.Tests
{
    // 每个测试在自己的临时目录中运行 (当前目录即临时目录)
    public class ClientTests : IDisposable
    {
        /// <summary>
        /// Captured when the instance is built, so that Dispose can restore it.
        /// </summary>
        readonly string OldDir = Environment.CurrentDirectory;
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, which makes each instance's folder
        /// unique.
        /// </summary>
        readonly string TempDir = Path.Combine(Path.GetTempPath(), "UpdateClientTests-" + Guid.NewGuid().ToString("N"));

        public ClientTests()
        {
            Directory.CreateDirectory(TempDir);
            Environment.CurrentDirectory = TempDir;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = OldDir;
            Program.Args = null;
            // The delete is recursive and throws if any file inside is still held open.
            Directory.Delete(TempDir, true);
        }

        /// <summary>
        /// Finds a private instance method by name and invokes it. A wrong name makes GetMethod
        /// return null, which then fails here, and exceptions thrown inside arrive wrapped in
        /// TargetInvocationException.
        /// </summary>
        static object Call(object target, string name, params object[] args)
        {
            return target.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
        }

        static T Get<T>(object target, string name)
        {
            // Takes the first private instance member with that name and reads it as either a
            // field or a property; a missing name throws on the index.
            MemberInfo Member = target.GetType().GetMember(name, BindingFlags.Instance | BindingFlags.NonPublic)[0];
            return (T)(Member is FieldInfo ? ((FieldInfo)Member).GetValue(target) : ((PropertyInfo)Member).GetValue(target));
        }

        /// <summary>
        /// Program.Args is set before construction so the load handler sees it, and the handler is
        /// invoked directly without ever showing the form.
        /// </summary>
        static MainFm LoadedMainFm(params string[] args)
        {
            Program.Args = args;
            MainFm Fm = new MainFm();
            Call(Fm, "MainFm_Load", Fm, EventArgs.Empty);
            return Fm;
        }

        [Fact]
        public void ArgsWithMainProgramAreSaved_UrlOnlyIsUsedNotSaved()
        {
            // A URL plus main program name is saved to UpdateClient.cfg, while a URL alone is used
            // in memory only.
            LoadedMainFm("http://127.0.0.1:1/src", "Main.exe");
            EnClientCfg Saved = ClientCommon.LoadClientCfgFile();
            Assert.Equal("http://127.0.0.1:1/src", Saved.Url);
            Assert.Equal("Main.exe", Saved.MainProgramName);

            // Removing the file first lets the later check prove that the URL-only run did not
            // write one.
            File.Delete("UpdateClient.cfg");
            MainFm Fm = LoadedMainFm("http://127.0.0.1:1/other");
            Assert.Equal("http://127.0.0.1:1/other", Get<EnClientCfg>(Fm, "Config").Url);
            Assert.False(File.Exists("UpdateClient.cfg"));
        }

        [Fact]
        public void NoArgsUsesSavedCfg()
        {
            File.WriteAllText("UpdateClient.cfg", CommDefine.XmlSerializer(new EnClientCfg { Url = "http://127.0.0.1:1/saved", MainProgramName = "Main.exe" }));
            MainFm Fm = LoadedMainFm();
            Assert.Equal("更新源: http://127.0.0.1:1/saved", Get<Label>(Fm, "SourceUriLab").Text);
        }

        [Fact]
        public void NoCfgAsksForUrl()
        {
            // A Forms timer ticks only from a running message loop, which here is the loop of the
            // URL dialog that Load keeps open.
            Timer Answer = new Timer { Interval = 100 };
            Answer.Tick += delegate
            {
                foreach(Form Open in Application.OpenForms)
                    if(Open is InputUrlFm)
                    {
                        // 确定 未关闭对话框时不再等待
                        if(Open.Controls["UrlTxt"].Text != "")
                            Open.Close();
                        Open.Controls["UrlTxt"].Text = "http://127.0.0.1:1/typed";
                        ((Button)Open.Controls["OkBtn"]).PerformClick();
                        // Returning right away avoids enumerating OpenForms further after Close
                        // may have changed it.
                        return;
                    }
            };
            Answer.Start();
            MainFm Fm = LoadedMainFm();
            // Stopped once Load returns, so that it cannot act on later forms.
            Answer.Stop();
            Assert.Equal("http://127.0.0.1:1/typed", Get<EnClientCfg>(Fm, "Config").Url);
        }

        [Fact]
        public void ShownWithoutUrlDoesNothing()
        {
            // 取消输入时 Load 已调用 Application.Exit, Shown 不得再访问配置
            MainFm Fm = new MainFm();
            Call(Fm, "MainFm_Shown", Fm, EventArgs.Empty);
            Assert.False(File.Exists("UpdateManifest.xml"));
        }

        [Fact]
        public void ShownListsSourceFilesAndDownloadFetchesThem()
        {
            string Source = Path.Combine(TempDir, "source");
            // Three source files: one in a subfolder, one deleted later, and one stored as
            // upd-r.txt.Data under ExtensionRepair, which should be listed as upd-r.txt.
            Directory.CreateDirectory(Path.Combine(Source, "UpdateTemplate", "sub"));
            Directory.CreateDirectory(Path.Combine(Source, "ExtensionRepair"));
            File.WriteAllText(Path.Combine(Source, "UpdateTemplate", "sub", "upd-a.txt"), "a");
            File.WriteAllText(Path.Combine(Source, "UpdateTemplate", "upd-gone.txt"), "g");
            File.WriteAllText(Path.Combine(Source, "ExtensionRepair", "upd-r.txt.Data"), "r");

            // Binding to port 0 makes the system pick a free port, which is released again for
            // HttpListener, so another process could take it in between.
            TcpListener Probe = new TcpListener(IPAddress.Loopback, 0);
            Probe.Start();
            string Url = "http://127.0.0.1:" + ((IPEndPoint)Probe.LocalEndpoint).Port;
            Probe.Stop();
            HttpListener Listener = UpdateServer.Start(Source, Url + "/");
            try
            {
                MainFm Fm = LoadedMainFm(Url);
                Call(Fm, "MainFm_Shown", Fm, EventArgs.Empty);
                Dictionary<string, EnFileDepict_View> Items = new Dictionary<string, EnFileDepict_View>();
                foreach(EnFileDepict_View item in (List<EnFileDepict_View>)Get<DataGridView>(Fm, "ManifestFileGrid").DataSource)
                {
                    Assert.Equal("需要下载", item.StateStr);
                    Items.Add(item.FullName, item);
                }
                // The three entries are sub/upd-a.txt, upd-gone.txt and upd-r.txt.
                Assert.Equal(3, Items.Count);

                // Deleting this file after the listing makes its download fail with 404 while the
                // others still succeed.
                File.Delete(Path.Combine(Source, "UpdateTemplate", "upd-gone.txt"));
                string Temp = Path.Combine(TempDir, "UpdateClientTemp");
                Call(Fm, "Download", Temp);
                // The key is built with Path.Combine so the separator matches the platform's.
                Assert.Equal("已下载", Items[Path.Combine("sub", "upd-a.txt")].StateStr);
                Assert.Equal("a", File.ReadAllText(Path.Combine(Temp, "sub", "upd-a.txt")));
                Assert.Equal("已下载", Items["upd-r.txt"].StateStr);
                Assert.Equal("r", File.ReadAllText(Path.Combine(Temp, "upd-r.txt")));
                Assert.Equal("下载失败", Items["upd-gone.txt"].StateStr);
            }
            finally
            {
                // Stopping the listener in finally ends the serving loop even when an assertion
                // fails.
                Listener.Stop();
            }
        }

        [Fact]
        public void OutsideFolderIsRefused()
        {
            MethodInfo IsInsideFolder = typeof(MainFm).GetMethod("IsInsideFolder", BindingFlags.Static | BindingFlags.NonPublic);
            // "sub/a.txt" stays inside, and the backslash path climbs out of the folder. The third
            // path is a sibling folder whose name starts with TempDir's own name, so a plain
            // string-prefix test would wrongly accept it.
            Assert.True((bool)IsInsideFolder.Invoke(null, new object[] { TempDir, "sub/a.txt" }));
            Assert.False((bool)IsInsideFolder.Invoke(null, new object[] { TempDir, @"..\a.txt" }));
            Assert.False((bool)IsInsideFolder.Invoke(null, new object[] { TempDir, "../" + Path.GetFileName(TempDir) + "x/a.txt" }));
        }

        [Fact]
        public void BrokenOrMissingCfgIsNull()
        {
            // The fresh temporary folder has no cfg file, and truncated XML must also give null.
            Assert.Null(ClientCommon.LoadClientCfgFile());
            File.WriteAllText("UpdateClient.cfg", "<EnClientCfg><Url>");
            Assert.Null(ClientCommon.LoadClientCfgFile());
        }

        [Fact]
        public void FileDepictFollowsContent()
        {
            File.WriteAllText("a.bin", "abc");
            File.WriteAllText("b.bin", "abc");
            EnFileDepict A = CommDefine.BuildFileDepict(new FileInfo("a.bin"));
            Assert.Equal("a.bin", A.FullName);
            Assert.Equal(3, A.Length);
            // The known MD5 of "abc". The case is normalised so the check does not depend on how
            // the hex is written.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", A.MD5Str.ToUpperInvariant());
            Assert.Equal(A.MD5Str, CommDefine.BuildFileDepict(new FileInfo("b.bin")).MD5Str);
            File.WriteAllText("b.bin", "abd");
            Assert.NotEqual(A.MD5Str, CommDefine.BuildFileDepict(new FileInfo("b.bin")).MD5Str);
        }

        [Fact]
        public void UpdateLogIsAppended()
        {
            EnFileDepict_View Item = new EnFileDepict_View(new EnFileDepict { FullName = "a.dll", MD5Str = "AB" });
            Item.State = UpdateState.DownloadError;
            Item.ErrorInfo = "404";
            ClientCommon.WriteUpdateLog(new[] { Item });
            ClientCommon.WriteUpdateLog(new[] { Item });
            string[] Lines = File.ReadAllLines("UpdateClient.log");
            // Each call writes a timestamp and one item line, so two calls give four lines with
            // the item at indexes 1 and 3.
            Assert.Equal(4, Lines.Length);
            Assert.Equal("下载失败 a.dll(AB) 404", Lines[1]);
            Assert.Equal(Lines[1], Lines[3]);
        }

        [Fact]
        public void KillAppExeStopsProcessesByName()
        {
            // A random name means no other process can match. Copying /bin/sleep ties the test to
            // Unix-like hosts.
            string Name = "slp" + Guid.NewGuid().ToString("N").Substring(0, 10);
            File.Copy("/bin/sleep", Name);
            Process Proc = Process.Start(Path.Combine(TempDir, Name), "60");
            try
            {
                // The ".exe" suffix is passed to show that KillAppExe strips it before matching;
                // the second call finds nothing left.
                Assert.Equal(1, ClientCommon.KillAppExe(Name + ".exe"));
                Assert.True(Proc.WaitForExit(5000));
                Assert.Equal(0, ClientCommon.KillAppExe(Name + ".exe"));
            }
            finally
            {
                // Cleanup for when the kill did not end the process.
                if(!Proc.HasExited)
                    Proc.Kill();
            }
        }
    }
}
