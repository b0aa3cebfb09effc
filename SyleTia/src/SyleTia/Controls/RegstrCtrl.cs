/*
 * Thin wrappers over Microsoft.Win32.Registry that pick the current-user or local-machine hive,
 * perform one key or value operation and close any key they opened. Every method catches
 * exceptions, logs them through NMLog.Exception and reports failure as false or an empty string
 * rather than throwing.
 */
using System;
using Microsoft.Win32;
using GartaNo.Util;
using System.Xml.Serialization;

namespace SyleTia.Controls
{
    public class RegstrCtrl
    {
        /// <summary>
        /// HKCU_TYPE is 1 and HKLM_TYPE is 2. Most methods treat anything other than HKCU_TYPE as
        /// local machine, but Reg_DeleteValue treats anything other than HKLM_TYPE as current user.
        /// </summary>
        public enum Reg_Type { HKCU_TYPE = 1, HKLM_TYPE, }

        public bool Reg_CreateKey(Reg_Type RegType, string key)
        {
            try
            {
                if (RegType == Reg_Type.HKCU_TYPE)
                    Registry.CurrentUser.CreateSubKey(key).Close();
                else
                    Registry.LocalMachine.CreateSubKey(key).Close();
                return true;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }
        }

        public bool Reg_DeleteKey(Reg_Type RegType, string key)
        {
            try
            {
                // Passing false means a key that does not exist is not an error, so the method
                // still returns true; a key that still has subkeys throws and yields false.
                if (RegType == Reg_Type.HKCU_TYPE)
                    Registry.CurrentUser.DeleteSubKey(key, false);
                else
                    Registry.LocalMachine.DeleteSubKey(key, false);
                return true;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }
        }

        public bool Reg_DeleteSubKeyTree(Reg_Type RegType, string key)
        {
            try
            {
                // Passing true makes a missing key throw, so the method returns false in that
                // case.
                if (RegType == Reg_Type.HKCU_TYPE)
                    Registry.CurrentUser.DeleteSubKeyTree(key, true);
                else
                    Registry.LocalMachine.DeleteSubKeyTree(key, true);
                return true;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }

        }

        /// <summary>
        /// Returns an empty string when the key or the value is missing, or on error. Non-string
        /// data comes back through ToString, e.g. a DWORD of 5 reads as "5".
        /// </summary>
        public string Reg_KeyReadValue(Reg_Type RegType, string key, string name)
        {
            string msg = string.Empty;
            try
            {
                RegistryKey reg = null;
                if (RegType == Reg_Type.HKCU_TYPE)
                    reg = Registry.CurrentUser.OpenSubKey(key, false);
                else
                    reg = Registry.LocalMachine.OpenSubKey(key, false);
                if (reg != null)
                {
                    if (reg.GetValue(name) != null)
                        msg = reg.GetValue(name).ToString();
                    reg.Close();
                }
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
            }
            return msg;
        }

        public string Reg_KeyReadValue(string path, string name)
        {
            string msg = string.Empty;
            string key = string.Empty;
            try
            {
                // Everything after the first backslash is the subkey:
                // "HKEY_CURRENT_USER\Software\App" gives the current-user hive and the key
                // "Software\App". With no backslash, IndexOf returns -1 and the whole path becomes
                // the key. Any prefix other than HKEY_CURRENT_USER is read from local machine.
                int backslash = path.IndexOf('\\');
                key = path.Substring(backslash + 1, path.Length - backslash - 1);
                RegistryKey reg = null;
                if (path.StartsWith("HKEY_CURRENT_USER"))
                    reg = Registry.CurrentUser.OpenSubKey(key, false);
                else
                    reg = Registry.LocalMachine.OpenSubKey(key, false);
                if (reg != null)
                {
                    if (reg.GetValue(name) != null)
                        msg = reg.GetValue(name).ToString();
                    reg.Close();
                }
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
            }
            return msg;
        }

        public bool Reg_DeleteValue(Reg_Type RegType, string key, string value)
        {
            try
            {
                RegistryKey reg = null;
                if (RegType == Reg_Type.HKLM_TYPE)
                    reg = Registry.LocalMachine.OpenSubKey(key, true);
                else
                    reg = Registry.CurrentUser.OpenSubKey(key, true);

                if (reg != null)
                {
                    string findname = value;
                    string[] names = reg.GetValueNames();
                    foreach (string name in names)
                    {
                        // CompareTo is a culture-sensitive, case-sensitive comparison, so a value
                        // is deleted only when its name matches in case.
                        if (name.CompareTo(findname) == 0)
                            reg.DeleteValue(findname);
                    }
                    reg.Close();

                }
                // Returns true even when the key or the value was not found.
                return true;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }
        }

        public bool Reg_KeySetValue(Reg_Type RegType, string key, string name, string value)
        {
            try
            {
                RegistryKey reg = null;
                // CreateSubKey opens the key or creates any missing part of the path; SetValue
                // with a string stores the data as REG_SZ.
                if (RegType == Reg_Type.HKCU_TYPE)
                    reg = Registry.CurrentUser.CreateSubKey(key);
                else
                    reg = Registry.LocalMachine.CreateSubKey(key);
                if (reg != null)
                {
                    reg.SetValue(name, value);
                    reg.Close();
                }
                return true;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }
        }
    }
}
