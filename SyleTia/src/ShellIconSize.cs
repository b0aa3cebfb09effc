/*
 * Defines the two icon sizes, large and small, backed by uint values.
 */
using GartaNo.Util;

public enum ShellIconSize : uint {
    LargeIcon = 0x100,
    SmallIcon = 0x101
}
