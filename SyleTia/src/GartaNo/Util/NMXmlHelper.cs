using System;
using System.IO;
using System.Xml.Serialization;

namespace GartaNo.Util
{
    public class NMXmlHelper
    {
        /// <summary>
        /// Seriaize object to xml
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj">Object to serialize</param>
        /// <param name="xmlFile">xml file to serialize to</param>
        /// <returns>true if success else false</returns>
        public static bool XmlSerializerToFile<T>(T obj, string xmlFile)
        {
            bool ret = false;

            if (obj == null) return ret;
            if (string.IsNullOrWhiteSpace(xmlFile)) return ret;
            try
            {
                // StreamWriter overwrites an existing file. A failure part way through can leave
                // it truncated, and the method then returns false.
                using (StreamWriter writer = new StreamWriter(xmlFile))
                {
                    XmlSerializer xml = new XmlSerializer(typeof(T));
                    xml.Serialize(writer, obj);
                    ret = true;
                }
            }
            catch(Exception e)
            {
                string textException = e.ToString();                
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, textException);
            }
            finally
            {

            }
            return ret;
        }

        /// <summary>
        /// Deserialize xml to object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlFile">xml file to deserialize to</param>
        /// <returns>null if fail else object of T</returns>
        public static T DeserializeFromFile<T>(string xmlFile)
        {
            // Returns default(T), null for reference types, when the path is blank, the file is
            // missing, or deserialization fails.
            T t = default(T);

            if (string.IsNullOrWhiteSpace(xmlFile)) return t;
            if (!File.Exists(xmlFile)) return t;

            try
            {
                using (StreamReader reader = new StreamReader(xmlFile))
                {
                    XmlSerializer xml = new XmlSerializer(typeof(T));
                    t = (T)xml.Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                string textException = e.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, textException);
            }
            finally
            {

            }
            return t;
        }
    }
}
