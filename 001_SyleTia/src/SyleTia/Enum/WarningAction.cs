using System;

namespace SyleTia.Enum {
    /// <summary>
    /// Kinds of file change a warning can report; the values are codes, not bit flags.
    /// </summary>
    public enum WarningAction {
        createFile = 0x00000001,  // file was created
        createDirectory = 0x00000002,  // directory was created
        Delete = 0x00000003,  // file or directory was deleted
        RenameOrMove = 0x00000004,  // file or directory was renamed or moved
    }
    public enum WarningAction_ErrCode {
        LimitedSystemArea = 0x00000001,
    }
}
