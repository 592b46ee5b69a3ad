// 更新源替身: 代替发布更新的 Web 服务器 (stand-in for the web server that publishes updates).
// 用法: mono UpdateServer.exe <目录> <前缀>, 例如 mono UpdateServer.exe /tmp/update http://127.0.0.1:8080/
// UpdateManifest.xml 在每次请求时由 <目录>/UpdateTemplate 下的文件和 <目录>/ExtensionRepair 下的 *.Data 文件生成.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Evrinia.Update.Stubs
{
    public static class UpdateServer
    {
        static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Console.WriteLine("更新源: " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        // 在 prefix 上提供 folder 中的更新, 直到 Listener 停止
        public static HttpListener Start(string folder, string prefix)
        {
            HttpListener Listener = new HttpListener();
            Listener.Prefixes.Add(prefix);
            Listener.Start();
            Thread Worker = new Thread(delegate()
            {
                while(Listener.IsListening)
                {
                    try
                    {
                        Answer(folder, Listener.GetContext());
                    }
                    catch
                    {}
                }
            });
            Worker.IsBackground = true;
            Worker.Start();
            return Listener;
        }

        static void Answer(string folder, HttpListenerContext context)
        {
            string Name = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string FileName = Path.Combine(folder, Name);
            byte[] Body = null;
            if(Name == "UpdateManifest.xml")
                Body = Encoding.UTF8.GetBytes(CommDefine.XmlSerializer(BuildManifest(folder)));
            else if((Name.StartsWith("UpdateTemplate/") || Name.StartsWith("ExtensionRepair/")) && File.Exists(FileName))
                Body = File.ReadAllBytes(FileName);

            if(Body == null)
                context.Response.StatusCode = 404;
            else
            {
                context.Response.ContentLength64 = Body.Length;
                context.Response.OutputStream.Write(Body, 0, Body.Length);
            }
            context.Response.Close();
        }

        static EnManifestFile BuildManifest(string folder)
        {
            EnManifestFile Manifest = new EnManifestFile();
            AddItems(Manifest, Path.Combine(folder, "UpdateTemplate"), "*", false);
            AddItems(Manifest, Path.Combine(folder, "ExtensionRepair"), "*.Data", true);
            return Manifest;
        }

        // FullName 为相对 root 的路径, ExtensionRepair 文件去掉 .Data
        static void AddItems(EnManifestFile manifest, string root, string pattern, bool isExtensionRepair)
        {
            if(!Directory.Exists(root))
                return;
            root = Path.GetFullPath(root);
            foreach(string FileName in Directory.GetFiles(root, pattern, SearchOption.AllDirectories))
            {
                EnFileDepict Item = CommDefine.BuildFileDepict(new FileInfo(FileName));
                Item.FullName = FileName.Substring(root.Length + 1);
                if(isExtensionRepair)
                    Item.FullName = Item.FullName.Substring(0, Item.FullName.Length - ".Data".Length);
                Item.IsExtensionRepair = isExtensionRepair;
                manifest.Items.Add(Item);
            }
        }
    }
}
