/*
 * Reads the text of one XPath-selected node from an XML file and returns it through the out
 * parameter.
 */
using System.IO;
using System.Xml;
using GartaNo.Util;
using System;

namespace SyleTia.Controls
{
    public class XmlFileCtrl
    {
        public bool XmlRead_SingleNode(string filePath, string SingleNode, out string ret)
        {
            ret = string.Empty;
            try
            {
                FileInfo fileinfo = new FileInfo(filePath);
                if (fileinfo.Exists == false)
                    return false;

                XmlDocument xml = new XmlDocument();
                xml.XmlResolver = null;
                xml.Load(fileinfo.ToString());

                // A missing node makes SelectSingleNode return null, and the exception that
                // follows is caught and logged. False therefore covers a missing file, a missing
                // node, empty text or any load error.
                XmlNode node = xml.SelectSingleNode(SingleNode);
                ret = node.InnerText;
                if(string.IsNullOrEmpty(ret))
                    return false;
            }
            catch (Exception e)
            {
                NMLog.Exception(e.ToString());
                return false;
            }
            return true;
        }
    }
}
