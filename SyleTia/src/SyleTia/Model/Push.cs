/*
 * Extends PushClient with connection and authentication flags and an automatic reconnect loop.
 * DoConnect and DoDisconnect keep IsConnect and IsDisconnect as opposites, and OnDisconnected uses
 * IsDisconnect to tell a requested disconnect from an unexpected drop.
 */
using FilingPushClient;
using System;
using System.Threading;

namespace SyleTia.Model
{
    public class Push : PushClient
    {
        public bool IsAuth
        {
            get
            {
                return _IsAuth;
            }
            private set
            {
                _IsAuth = value;
            }
        }

        public bool IsConnect
        {
            get
            {
                return _IsConnect;
            }
            private set
            {
                _IsConnect = value;
            }
        }

        public bool IsDisconnect
        {
            get
            {
                return _IsDisconnect;
            }
            private set
            {
                _IsDisconnect = value;
            }
        }

        private bool _IsAuth = false;
        /// <summary>
        /// Both flags start true, so DoDisconnect does nothing until DoConnect has succeeded.
        /// </summary>
        private bool _IsConnect = true;
        private bool _IsDisconnect = true;

        public bool DoConnect(string serverAddress, int port
                                    , string domain, string userId, string loginParam)
        {
            IsConnect = Connect(serverAddress, port, domain, userId, loginParam);
            IsDisconnect = !IsConnect;
            return IsConnect;
        }

        public void DoDisconnect()
        {
            if (IsConnect && !IsDisconnect)
            {
                // The flags are set before Disconnect, so an OnDisconnected raised by this call
                // sees IsDisconnect and skips reconnecting.
                IsDisconnect = true;
                IsConnect = false;
                Disconnect();
            }
        }

        public override void OnAuthResult(bool passed, string token)
        {
            base.OnAuthResult(passed, token);
            IsAuth = passed;
        }

        public override void OnReceive(string message)
        {
            // Messages are passed to Common.OnPushReceived; the base OnReceive is not called.
            Common.OnPushReceived(message);
        }

        public override void OnDisconnected()
        {
            base.OnDisconnected();
            if (!IsDisconnect)
            {
                // Retries every 2 seconds and swallows exceptions until Reconnect returns true or
                // DoDisconnect sets IsDisconnect. Meanwhile the loop blocks the thread that raised
                // OnDisconnected.
                while (true)
                {
                    if (IsDisconnect)
                        break;

                    Thread.Sleep(2000);

                    try
                    {
                        if (Reconnect())
                            break;
                    }
                    catch (Exception) { }
                }
            }
        }
    }
}
