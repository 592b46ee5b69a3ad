/*
 * Shared XML and file-description helpers. XmlSerializer turns any object into indented UTF-8 XML
 * text. LoadManifestFile reads an EnManifestFile back from disk and reports a failure in a dialog.
 * BuildFileDepict describes a file on disk by its name, size, file version and MD5, and these
 * descriptions fill EnManifestFile.Items.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;

namespace Evrinia.Update
{
    public static class CommDefine
    {
        // 对象序列化为 XML 文本 (声明为 utf-8)
        public static string XmlSerializer<T>(T value)
        {
            XmlWriterSettings Settings = new XmlWriterSettings();
            Settings.Indent = true;
            // Passing false leaves out the byte-order mark, so the returned string does not start
            // with one.
            Settings.Encoding = new UTF8Encoding(false);
            using (MemoryStream Stream = new MemoryStream())
            {
                // The writer is disposed before ToArray so that all output is flushed into the
                // stream.
                using (XmlWriter writer = XmlWriter.Create(Stream, Settings))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, value);
                }
                return Encoding.UTF8.GetString(Stream.ToArray());
            }
        }

        // 加载清单文件, 失败时提示原因并返回 null
        public static EnManifestFile LoadManifestFile(string fileName)
        {
            try
            {
                XmlSerializer Serializer = new XmlSerializer(typeof(EnManifestFile));
                using (FileStream Stream = File.OpenRead(fileName))
                {
                    return Serializer.Deserialize(Stream) as EnManifestFile;
                }
            }
            catch(Exception error)
            {
                // The error goes to a modal message box before the method returns null, so callers
                // must check for null, and the method needs an interactive desktop.
                MessageBox.Show("加载清单文件:" + fileName + "失败，错误信息: " + error.Message, "加载更新清单", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }
        }

        // 生成文件描述: 文件名, 大小, 文件版本, MD5
        public static EnFileDepict BuildFileDepict(FileInfo fileInfo)
        {
            EnFileDepict Value = new EnFileDepict();
            // Only the bare file name is stored, so a caller that needs a path relative to some
            // folder must set FullName itself.
            Value.FullName = fileInfo.Name;
            Value.Length = fileInfo.Length;
            // May be null for files that carry no version resource.
            Value.FileVersion = FileVersionInfo.GetVersionInfo(fileInfo.FullName).FileVersion;
            using (MD5 Md5 = MD5.Create())
            using (FileStream Stream = fileInfo.OpenRead())
            {
                // The MD5 covers the whole content. BitConverter gives pairs like "90-01-50", and
                // removing the dashes leaves 32 uppercase hex digits, e.g. "abc" gives
                // 900150983CD24FB0D6963F7D28E17F72.
                Value.MD5Str = BitConverter.ToString(Md5.ComputeHash(Stream)).Replace("-", "");
            }
            return Value;
        }
    }

    // 更新清单 UpdateManifest.xml
    public class EnManifestFile
    {
        public EnManifestFile()
        {
            // Items is never null after construction, so a manifest with no entries can still be
            // enumerated.
            Items = new List<EnFileDepict>();
        }

        public List<EnFileDepict> Items { get; set; }
    }

    public class EnFileDepict
    {
        // 相对程序目录的路径
        public string FullName { get; set; }
        /// <summary>
        /// Size in bytes.
        /// </summary>
        public long Length { get; set; }
        public string FileVersion { get; set; }
        /// <summary>
        /// MD5 of the content as uppercase hex with no separators.
        /// </summary>
        public string MD5Str { get; set; }
        // 更新源以 ExtensionRepair/<FullName>.Data 存放此文件
        public bool IsExtensionRepair { get; set; }
    }
}
