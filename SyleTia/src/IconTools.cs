using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

/// <summary>
/// Shell icons of files and extensions, through SHGetFileInfo with the ShellIconSize flags.
/// </summary>
public static class IconTools {
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct SHFILEINFO {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    const uint SHGFI_USEFILEATTRIBUTES = 0x10;
    const uint FILE_ATTRIBUTE_NORMAL = 0x80;

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

    [DllImport("user32.dll")]
    static extern bool DestroyIcon(IntPtr hIcon);

    [DllImport("gdi32.dll")]
    static extern bool DeleteObject(IntPtr hObject);

    /// <summary>
    /// The icon as a WPF bitmap; the icon, its drawing bitmap and the GDI bitmap between them are released.
    /// </summary>
    public static BitmapSource ToBitmapSource(Icon icon) {
        using (icon)
        using (Bitmap bmp = icon.ToBitmap()) {
            IntPtr hBitmap = bmp.GetHbitmap();
            BitmapSource source = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromWidthAndHeight(bmp.Width, bmp.Height));
            DeleteObject(hBitmap);
            return source;
        }
    }

    public static Icon GetIconForFile(string path, ShellIconSize size) {
        return GetIcon(path, 0, (uint)size);
    }

    // The file need not exist: the icon comes from the extension's registered type.
    public static Icon GetIconForExtension(string extension, ShellIconSize size) {
        return GetIcon(extension, FILE_ATTRIBUTE_NORMAL, (uint)size | SHGFI_USEFILEATTRIBUTES);
    }

    static Icon GetIcon(string path, uint attributes, uint flags) {
        SHFILEINFO info = new SHFILEINFO();
        SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags);
        Icon icon = (Icon)Icon.FromHandle(info.hIcon).Clone();
        DestroyIcon(info.hIcon);
        return icon;
    }
}
