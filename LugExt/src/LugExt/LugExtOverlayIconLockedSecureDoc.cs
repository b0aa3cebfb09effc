/*
 * Shell overlay handler for protected documents that hold a lock. It shows the overlay in two
 * cases: a locked protected document outside access mode, whoever holds the lock, or one in access
 * mode whose lock belongs to the user that GetUserID returns. Unmounted paths and attributes that
 * cannot be read give no overlay.
 */
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;
using System;
using System.Runtime.InteropServices;

namespace LugExt
{
    [ComVisible(true)]
    public class LugExtOverlayIconLockedSecureDoc : SharpIconOverlayHandler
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

                if (attr != null)
                {
                    if (string.IsNullOrEmpty(attr.LockOwner) == false && attr.IsSecureDocument == true && 
                        attr.IsSecureDocumentAccessMode == false)
                    {
                        return true;
                    }

                    // Access-mode documents that are unlocked or locked by someone else are left
                    // to the access-mode handler, which tests the opposite owner condition.
                    if (string.IsNullOrEmpty(attr.LockOwner) == false &&
                        attr.LockOwner.Equals(Common.Instance.GetUserID()) == true &&
                        attr.IsSecureDocument == true &&
                        attr.IsSecureDocumentAccessMode == true)
                    {
                        return true;
                    }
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
            return Resource.OverlayLockedSecureDoc;
        }

        protected override int GetPriority()
        {
            return 90;
        }
    }
}
