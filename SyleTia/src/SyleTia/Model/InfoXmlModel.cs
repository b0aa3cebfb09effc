using System;
using System.Xml.Serialization;
using GartaNo.Util;

namespace SyleTia.Model
{
    /// <summary>
    /// info.xml에 보관된 정보를 읽고 쓸수 있는 클래스
    /// </summary>
    [Serializable]
    [XmlRoot("info")]
    public class InfoXmlModel
    {
        /// <summary>
        /// SESC 여부를 확인하기 위해 쓰입니다
        /// </summary>
        [XmlElement("type_Cloud")]
        public bool IsCloud { get; set; } = true;
        /// <summary>
        /// SESC 시 SSL 인증서 관련 정보를 설정합니다
        /// </summary>
        [XmlElement("ssl_certificates")]
        public SSLCertificatesModel SSLCertificates { get; set; } = new SSLCertificatesModel();

        /// <summary>
        /// The account server defaults to port 443 when the element is missing from info.xml.
        /// </summary>
        [XmlElement("account_server")]
        public AccountServer AccountSvr { get; set; } = new AccountServer();

        /// <summary>
        /// An empty IP or port 0 is what SetAuth and IsAuth in NMHttpSSLCertificateValidation
        /// reject as unset.
        /// </summary>
        [XmlElement("appliance_server")]
        public ApplianceServer ApplianceSvr { get; set; } = new ApplianceServer();

        /// <summary>
        /// The version attribute defaults to "1.7.4" when the client element is absent.
        /// </summary>
        [XmlElement("client")]
        public ClientInfo CInfo { get; set; } = new ClientInfo();
    }

    /// <summary>
    /// SSL 인증서 관련 정보를 설정합니다
    /// </summary>
    public class SSLCertificatesModel
    {
        /// <summary>
        /// SSL 인증서 오류를 무시할지 나타냅니다
        /// </summary>
        [XmlAttribute("allowd_invalid_certificates")]
        public bool IsAllowdInvalidCertificates { get; set; } = false;
        /// <summary>
        /// 인증서 오류를 메세지 박스를 통해서 보여줄지 나타냅니다. IsAllowdInvalidCertificates가 true이면, IsShowMessage는 무시됩니다
        /// </summary>
        [XmlAttribute("show_message")]
        public bool IsShowMessage { get; set; } = false;
    }

    public class AccountServer
    {
        [XmlAttribute("ip")]
        public string ServerIP { get; set; } = "accounts.example";
        [XmlAttribute("port")]
        public int ServerPort { get; set; } = 443;
    }

    public class ApplianceServer
    {
        [XmlAttribute("ip")]
        public string ServerIP { get; set; } = "";
        [XmlAttribute("port")]
        public int ServerPort { get; set; } = 0;
    }

    public class ClientInfo
    {
        [XmlAttribute("ver")]
        public string Version { get; set; } = "1.7.4";
    }
}
