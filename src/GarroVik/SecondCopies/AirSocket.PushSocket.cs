#region

using Foundation;
using Serilog;
using System;
using System.Timers;
using WebSocket4Net;
using SuperSocket.ClientEngine;

#endregion

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
        private void StartPushCheckTimer()
        {

            StopPushCheckTimer();
            _tmrListenTimer = new System.Timers.Timer()
            {
                Interval = 20000
            };
            _tmrListenTimer.Elapsed += Check_Push_Connect;
            _tmrListenTimer.Start();
            Log.Information("PUSH SERVER STARTED");
        }

        private void StopPushCheckTimer()
        {

            try
            {
                if (_tmrListenTimer != null)
                {
                    _tmrListenTimer.Elapsed -= Check_Push_Connect;
                    _tmrListenTimer.Stop();
                    _tmrListenTimer.Dispose();
                    _tmrListenTimer = null;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"check_push_timer_edit");
            }
        }

        private void Check_Push_Connect(object sender, ElapsedEventArgs e)
        {
            try
            {
                StopPushCheckTimer();
                if (m_pushConnectState != AirPushConnectState.Connecting &&
                    m_pushConnectState != AirPushConnectState.ReConnecting &&
                    m_pushConnectState == AirPushConnectState.Connected &&
                    !PushHeartBeatMgr.Shares.HasStarted)
                {
                    RestartPushOnNoResponse();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"check_push_timer");
            }
        }

        private void StopPush(string log)
        {

            try
            {
                Log.Information("Stopping websocket: {0}", log);
                if (_pushSocket != null)
                {
                    _pushSocket.Opened -= on_ws_opened;
                    _pushSocket.Closed -= on_ws_closed;
                    _pushSocket.Error -= on_ws_error;
                    _pushSocket.MessageReceived -= on_ws_message;
                    _pushSocket.Close();
                }
                PushHeartBeatMgr.Shares.StopHeartBeat();
                _pushSocket = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"Stopping Push");
            }

        }

        private void on_ws_opened(object sender, EventArgs e)
        {
            if (!sender.Equals(_pushSocket))
                return;
            try
            {
                _socketOpenTime = System.DateTime.Now;
                OnPushSocketOpened();
                StartPushCheckTimer();
                if (AirSetting.UseTCP)
                {
                    string accountKey = GetAcctKey();
                    string token = GetAcctKeyHash();
                    string enMessage = string.Format(Common.TCPSocket_Token, accountKey.Length, accountKey, token.Length, token, m_sessionToken.Length, m_sessionToken, AirCommon.GetMacAddress().Length, AirCommon.GetMacAddress());
                    _pushSocket?.Send(enMessage);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"on_ws_opened");
                OnCallBack(AirMsgType.WebSocketListenFail);
            }
        }

        private void on_ws_closed(object sender, EventArgs e)
        {
            if (!sender.Equals(_pushSocket))
                return;
            try
            {
                if ((DateTime.Now - _socketOpenTime).TotalSeconds < 7)
                {
                    if (_isFromReconnect)
                    {
                        if (_reConnectCount >= int.MaxValue)
                            _reConnectCount = 0;
                        _reConnectCount++;
                        ReportPushError(AirErrorCode.PushSocketClosedOnReconnect, string.Empty, string.Empty);
                    }
                    else
                    {
                        ReportPushError(AirErrorCode.PushSocketClosedOnLogin, string.Empty, string.Empty);
                    }
                }
                Log.Information("on_web_socket_closed");
                StopPushCheckTimer();
                Utility.WaitSeconds(2, null);
                StopPush("on_web_socket_closed");
                AirWatch.StopWait("show_connecting");
                if (m_pushConnectState == AirPushConnectState.Connecting || m_pushConnectState == AirPushConnectState.ReConnecting)
                    OnCallBack(AirMsgType.WebSocketListenFail);
                else if (m_pushConnectState == AirPushConnectState.Connected)
                    RestartPushServer("on_web_socket_closed");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "on_web_socket_closed");
            }
        }

        private void on_ws_error(object sender, ErrorEventArgs e)
        {
            if (!sender.Equals(_pushSocket))
                return;
            try
            {
                UseUrlPushBack = !SCNetworkReachability.Shares.NetworkIsConnected;
                StopPushCheckTimer();
                Log.Information("on_ws_error: state: {0} ErrorEventArgs: {1} NetworkIsConnected: {2}", m_pushConnectState, e.ToString(), SCNetworkReachability.Shares.NetworkIsConnected);
                StopPush("on_ws_error");
                AirWatch.StopWait("show_connecting");
                if (m_pushConnectState == AirPushConnectState.Connecting || m_pushConnectState == AirPushConnectState.ReConnecting)
                    Handle_Connect_Fail_Message(AirErrorCode.ConnectPushSocket, e.Exception.ToString(), string.Empty);
                else if (m_pushConnectState == AirPushConnectState.Connected)
                    RestartPushServer("on_ws_error");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "on_ws_error");
            }
        }

        private void on_ws_message(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            if (!sender.Equals(_pushSocket))
                return;
            _socketMsgs.Enqueue(e.Message);
            while (_socketMsgs.Count > 0)
            {
                lock (_objlockSocket)
                {
                    if (_socketMsgs.Count > 0)
                    {
                        string message = _socketMsgs.Dequeue();
                        if (message.IsNotEmpty())
                        {
                            message = message.Replace("\n", "");
                        }
                        HandlePushMessage(message);
                    }
                }
            }
        }

        public string GetAcctKey()
        {
            return AirHelper.GetPCPushKey(m_bizUser?.AccountId ?? "");
        }

        private string GetAcctKeyHash()
        {
            return HashWithSalt(GetAcctKey());
        }

        private string HashWithSalt(string a)
        {
            string hash = Common.GetHashString(a + Common.Salt);
            return Common.GetHashString(Common.Salt + hash);
        }

        private void DecodeBody(JsonObject body,AirDevice device,out bool signValid,out bool decoded,out int encryptType)
        {
            signValid = true;
            decoded = false;
            encryptType = body.GetInt(CommonKeys.etype);
            if (encryptType != 0)
            {
                decoded = true;
                string str = body.GetString(CommonKeys.body, false);
                switch (encryptType)
                {
                    case 1:
                        str = AirHelper.GetDecryptString(str, out signValid, null);
                        break;
                    case 2:
                        str = AirEncryption.Shares.DecrpytData(str, out signValid);
                        break;
                    case 3:
                        if (device != null)
                        {
                            str = AirHelper.GetDecryptString(str, device);
                        }
                        break;
                }
                body[CommonKeys.body] = JsonParser.ParseString(str);
            }
        }
  }
}
