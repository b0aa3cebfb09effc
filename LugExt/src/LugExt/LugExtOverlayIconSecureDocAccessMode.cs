/*
 * Shell overlay handler for protected documents in access mode that the current user does not
 * lock, either because there is no lock owner or because it differs from GetUserID. Unmounted
 * paths, missing attributes and exceptions, which are shown in a message box, give no overlay.
 */
using SharpShell.Interop;
using SharpShell.SharpIconOverlayHandler;
using System;
using System.Runtime.InteropServices;

namespace LugExt
{
    [ComVisible(true)]
    public class LugExtOverlayIconSecureDocAccessMode : SharpIconOverlayHandler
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
                    // The empty-owner test comes first, so Equals is reached only with a non-empty
                    // owner; an access-mode document locked by the current user is shown by the
                    // locked protected overlay instead.
                    if (string.IsNullOrEmpty(attr.LockOwner) ||
                        !attr.LockOwner.Equals(Common.Instance.GetUserID()))
                    {
                        if (attr.IsSecureDocument == true && attr.IsSecureDocumentAccessMode == true)
                        {
                            return true;
                        }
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
            return Resource.OverlaySecureDocAccessMode;
        }

        protected override int GetPriority()
        {
            return 90;
        }
    }
}
