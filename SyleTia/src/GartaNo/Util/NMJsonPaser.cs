/*
 * Wraps a Newtonsoft JObject for string-keyed reads and writes, and offers static conversions
 * between objects, JSON text, XML strings and XmlDocument. An instance is filled by calling
 * NMJsonParser with JSON text, after which the indexer and GetJsonKeyValue read from the parsed
 * object. Most static helpers catch every exception, report it through GartaNoCommon.Fire_LogEvent
 * at Exception level and return a fallback value instead of throwing. ConvertXmlStringToObject
 * chains ConvertToJsonString(XmlDocument) into ConvertJsonToObject.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Xml;

namespace GartaNo.Util
{
    public class NMJsonPaser
    {
        JObject _jsonObject = null;
        public JObject JsonObject
        {
            get
            {
                return _jsonObject;
            }
            set
            {
                _jsonObject = value;
            }
        }

        /// <summary>
        /// A read yields null when no object is loaded, the key is blank or the key is missing. A
        /// write in either of the first two cases is dropped; otherwise it stores the string as a
        /// JSON string value and adds the key if it is absent.
        /// </summary>
        public string this[string index]
        {
            get
            {
                string value = null;
                if (JsonObject != null && 
                    !string.IsNullOrWhiteSpace(index))
                {
                    // A missing key makes JsonObject[index] null, and the value is then null.
                    value = JsonObject[index]?.Value<string>();
                }
                return value;
            }
            set
            {
                if (JsonObject != null &&
                !string.IsNullOrWhiteSpace(index))
                {
                    JsonObject[index] = value;
                }
            }
        }

        /// <summary>
        /// Despite its name this is an ordinary method, not a constructor, and it must be called
        /// before the indexer returns anything. Blank input or a parse failure leaves JsonObject as
        /// it was, so an earlier parsed object stays in place, and a failure is only reported
        /// through the log event.
        /// </summary>
        public void NMJsonParser(string json)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(json))
                {
                    JsonObject = JObject.Parse(json);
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
        }

        /// <summary>
        /// Performs the same lookup as the indexer getter, but through the explicit string cast; a
        /// missing key gives null.
        /// </summary>
        public string GetJsonKeyValue(string key)
        {
            string value = null;
            if (JsonObject != null && !string.IsNullOrWhiteSpace(key))
                value = (string)JsonObject[key];

            return value;
        }

        /// <summary>
        /// (Object) -> Json
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ConvertToJsonString<T>(T obj)
        {
            string strJson = string.Empty;
            try
            {
                strJson = JsonConvert.SerializeObject(obj);
            }
            catch (Exception e)
            {
                // On failure the result stays the empty string, whereas the XmlDocument overload
                // returns null.
                string textException = e.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, textException);
            }
            finally
            {

            }
            return strJson;
        }

        /// <summary>
        /// Xml로 읽어온 데이터 -> Json
        /// ConvertJsonToObject 이 오류가 생기면 이 함수를 대신 사용하세요
        /// </summary>
        /// <param name="xmlDoc"></param>
        /// <returns></returns>
        public static string ConvertToJsonString(XmlDocument xmlDoc, bool bWithoutRoot = true)
        {
            string strJson = string.Empty;
            try
            {
                // With bWithoutRoot true the root element's name is left out, so
                // <info><a>1</a></info> becomes {"a":"1"} rather than {"info":{"a":"1"}}.
                strJson = JsonConvert.SerializeXmlNode(xmlDoc, Newtonsoft.Json.Formatting.None, bWithoutRoot);
            }
            catch (Exception e)
            {
                string textException = e.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, textException);
                strJson = null;
            }
            finally
            {

            }
            return strJson;
        }

        /// <summary>
        /// Json -> (Object)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static T ConvertJsonToObject<T>(string jsonString)
        {
            T t = default(T);
            try
            {
                if (!string.IsNullOrWhiteSpace(jsonString))
                {
                    // Parsing through JObject first means the text must be a JSON object: a
                    // top-level array or scalar fails here, and the method returns default(T).
                    JObject json = JObject.Parse(jsonString);
                    t = JsonConvert.DeserializeObject<T>(json.ToString());
                }
            }
            catch (Exception e)
            {
                string textDebug = e.ToString();
                GartaNoCommon.Fire_LogEvent(LogLevel.Exception, textDebug);
            }
            finally
            {

            }
            return t;
        }


        /// <summary>
        /// Xml -> Json (Xml -> Xml Doc -> Jsont -> Object
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlString"></param>
        /// <param name="bWithoutRoot"></param>
        /// <returns></returns>
        public static T ConvertXmlStringToObject<T>(string xmlString, bool bWithoutRoot = true)
        {
            T t = default(T);
            try
            {
                if (!string.IsNullOrWhiteSpace(xmlString))
				{
					XmlDocument xml = new XmlDocument();
					// Clearing the resolver stops the load from fetching external DTDs or
					// entities.
					xml.XmlResolver = null;
					xml.LoadXml(xmlString);
					string sJson;

                    // With more than one top-level child, e.g. an XML declaration followed by the
                    // root element, only the root element is reloaded, which drops the
                    // declaration, comments and doctype.
                    if(xml.ChildNodes.Count > 1)
                    {
                        string tempXml = string.Empty;
                        tempXml = xml.DocumentElement.OuterXml;
						xml.LoadXml(tempXml);
                    }                    
						
					// If the JSON step fails, sJson is null and ConvertJsonToObject returns
					// default(T) without throwing, so a failed conversion shows up only as
					// default(T) and a logged event.
					sJson = ConvertToJsonString(xml, bWithoutRoot);
					t = ConvertJsonToObject<T>(sJson);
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

        /// <summary>
        /// Json -> Xml Doc
        /// </summary>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static XmlDocument ConvertJsonToXmlDoc(string jsonString)
        {
            XmlDocument xmlDoc = null;
            // Blank input gives null; errors from DeserializeXmlNode are not caught here and reach
            // the caller.
            if(!string.IsNullOrWhiteSpace(jsonString))
            {
                xmlDoc = JsonConvert.DeserializeXmlNode(jsonString);
            }
            return xmlDoc;
        }
    }
}
