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
            QkLBV3Y3AVs = new System.Timers.Timer()
            {
                Interval = 20000
            };
            QkLBV3Y3AVs.Elapsed += Check_Push_Connect;
            QkLBV3Y3AVs.Start();
            Log.Information("PUSH SERVER STARTED");
        }

        private void StopPushCheckTimer()
        {

            try
            {
                if (QkLBV3Y3AVs != null)
                {
                    QkLBV3Y3AVs.Elapsed -= Check_Push_Connect;
                    QkLBV3Y3AVs.Stop();
                    QkLBV3Y3AVs.Dispose();
                    QkLBV3Y3AVs = null;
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
                if (bZRBVvy4HQ8 != AirPushConnectState.Connecting &&
                    bZRBVvy4HQ8 != AirPushConnectState.ReConnecting &&
                    bZRBVvy4HQ8 == AirPushConnectState.Connected &&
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
                if (sFLBSZH8MCe != null)
                {
                    sFLBSZH8MCe.Opened -= on_ws_opened;
                    sFLBSZH8MCe.Closed -= on_ws_closed;
                    sFLBSZH8MCe.Error -= on_ws_error;
                    sFLBSZH8MCe.MessageReceived -= on_ws_message;
                    sFLBSZH8MCe.Close();
                }
                PushHeartBeatMgr.Shares.StopHeartBeat();
                sFLBSZH8MCe = null;
            }
            catch (Exception ex)
            {
                Log.Warning(ex,"Stopping Push");
            }

        }

        private void on_ws_opened(object sender, EventArgs e)
        {
            if (!sender.Equals(sFLBSZH8MCe))
                return;
            try
            {
                IZTBV8mHcUB = System.DateTime.Now;
                OnPushSocketOpened();
                StartPushCheckTimer();
                if (AirSetting.UseTCP)
                {
                    string accountKey = GetAcctKey();
                    string token = GetAcctKeyHash();
                    string enMessage = string.Format(Common.TCPSocket_Token, accountKey.Length, accountKey, token.Length, token, SMqBS1BZFJ7.Length, SMqBS1BZFJ7, AirCommon.GetMacAddress().Length, AirCommon.GetMacAddress());
                    sFLBSZH8MCe?.Send(enMessage);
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
            if (!sender.Equals(sFLBSZH8MCe))
                return;
            try
            {
                if ((DateTime.Now - IZTBV8mHcUB).TotalSeconds < 7)
                {
                    if (gstBVQbJk3w)
                    {
                        if (VllBVXgvuYo >= int.MaxValue)
                            VllBVXgvuYo = 0;
                        VllBVXgvuYo++;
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
                if (bZRBVvy4HQ8 == AirPushConnectState.Connecting || bZRBVvy4HQ8 == AirPushConnectState.ReConnecting)
                    OnCallBack(AirMsgType.WebSocketListenFail);
                else if (bZRBVvy4HQ8 == AirPushConnectState.Connected)
                    RestartPushServer("on_web_socket_closed");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "on_web_socket_closed");
            }
        }

        private void on_ws_error(object sender, ErrorEventArgs e)
        {
            if (!sender.Equals(sFLBSZH8MCe))
                return;
            try
            {
                UseUrlPushBack = !SCNetworkReachability.Shares.NetworkIsConnected;
                StopPushCheckTimer();
                Log.Information("on_ws_error: state: {0} ErrorEventArgs: {1} NetworkIsConnected: {2}", bZRBVvy4HQ8, e.ToString(), SCNetworkReachability.Shares.NetworkIsConnected);
                StopPush("on_ws_error");
                AirWatch.StopWait("show_connecting");
                if (bZRBVvy4HQ8 == AirPushConnectState.Connecting || bZRBVvy4HQ8 == AirPushConnectState.ReConnecting)
                    Handle_Connect_Fail_Message(AirErrorCode.ConnectPushSocket, e.Exception.ToString(), string.Empty);
                else if (bZRBVvy4HQ8 == AirPushConnectState.Connected)
                    RestartPushServer("on_ws_error");
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "on_ws_error");
            }
        }

        private void on_ws_message(object sender, WebSocket4Net.MessageReceivedEventArgs e)
        {
            if (!sender.Equals(sFLBSZH8MCe))
                return;
            gtGBVdxKdrK.Enqueue(e.Message);
            while (gtGBVdxKdrK.Count > 0)
            {
                lock (vY2BV4oIC3u)
                {
                    if (gtGBVdxKdrK.Count > 0)
                    {
                        string message = gtGBVdxKdrK.Dequeue();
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
            return AirHelper.GetPCPushKey(enHBSsZtUsL?.AccountId ?? "");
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
