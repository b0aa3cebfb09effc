/*
 * Remembers which host and port pairs have been marked as authorized, keyed by the string
 * "ip:port". For example, SetAuth("host", 8443) stores the key "host:8443", and IsAuth answers
 * true for exactly that pair afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace GartaNo.Util
{
    public static class NMHttpSSLCertificateValidation
    {
        private static Dictionary<string, DateTime> dic = new Dictionary<string, DateTime>();

        /// <summary>
        /// A blank host or a port of zero or less is ignored; marking the same pair again only
        /// refreshes its stored time.
        /// </summary>
        public static void SetAuth(string ip, int port)
        {
            if (string.IsNullOrWhiteSpace(ip) || port <= 0)
                return;

            string ipAndPort = string.Format("{0}:{1}", ip, port);
            if(dic.ContainsKey(ipAndPort))
            {
                dic[ipAndPort] = DateTime.Now;
            }
            else
            {
                dic.Add(ipAndPort, DateTime.Now);
            }
        }

        /// <summary>
        /// Checks only that the key is present; the time recorded by SetAuth is not consulted.
        /// </summary>
        public static bool IsAuth(string ip, int port)
        {
            if (string.IsNullOrWhiteSpace(ip) || port <= 0)
                return false;

            string ipAndPort = string.Format("{0}:{1}", ip, port);
            if (dic.ContainsKey(ipAndPort))
            {
                return true;
            }

            return false;
        }
    }
}
