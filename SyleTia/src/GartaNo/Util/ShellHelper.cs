/*
 * Opens a path in the Windows shell. OpenExplorer shows a folder, or for a file starts
 * explorer.exe with that file selected in its folder; OpenFile launches a file with its associated
 * program. Both log the request through NMLog.Info and strip double quotes from the path. Both
 * return false when the path's attributes cannot be read, which includes a path that does not
 * exist.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace GartaNo.Util
{
    public static class ShellHelper
    {
        [DllImport("Shell32.dll", EntryPoint = "ShellExecute", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr ShellExecute(IntPtr hwnd, string lpOperation, string lpFile, string lpParameters, string lpDirectory, int nShowCmd);

        public static bool OpenExplorer(string path)
        {
            NMLog.Info($"OpenExplorer {path}");
            string targetPath = path.Replace("\"", "");
            bool isDirectory = false;
            try {
                FileAttributes attr = File.GetAttributes(targetPath);
                if((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    isDirectory = true;
            } catch(Exception) {
                return false;
            }
            Process process = new Process();
            process.StartInfo.UseShellExecute = true;
            // A directory is opened directly through shell execute. For a file, explorer.exe is
            // started with /select and the quoted path, so the file is shown highlighted in its
            // folder.
            process.StartInfo.FileName = isDirectory ? targetPath : "explorer.exe";
            process.StartInfo.Arguments = (isDirectory) ? "" : string.Format("/select,\"{0}\"", targetPath);

            process.StartInfo.Verb = "open";
            bool ret = process.Start();
            // Dispose frees only this Process object; the started window keeps running.
            process.Dispose();

            // Returns whatever Process.Start reported.
            return ret;
        }

        public static bool OpenFile(string path)
        {
            NMLog.Info($"OpenFile {path}");
            string targetPath = path.Replace("\"", "");
            bool isDirectory = false;
            try {
                FileAttributes attr = File.GetAttributes(targetPath);
                if((attr & FileAttributes.Directory) == FileAttributes.Directory)
                    isDirectory = true;
            } catch(Exception) {
                return false;
            }
            // 폴더만 있으면 무시
            bool ret = false;
            // A directory gives false here. The path is quoted again because the quotes were
            // stripped above.
            if(!isDirectory &&
                File.Exists(targetPath)) {
                Process process = new Process();
                process.StartInfo.UseShellExecute = true;
                process.StartInfo.FileName = $"\"{targetPath}\"";
                process.StartInfo.Verb = "open";
                ret = process.Start();
                process.Dispose();
            }
            return ret;
        }
    }
}
