/**
 * 레지스트리 조작용 클래스
 */

using System;
using Microsoft.Win32;

namespace cutie
{
    /**
     * Registry
     */
    class RegDB
    {
        /**
        * 기준키
        */
        protected RegistryKey BaseKey = null;


        /**
         * 지정된 키로 열기
         */
        public RegDB(RegistryKey baseKey, String subKey, bool writable)
        {
            Open(baseKey, subKey, writable);
        }


        /**
         * 기본키로 열기
         */
        public RegDB(RegistryKey baseKey, String subKey)
        {
            Open(baseKey, subKey);
        }



        /**
         * 기본키 없이
         */
        public RegDB()
        {
        }


        /**
         * 지정된 키로 열기
         * 지정된 키가 없을 경우 새로운 키를 생성함
         */
        public bool Open(RegistryKey baseKey, String subKey, bool writable)
        {
            // Closes any key held from an earlier Open, so reopening the same instance does not
            // keep the old handle.
            if (BaseKey != null)
            {
                BaseKey.Close();
            }

            BaseKey = baseKey.OpenSubKey(subKey, writable);

            if (BaseKey != null)
            {
                return true;
            }
            else
            {
                // A missing key opened read-only fails and leaves BaseKey null, so later reads
                // return empty defaults.
                if (writable == false)
                {
                    return false;
                }

                // Writable opens create the key when it does not exist.
                BaseKey = baseKey.CreateSubKey(subKey);

                if (BaseKey == null)
                {
                    return false;
                }
            }

            return true;
        }


        /**
         * 지정된 키로 열기
         */
        public bool Open(RegistryKey baseKey, String subKey)
        {
            return Open(baseKey, subKey, false);
        }


        /**
         * 닫기
         */
        public void Close()
        {
            if (BaseKey != null)
            {
                BaseKey.Close();
            }
            BaseKey = null;
        }


        /**
         * 키 값 얻기
         */
        public String Get(String key)
        {
            if (BaseKey == null)
            {
                return "";
            }

            // Returns null when the value is missing or is not a string; an empty string comes
            // back only when no key is open.
            return BaseKey.GetValue(key) as String;
        }


        /**
         * 키 값 얻기 (정수)
         */
        public int GetInt(String key)
        {
            if (BaseKey == null)
            {
                return 0;
            }

            object res = BaseKey.GetValue(key);

            // Only a DWORD value arrives boxed as int; QWORD, string or missing values give 0.
            if (res is int)
            {
                return (int)res;
            }
            else
                return 0;
        }


        /**
         * 속성 표시기
         */
        public object this[string key]
        {
            get
            {
                // An unopened key yields an empty string rather than null, so callers casting to
                // string see it as empty.
                if (BaseKey == null)
                {
                    return "";
                }

                return BaseKey.GetValue(key);
            }
            
            set
            {
                // Needs a key opened writable; with no open key BaseKey is null and this throws.
                BaseKey.SetValue(key, value);
            }
        }


        /**
         * 소거자
         */
        ~RegDB()
        {
            // Releases the handle if Close was never called.
            if (BaseKey != null)
            {
                BaseKey.Close();
            }
        }
    }
}
