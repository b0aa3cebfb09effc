// Does Explorer's part for the Explorer extension LugExt, where there is no Explorer: signs in as the
// desktop program does, asks the four overlays about each path, builds LugExt's menu for the selection,
// prints it and clicks the named item. Message boxes are printed and answered Yes.
// Usage: ExplorerHost <server address> <port> <user> <password> <menu item or ""> <drive path>...
//        (a single path ending in '\' is a click on that folder's background)
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LugClient;
using LugExt;
using Microsoft.Win32;
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;

namespace ExplorerHost
{
    /// <summary>
    /// Main returns 0 on success, 1 on a failed mount, a missing path or an unknown menu item, and
    /// 2 on too few arguments.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Used both as the drive label of the mount and as the "process name" value under HKLM.
        /// </summary>
        const string AppName = "FilingBox SMB";

        [STAThread]
        static int Main(string[] args)
        {
            // At least six arguments are needed: four sign-in values, the menu item, and one or
            // more paths.
            if (args.Length < 6)
            {
                Console.Error.WriteLine("Usage: ExplorerHost <server address> <port> <user> <password> <menu item or \"\"> <drive path>...");
                return 2;
            }
            // Every argument from index 5 on is a path, e.g. ExplorerHost host 9000 u p "" Z:\a
            // Z:\b gives two paths.
            string[] paths = args.Skip(5).ToArray();
            // Under Mono, File.Exists is false for "Z:\..." paths that File.GetAttributes finds (MONO_IOMAP).
            Func<bool> exist = () => paths.All(p =>
            {
                // Only an IOException counts as missing (FileNotFoundException and
                // DirectoryNotFoundException are IOExceptions), and any other exception
                // propagates.
                try
                {
                    File.GetAttributes(p);
                    return true;
                }
                catch (IOException)
                {
                    return false;
                }
            });

            BridgeWrapper.reportCallbackFunc = (code, p1, p2) => Console.WriteLine("report {0} [{1}] [{2}]", code, p1, p2);
            // The requested letter is the first character of the first path, upper-cased, so
            // "z:\a" asks for Z.
            sbyte drive = BridgeWrapper.Mount(args[0], uint.Parse(args[1]), args[2], args[3], (sbyte)char.ToUpper(paths[0][0]), AppName, "1.7.4");
            // A positive return is the mounted letter, and zero or less is a failure code.
            if (drive <= 0)
            {
                Console.Error.WriteLine("Mount failed ({0}): {1}", drive, BridgeWrapper.GetLastError());
                return 1;
            }

            // What SigninWindow.xaml.cs writes after a mount.
            RegistryKey reg = Registry.CurrentUser.CreateSubKey(Common.RegKey);
            // The letter is stored as a one-character string, e.g. 90 becomes "Z".
            reg.SetValue("Mounted Drive", ((char)drive).ToString());
            reg.SetValue("Mount Type", "Lug");
            reg.SetValue("User ID", args[2]);
            RegistryKey hklm = Registry.LocalMachine.CreateSubKey(Common.RegKey);
            hklm.SetValue("Mounted Drive", ((char)drive).ToString());
            hklm.SetValue("User ID", args[2]);
            hklm.SetValue("process name", AppName);

            // Paths are checked only after the mount because they lie on the mounted drive.
            if (exist() == false)
            {
                Console.Error.WriteLine("No such file or folder on the drive");
                return 1;
            }

            // A single "Z:\docs\" is a background click, while "Z:\docs" selects that one folder.
            bool background = paths.Length == 1 && paths[0].EndsWith("\\");
            if (background == false)
            {
                // Overlays are asked only for a selection, and each one whose IsMemberOf is true
                // is printed by type name.
                SharpIconOverlayHandler[] overlays = { new LugExtOverlayIcon(), new LugExtOverlayIconLockedSecureDoc(), new LugExtOverlayIconSecureDoc(), new LugExtOverlayIconSecureDocAccessMode() };
                foreach (string path in paths)
                {
                    FILE_ATTRIBUTE attributes = (FILE_ATTRIBUTE)File.GetAttributes(path);
                    Console.WriteLine("{0}: overlays [{1}]", path, String.Join(", ", overlays.Where(o => o.IsMemberOf(path, attributes)).Select(o => o.GetType().Name)));
                }
            }

            var menu = new global::LugExt.LugExt();
            if (background)
            {
                // The folder loses its trailing backslashes and no items are selected, so
                // "Z:\docs\" becomes "Z:\docs".
                menu.Initialize(paths[0].TrimEnd('\\'), new string[0]);
            }
            else
            {
                menu.Initialize(null, paths);
            }
            ContextMenuStrip strip = menu.QueryContextMenu();
            Print(strip.Items, "");
            // An empty menu item ends the run after printing the menu.
            if (args[4].Length == 0)
            {
                return 0;
            }

            // Find searches depth first for exact text, and the first match wins.
            ToolStripItem item = Find(strip.Items, args[4]);
            if (item == null)
            {
                Console.Error.WriteLine("No menu item \"{0}\"", args[4]);
                return 1;
            }

            // A modal message box runs its own message loop, so this Forms timer still ticks on
            // this thread and answers open boxes every 200 ms.
            var timer = new Timer { Interval = 200 };
            timer.Tick += (sender, e) => AnswerMessageBoxes();
            timer.Start();
            Console.WriteLine("click: {0}", item.Text);
            item.PerformClick();
            // The menu is printed again only if every path still exists, so a delete or move ends
            // without it.
            if (exist())
            {
                Console.WriteLine("menu after the click:");
                Print(menu.QueryContextMenu().Items, "");
            }
            return 0;
        }

        static void Print(ToolStripItemCollection items, string indent)
        {
            foreach (ToolStripItem item in items)
            {
                // Separators print as "----", and each submenu level is indented four more spaces.
                Console.WriteLine(indent + (item is ToolStripSeparator ? "----" : item.Text));
                if (item is ToolStripMenuItem sub)
                {
                    Print(sub.DropDownItems, indent + "    ");
                }
            }
        }

        static ToolStripItem Find(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                // An item's own text is checked before its sub-items, and items that are not
                // ToolStripMenuItem have no sub-items to search.
                ToolStripItem found = item.Text == text ? item : item is ToolStripMenuItem sub ? Find(sub.DropDownItems, text) : null;
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        // Mono's message box is a form that keeps its text in msgbox_text; setting its DialogResult answers it.
        static void AnswerMessageBoxes()
        {
            // ToArray takes a copy first because answering a box can close it and change
            // Application.OpenForms while it is walked.
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
            {
                Console.WriteLine("message box: {0}", box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                // Every box gets Yes, whatever buttons it shows.
                box.DialogResult = DialogResult.Yes;
            }
        }
    }
}
