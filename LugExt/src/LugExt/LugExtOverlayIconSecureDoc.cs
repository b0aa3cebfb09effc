/*
 * Shell overlay handler for protected documents that have no lock owner and are not in access
 * mode. It rejects unmounted paths, then reads the file's action attributes; an exception is shown
 * in a message box and gives no overlay.
 */
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;
using System;
using System.Runtime.InteropServices;

namespace LugExt
{
    [ComVisible(true)]
    public class LugExtOverlayIconSecureDoc : SharpIconOverlayHandler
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

                // Matches unlocked protected documents outside access mode; a locked one is left to
                // the locked-protected overlay.
                if (attr != null && string.IsNullOrEmpty(attr.LockOwner) && attr.IsSecureDocument == true && attr.IsSecureDocumentAccessMode == false)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.ToString());
            }
            return false;
        }
        protected override System.Drawing.Icon GetOverlayIcon()
        {
            return Resource.OverlaySecureDoc;
        }

        /// <summary>
        /// Returns the same 90 as the other overlay handlers here; Windows ranks overlay priority
        /// from 0, the highest, to 100.
        /// </summary>
        protected override int GetPriority()
        {
            return 90;
        }
    }
}
