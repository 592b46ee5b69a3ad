/*
 * Static helpers for the update client. They build the update-source configuration either from
 * Program.Args or from UpdateClient.cfg, append update results to UpdateClient.log, end running
 * processes by executable name, and check for the Administrators role. Every file name is
 * relative, so it resolves against the process's current directory, not the executable's folder.
 * EnClientCfg holds the source URL and main program name and is also the XML shape of
 * UpdateClient.cfg.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Text;
using System.Xml.Serialization;

namespace Evrinia.Update
{
    public static class ClientCommon
    {
        // 是否以管理员身份运行
        public static bool IsAdministrator()
        {
            // True only when the current Windows identity belongs to the built-in Administrators
            // role.
            WindowsPrincipal Principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return Principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        // 命令行: 参数1 更新源URL, 参数2(可选) 主程序文件名
        public static EnClientCfg GetClientCfgFromArgs()
        {
            // Null or empty args give null, so the caller can fall back to the saved file.
            if(Program.Args == null || Program.Args.Length == 0)
                return null;

            EnClientCfg Cfg = new EnClientCfg();
            // The first argument is taken as the URL with no checking, and MainProgramName stays
            // null when there is no second argument.
            Cfg.Url = Program.Args[0];
            if(Program.Args.Length > 1)
                Cfg.MainProgramName = Program.Args[1];
            return Cfg;
        }

        // 读取当前目录下的 UpdateClient.cfg, 不存在或无法读取时返回 null
        public static EnClientCfg LoadClientCfgFile()
        {
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(EnClientCfg));
                using (StreamReader reader = new StreamReader("UpdateClient.cfg", Encoding.UTF8))
                {
                    return Serializer.Deserialize(reader) as EnClientCfg;
                }
            }
            catch
            {
                // Every failure gives null, so a missing file and malformed XML look the same to
                // the caller.
                return null;
            }
        }

        // 在当前目录的 UpdateClient.log 追加本次更新记录
        public static void WriteUpdateLog(IList<EnFileDepict_View> items)
        {
            // Opened with append set to true, so each call adds one timestamp line plus one line
            // per item. An empty list still writes the timestamp.
            using (StreamWriter writer = new StreamWriter("UpdateClient.log", true, Encoding.UTF8))
            {
                writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                foreach(EnFileDepict_View item in items)
                    writer.WriteLine(item.ToString());
            }
        }

        // 结束指定程序的所有进程, 返回结束的进程数
        public static int KillAppExe(string exeFileName)
        {
            int KillCount = 0;
            // The lookup uses the name without its extension, so "Main.exe" matches processes
            // named "Main". WaitForExit makes each process end before it is counted, and an
            // exception from Kill stops the loop.
            foreach(Process Proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeFileName)))
            {
                Proc.Kill();
                Proc.WaitForExit();
                KillCount ++;
            }
            return KillCount;
        }
    }

    public class EnClientCfg
    {
        public string Url { get; set; }
        public string MainProgramName { get; set; }
    }
}
