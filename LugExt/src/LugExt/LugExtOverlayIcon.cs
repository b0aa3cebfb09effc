/*
 * Shell overlay handler that marks files on a mounted path which have a lock owner but are not
 * protected documents. CanShowOverlay first rejects unmounted paths, then reads the file's action
 * attributes and requires both conditions.
 */
using System;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using SharpShell.Attributes;
using SharpShell.SharpIconOverlayHandler;
using SharpShell.SharpContextMenu;
using System.Drawing;
using Newtonsoft.Json;
using SharpShell.Interop;

namespace LugExt
{
    [ComVisible(true)]
    public class LugExtOverlayIcon : SharpIconOverlayHandler
    {
        protected override bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes)
        {
            if (!Common.Instance.IsMounted(path))
            {
                return false;
            }

            try
            {
                Common.FileActionAttribute attr = Common.Instance.GetFileActionAttribute(path, false);

                if (attr != null && string.IsNullOrEmpty(attr.LockOwner) == false && attr.IsSecureDocument == false)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                // A failure while reading the attributes is shown in a message box, and the file
                // gets no overlay.
                MessageBox.Show(e.ToString());
            }
            return false;
        }
        protected override Icon GetOverlayIcon()
        {
            return Resource.OverlayLocked;
        }

        protected override int GetPriority()
        {
            return 90;
        }
    }
}
