/*
 * Wraps one registry key at a time and reads or writes its values by name. Open closes any key
 * already held before taking a new one, read methods fall back to defaults when no key is open,
 * and the finalizer closes the key if Close was never called.
 */
using System;

using Microsoft.Win32;

namespace cutie
{
    /// <summary>
    /// Database on Windows Registry
    /// </summary>
    class RegDB
    {
        protected RegistryKey BaseKey = null;

        public RegDB(RegistryKey baseKey, String subKey, bool writable)
        {
            Open(baseKey, subKey, writable);
        }

        public RegDB(RegistryKey baseKey, String subKey)
        {
            Open(baseKey, subKey);
        }

        public RegDB()
        {
        }

        public bool Open(RegistryKey baseKey, String subKey, bool writable)
        {
            if (BaseKey != null) BaseKey.Close();
            // A missing subkey is created only when writable is true; a read-only open of a
            // missing subkey returns false and leaves BaseKey null.
            BaseKey = baseKey.OpenSubKey(subKey, writable);
            if (BaseKey != null) return true;
            if (!writable) return false;
            BaseKey = baseKey.CreateSubKey(subKey);
            if (BaseKey == null) return false;
            return true;
        }

        public bool Open(RegistryKey baseKey, String subKey)
        {
            return Open(baseKey, subKey, false);
        }

        public void Close()
        {
            if (BaseKey != null) BaseKey.Close();
            BaseKey = null;
        }

        public string Get(string key)
        {
            if (BaseKey == null) return "";
            // Returns "" only when no key is open; a missing value or one that isn't a string
            // gives null.
            return BaseKey.GetValue(key) as string;
        }

        public int GetInt(string key)
        {
            if (BaseKey == null) return 0;
            object buf = BaseKey.GetValue(key);
            // Only a value stored as an int (REG_DWORD) is returned; a string such as "5" gives 0,
            // as does a missing value.
            if (buf is int) return (int)buf;
            return 0;
        }

        public bool Exists(string key)
        {
            if (BaseKey == null) return false;

            object buf = BaseKey.GetValue(key);
            if (buf == null) return false;
            return true;
        }

        public object this[String key]
        {
            get
            {
                if (BaseKey == null) return "";
                return BaseKey.GetValue(key);
            }
            set
            {
                // Needs an open key, since the setter has no fallback for a null BaseKey.
                BaseKey.SetValue(key, value);
            }
        }

        ~RegDB()
        {
            if (BaseKey != null) BaseKey.Close();
        }
    }
}
