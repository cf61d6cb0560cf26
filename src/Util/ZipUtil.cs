/*
 * Compresses a folder and its subfolders into one zip archive with SharpZipLib's FastZip,
 * reporting progress through the caller's handler at a fixed interval, one second or a given span
 * in the second overload.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.IO;

namespace Revit2019.Util
{
    public class ZipUtil
    {
        /// <summary>
        /// 压缩文件夹
        /// </summary>
        public static void ZipFile(string inputPath, string zipFile, ICSharpCode.SharpZipLib.Core.ProgressHandler progressHandler)
        {
            // A missing source folder returns silently without creating the archive.
            if (!Directory.Exists(inputPath))
            {
                return;
            }
            var fastZip = new FastZip(new FastZipEvents
            {
                Progress = progressHandler,
                ProgressInterval = new TimeSpan(0, 0, 1)
            });
            // Empty folders such as planview/ are kept in the archive.
            fastZip.CreateEmptyDirectories = true;
            string ss = null;
            // Recursion is on and the file filter is null, so every file under inputPath is added.
            fastZip.CreateZip(zipFile, inputPath, true, ss);
        }
        /// <summary>
        /// 压缩文件进度
        /// </summary>
        public static void ZipFile(string inputPath, string zipFile, ICSharpCode.SharpZipLib.Core.ProgressHandler progressHandler, TimeSpan timeSpan)
        {
            if (!Directory.Exists(inputPath))
            {
                return;
            }
            // timeSpan sets how often progressHandler is called during compression.
            var fastZip = new FastZip(new FastZipEvents
            {
                Progress = progressHandler,
                ProgressInterval = timeSpan
            });
            fastZip.CreateEmptyDirectories = true;
            string ss = null;
            fastZip.CreateZip(zipFile, inputPath, true, ss);
        }
    }
}
