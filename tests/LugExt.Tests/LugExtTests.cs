/*
 * Tests the shell extension's context menu and icon overlay handlers against an in-process server.
 * ExtFixture sets up server state as alice and bob (locks, secure documents, access modes, deleted
 * files), mounts Z: for alice through the bridge and writes registry values; every test in the
 * class shares that one fixture. Menu tests build a fresh extension, call Initialize and then
 * QueryContextMenu, and compare the item texts. Click tests also answer any message box, then
 * check server state through Do as bob. Parallel runs are off because the tests share the
 * clipboard, registry, current directory and static report callback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LugClient;
using LugExt;
using LugServer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LugExt.Tests
{
    /// <summary>
    /// The Lug server stand-in in-process, alice signed in through the bridge on drive Z: (a folder in the
    /// current directory) and the registry values the desktop program writes; bob works on the server directly.
    /// </summary>
    public class ExtFixture : IDisposable
    {
        public readonly Server Server;
        /// <summary>
        /// The server-side files directory: a path on Z: names the file at the same relative path
        /// under Root, so Z:\dir\cut.txt is Root\dir\cut.txt.
        /// </summary>
        public readonly string Root;

        public ExtFixture()
        {
            // A fresh directory for each run keeps registry values, accounts and files from
            // earlier runs out.
            string dir = Path.Combine(Path.GetTempPath(), "lugext-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));   // this run's own HKLM (Mono's is machine-wide)
            Root = Path.Combine(dir, "files");
            Directory.CreateDirectory(Path.Combine(Root, "dir"));
            // Each file's content is its own name. gone.txt and gone2.txt are deleted below so
            // that each trash test has a file of its own.
            foreach (string name in new[] { "plain.txt", "other.txt", "secret.txt", "gone.txt", "gone2.txt", "lockme.txt", "ov-secure.txt", "ov-access.txt", "ov-access-mine.txt" })
            {
                File.WriteAllText(Path.Combine(Root, name), name);
            }
            // Two accounts: alice with password a, who is mounted below, and bob with password b.
            File.WriteAllText(Path.Combine(dir, "accounts.json"), "{\"Accounts\":[{\"ID\":\"alice\",\"Name\":\"Alice\",\"Password\":\"a\"},{\"ID\":\"bob\",\"Name\":\"Bob\",\"Password\":\"b\"}]}");
            // Port 0 is given here; the bridge mount reads the actual port from Server.Port after
            // Start.
            Server = new Server("127.0.0.1", 0, Root);
            Server.Start();

            // bob holds the locks on other.txt and on secret.txt, which is also a secure document,
            // so alice's menus for both show Locked by Bob.
            Do("bob", "Lock", new { path = "\\other.txt" });
            Do("bob", "SetSecureDoc", new { path = "\\secret.txt", level = 1, extra = "{}" });
            Do("bob", "Lock", new { path = "\\secret.txt" });
            // Three secure documents of alice's for the overlay rules: ov-secure.txt stays plainly
            // secure, ov-access.txt enters access mode, and ov-access-mine.txt enters access mode
            // and is also locked by her.
            foreach (string name in new[] { "\\ov-secure.txt", "\\ov-access.txt", "\\ov-access-mine.txt" })
            {
                Do("alice", "SetSecureDoc", new { path = name, level = 1, extra = "{}" });
            }
            Do("alice", "StartSecureDocAccessMode", new { path = "\\ov-access.txt", password = "", access_type = Common.SECUREDOCUMENTACCESSTYPE_EDITABLE });
            Do("alice", "StartSecureDocAccessMode", new { path = "\\ov-access-mine.txt", password = "", access_type = Common.SECUREDOCUMENTACCESSTYPE_EDITABLE });
            Do("alice", "Lock", new { path = "\\ov-access-mine.txt" });
            // The delete runs in the background, so the loop polls every 50 ms until finish_code
            // is no longer the running value. The tests then find the two files under .trash\1 and
            // .trash\2.
            Do("alice", "DirectOperation", new { action = "delete", source_path = "\\", dest_path = "", overwrite = false, files = new[] { new { name = "gone.txt" }, new { name = "gone2.txt" } } });
            while ((int)Do("alice", "CheckDirectOperationRunning", new { })["result"]["finish_code"] == Common.DIRECTOPERATION_RUNNING)
            {
                Thread.Sleep(50);
            }

            // Set before mounting, since Z: is a folder in the current directory.
            Environment.CurrentDirectory = dir;
            // A callback is in place before Mount raises reports; this one ignores them, and one
            // test replaces it.
            BridgeWrapper.reportCallbackFunc = (code, p1, p2) => { };
            sbyte drive = BridgeWrapper.Mount("127.0.0.1", (uint)Server.Port, "alice", "a", (sbyte)'Z', "FilingBox SMB", "1.7.4");
            Assert.Equal('Z', (char)drive);
            // What SigninWindow.xaml.cs writes after a mount.
            RegistryKey reg = Registry.CurrentUser.CreateSubKey(Common.RegKey);
            reg.SetValue("Mounted Drive", "Z");
            reg.SetValue("Mount Type", "Lug");
            reg.SetValue("User ID", "alice");
            RegistryKey hklm = Registry.LocalMachine.CreateSubKey(Common.RegKey);
            hklm.SetValue("Mounted Drive", "Z");
            hklm.SetValue("User ID", "alice");
            hklm.SetValue("process name", "FilingBox SMB");
        }

        /// <summary>Runs cmd on the server as user (a session of its own).</summary>
        public JObject Do(string user, string cmd, object args)
        {
            // Server.Sync guards Sessions against the server's own threads. Each call stores a
            // fresh session under the user's name, with the name as token, so the session field
            // below resolves to that user.
            lock (Server.Sync)
            {
                Server.Sessions[user] = new Session { Token = user, User = Server.FindAccount(user), Drive = 'Z' };
            }
            JObject a = JObject.FromObject(args);
            a["cmd"] = cmd;
            a["session"] = user;
            JObject reply = Server.Handle(a.ToString());
            // A refused command fails the test, with the whole reply as the message.
            Assert.True((bool)reply["ok"], reply.ToString());
            return reply;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public class LugExtTests : IClassFixture<ExtFixture>
    {
        readonly ExtFixture f;

        public LugExtTests(ExtFixture f)
        {
            this.f = f;
            // Menu texts are compared with English strings, so the UI culture is fixed for the
            // thread running the test.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        }

        /// <summary>
        /// A fresh extension per call. The first Initialize argument is null for a selection of
        /// items, while background menus pass the folder and an empty selection.
        /// </summary>
        static ContextMenuStrip Menu(params string[] paths)
        {
            var ext = new global::LugExt.LugExt();
            ext.Initialize(null, paths);
            return ext.QueryContextMenu();
        }

        /// <summary>Top-level item texts; the program's submenu as "FilingBox SMB/text".</summary>
        static List<string> Items(string path)
        {
            var items = new List<string>();
            // Only ToolStripMenuItem entries count, so separators are skipped. Each submenu's
            // items follow their parent; for example, the Lock item becomes its parent's text, a
            // slash, then Lock.
            foreach (ToolStripItem item in Menu(path).Items.OfType<ToolStripMenuItem>())
            {
                items.Add(item.Text);
                items.AddRange(((ToolStripMenuItem)item).DropDownItems.Cast<ToolStripItem>().Select(x => item.Text + "/" + x.Text));
            }
            return items;
        }

        /// <summary>Clicks the menu item; every message box is recorded and answered.</summary>
        static List<string> Click(string path, string text, DialogResult answer, params string[] more)
        {
            // Flattens the top-level items and their direct subitems; the text must match exactly
            // one of them. Any extra paths join the selection after path.
            ToolStripMenuItem[] all = Menu(new[] { path }.Concat(more).ToArray()).Items.OfType<ToolStripMenuItem>().SelectMany(x => new[] { x }.Concat(x.DropDownItems.OfType<ToolStripMenuItem>())).ToArray();
            var boxes = new List<string>();
            // PerformClick runs the handler on this thread, so any message box it opens is modal
            // here. While that box pumps messages, the Windows Forms timer still ticks every 100
            // ms; each tick records the box's text from its private field and closes the box by
            // setting DialogResult to answer.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // ToArray takes a copy because closing a box changes Application.OpenForms.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.GetType().Name == "MessageBoxForm").ToArray())
                {
                    boxes.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.DialogResult = answer;
                }
            };
            timer.Start();
            all.Single(x => x.Text == text).PerformClick();
            // Disposed once the click returns, so it cannot answer boxes in later tests.
            timer.Dispose();
            return boxes;
        }

        [Fact]
        public void MenuForPlainFile()
        {
            // A plain, unlocked file of alice's shows the full menu, with Lock in the program
            // submenu.
            Assert.Equal(new[] { "Edit", "Fast delete", "Fast compress", "Property", "Disconnect", "FilingBox SMB",
                "FilingBox SMB/Lock", "FilingBox SMB/Register Secure Document", "FilingBox SMB/Search", "FilingBox SMB/Search Deleted files", "FilingBox SMB/Settings" }, Items("Z:\\plain.txt"));
        }

        [Fact]
        public void MenuForFileLockedByAnotherUser()
        {
            // A lock held by another user drops Edit, Fast delete and Lock, and names the owner by
            // display name.
            Assert.Equal(new[] { "Fast compress", "Property", "Locked by Bob", "Disconnect", "FilingBox SMB",
                "FilingBox SMB/Register Secure Document", "FilingBox SMB/Search", "FilingBox SMB/Search Deleted files", "FilingBox SMB/Settings" }, Items("Z:\\other.txt"));
        }

        [Fact]
        public void MenuForLockedSecureDocument()
        {
            // Bob's document, which alice may not access: no lock, delete, compress or access mode.
            Assert.Equal(new[] { "Property", "Locked by Bob", "Disconnect", "FilingBox SMB",
                "FilingBox SMB/Search", "FilingBox SMB/Search Deleted files", "FilingBox SMB/Settings" }, Items("Z:\\secret.txt"));
            // Alice's own, locked by her in access mode.
            Assert.Equal(new[] { "Unlock", "Stop Access Mode", "Fast delete", "Fast compress", "Property", "Locked by Alice", "Disconnect", "FilingBox SMB",
                "FilingBox SMB/Update Secure Document", "FilingBox SMB/Search", "FilingBox SMB/Search Deleted files", "FilingBox SMB/Settings" }, Items("Z:\\ov-access-mine.txt"));
        }

        [Fact]
        public void MenuForFolder()
        {
            // A folder gets no Edit or Property, and its submenu offers folder-wide actions.
            Assert.Equal(new[] { "Fast delete", "Fast compress", "Disconnect", "FilingBox SMB", "FilingBox SMB/Share Folder",
                "FilingBox SMB/Show locked files under dir", "FilingBox SMB/Search files under dir", "FilingBox SMB/Search Deleted files under dir", "FilingBox SMB/Settings" }, Items("Z:\\dir"));
        }

        [Fact]
        public void MenuForDeletedFile()
        {
            // A path under .trash is treated as a deleted file and offers recover and purge.
            Assert.Equal(new[] { "Recover Deleted File", "Purge Deleted File", "Property", "Disconnect", "FilingBox SMB",
                "FilingBox SMB/Search", "FilingBox SMB/Search Deleted files", "FilingBox SMB/Settings" }, Items("Z:\\.trash\\1\\gone.txt"));
        }

        [Fact]
        public void LockThenUnlockThroughTheMenu()
        {
            // Locking raises no message box; bob then sees alice as the owner, and her menu shows
            // her own lock. Unlocking afterwards returns the file to its starting state, so test
            // order does not matter.
            Assert.Empty(Click("Z:\\lockme.txt", "Lock", DialogResult.OK));
            Assert.Equal("alice", (string)f.Do("bob", "IsLocked", new { path = "\\lockme.txt" })["result"]["lock_owner"]);
            Assert.Contains("Locked by Alice", Items("Z:\\lockme.txt"));

            Assert.Empty(Click("Z:\\lockme.txt", "Unlock", DialogResult.OK));
            Assert.False((bool)f.Do("bob", "IsLocked", new { path = "\\lockme.txt" })["result"]["locked"]);
            Assert.Contains("FilingBox SMB/Lock", Items("Z:\\lockme.txt"));
        }

        [Fact]
        public void FastPasteMovesTheCutFileOnTheServer()
        {
            File.WriteAllText(Path.Combine(f.Root, "dir", "cut.txt"), "cut");
            var data = new DataObject();
            data.SetFileDropList(new System.Collections.Specialized.StringCollection { "Z:\\dir\\cut.txt" });
            // The Preferred Dropeffect format is a four-byte little-endian value; Move marks the
            // files as cut rather than copied.
            data.SetData("Preferred Dropeffect", new MemoryStream(new byte[] { (byte)DragDropEffects.Move, 0, 0, 0 }));
            Clipboard.SetDataObject(data);
            var ext = new global::LugExt.LugExt();
            // Initialized on Z: with nothing selected, as for the drive's background, so Fast
            // paste targets the root.
            ext.Initialize("Z:", new string[0]);
            ext.QueryContextMenu().Items.OfType<ToolStripMenuItem>().Single(x => x.Text == "Fast paste").PerformClick();

            // The move finishes on the server asynchronously, so the loop waits up to 50 × 100 ms
            // for the file to appear.
            for (int i = 0; i < 50 && File.Exists(Path.Combine(f.Root, "cut.txt")) == false; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal("cut", File.ReadAllText(Path.Combine(f.Root, "cut.txt")));
            Assert.False(File.Exists(Path.Combine(f.Root, "dir", "cut.txt")));
        }

        [Fact]
        public void RegisterSecureProgramOnTheFolderBackgroundRaisesItsReport()
        {
            var reported = new ManualResetEventSlim();
            // The click reports back through the static callback, and code 1019 must arrive within
            // five seconds.
            BridgeWrapper.reportCallbackFunc = (code, p1, p2) => { if (code == 1019) reported.Set(); };
            var ext = new global::LugExt.LugExt();
            ext.Initialize("Z:\\dir", new string[0]);
            ToolStripMenuItem program = ext.QueryContextMenu().Items.OfType<ToolStripMenuItem>().Single(x => x.Text == "FilingBox SMB");
            program.DropDownItems.OfType<ToolStripMenuItem>().Single(x => x.Text == "Register Secure Program").PerformClick();
            Assert.True(reported.Wait(5000));
        }

        [Fact]
        public void EachOverlaysRule()
        {
            SharpIconOverlayHandler[] overlays = { new LugExtOverlayIcon(), new LugExtOverlayIconLockedSecureDoc(), new LugExtOverlayIconSecureDoc(), new LugExtOverlayIconSecureDocAccessMode() };
            // claims lists the names of the handlers that take the path; each case below expects
            // at most one.
            Func<string, string[]> claims = path => overlays.Where(o => o.IsMemberOf(path, FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL)).Select(o => o.GetType().Name).ToArray();
            Assert.Empty(claims("Z:\\plain.txt"));
            // A path off Z: is not claimed, even though Z:\other.txt, with the same name, is
            // locked on the server.
            Assert.Empty(claims("C:\\other.txt"));
            Assert.Equal(new[] { nameof(LugExtOverlayIcon) }, claims("Z:\\other.txt"));
            Assert.Equal(new[] { nameof(LugExtOverlayIconLockedSecureDoc) }, claims("Z:\\secret.txt"));
            Assert.Equal(new[] { nameof(LugExtOverlayIconSecureDoc) }, claims("Z:\\ov-secure.txt"));
            Assert.Equal(new[] { nameof(LugExtOverlayIconSecureDocAccessMode) }, claims("Z:\\ov-access.txt"));
            // Locked while in access mode, ov-access-mine.txt takes the locked-secure overlay
            // rather than the access-mode one.
            Assert.Equal(new[] { nameof(LugExtOverlayIconLockedSecureDoc) }, claims("Z:\\ov-access-mine.txt"));
        }

        [Fact]
        public void QuestionAnsweredNoChangesNothing()
        {
            // Answering No records the single question and leaves the file in the trash with its
            // menu unchanged.
            Assert.Equal(new[] { "Are you sure purge the selected the file(s)?" }, Click("Z:\\.trash\\1\\gone.txt", "Purge Deleted File", DialogResult.No));
            Assert.True(File.Exists(Path.Combine(f.Root, ".trash", "1", "gone.txt")));
            Assert.Contains("Recover Deleted File", Items("Z:\\.trash\\1\\gone.txt"));
        }

        [Fact]
        public void PurgeOfAMixedSelectionPurgesOnlyTheDeletedFile()
        {
            // With a deleted file and plain.txt selected and Yes answered, only the trashed file
            // is purged. gone2.txt is used here so that the No test keeps gone.txt.
            Assert.Equal(new[] { "Are you sure purge the selected the file(s)?" }, Click("Z:\\.trash\\2\\gone2.txt", "Purge Deleted File", DialogResult.Yes, "Z:\\plain.txt"));
            Assert.False(File.Exists(Path.Combine(f.Root, ".trash", "2", "gone2.txt")));
            Assert.True(File.Exists(Path.Combine(f.Root, "plain.txt")));
        }
    }
}
