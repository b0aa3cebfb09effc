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
        BRIDGE_WARNING_ACTION_SYSTEM_AREA = 0x00000005,  // access to the system area
        BRIDGE_WARNING_ACTION_SYSTEM_AREA_CONFIRM = 0x00000006,  // access to the system area, to be confirmed
        BRIDGE_WARNING_ACTION_TRICKY = 0x00000007,  // access through a trick
        BRIDGE_WARNING_ACTION_EXTERNAL_PROGRAM = 0x00000008,  // access through an external program
    }
    public enum WarningAction_ErrCode {
        LimitedSystemArea = 0x00000001,
    }
}
