/*
 * Runs a periodic ping over the shared AirSocket and restarts the push connection when pings keep
 * failing. StartHeartBeat derives a period from the config and arms a timer whose ticks call
 * DoSendPacket. Each tick pings and retries on failure, then either rearms the timer or shuts it
 * down through StopHeartBeat and asks the socket to restart. The timer field serves as the running
 * marker that start, stop and the tick handler check.
 */
using System.Timers;

namespace GarroVik
{
    public class PushHeartBeatMgr
    {
        /// <summary>
        /// Non-null exactly while a heartbeat is armed. StartHeartBeat ignores calls while it is
        /// set, and StopHeartBeat nulls it so that a tick in progress does not rearm it.
        /// </summary>
        private Timer heartBeatTimer;
        private AirPushConfig mAirPushConfig;
        private AirSocket mAirSocket;
        private bool mHasStarted;
        private static PushHeartBeatMgr shares;
        private static readonly object Lock = new object();

        public static PushHeartBeatMgr Shares
        {
            get
            {
                if (shares == null)
                    lock (Lock)
                    {
                        if (shares == null) shares = new PushHeartBeatMgr();
                    }

                return shares;
            }
        }

        private PushHeartBeatMgr()
        {
        }

        /// <summary>
        /// Only a flag: setting it neither starts nor stops the timer.
        /// </summary>
        public bool HasStarted
        {
            get => mHasStarted;
            set => mHasStarted = value;
        }

        /// <summary>
        /// A second call while the timer exists changes nothing, not even the stored config; call
        /// StopHeartBeat first to apply a new config.
        /// </summary>
        public void StartHeartBeat(AirPushConfig config)
        {
            if (heartBeatTimer == null)
            {
                mAirPushConfig = config;
                // The period is PingInterval minus twice PingTimeout; a result of zero or less resets
                // PingInterval to 300, e.g. interval 60 with timeout 40 gives 300 - 80 = 220 s. Where
                // even 300 leaves no room (timeout above 150), the period is the whole 300 s.
                if (mAirPushConfig.PingInterval - mAirPushConfig.PingTimeout * 2 <= 0)
                    mAirPushConfig.PingInterval = 300;
                int period = mAirPushConfig.PingInterval - mAirPushConfig.PingTimeout * 2;
                heartBeatTimer = new Timer();
                // Timers.Timer takes milliseconds, so the period in seconds is scaled, e.g.
                // interval 120 with timeout 20 gives 80 s, or 80000 ms.
                heartBeatTimer.Interval = (period > 0 ? period : mAirPushConfig.PingInterval) * 1000;
                heartBeatTimer.Elapsed += DoSendPacket;
                heartBeatTimer.Start();
                mHasStarted = true;
            }
        }

        public void StopHeartBeat()
        {
            mHasStarted = false;
            if (heartBeatTimer != null)
            {
                heartBeatTimer.Elapsed -= DoSendPacket;
                heartBeatTimer.Stop();
                heartBeatTimer.Dispose();
                heartBeatTimer = null;
            }
        }

        private AirSocket AirSocket
        {
            get
            {
                if (mAirSocket == null) mAirSocket = AirSocket.Shares;
                return mAirSocket;
            }
        }

        private void DoSendPacket(object sender, ElapsedEventArgs e)
        {
            // The timer is paused for the probe because the pings and retry waits can outlast the
            // period; otherwise ticks raised on pool threads could overlap.
            if (heartBeatTimer != null) heartBeatTimer.Stop();
            if (!PingServer())
            {
                //未收到pong，重试若干次后重启推送连接
                var pingResult = false;
                // After the first failure, up to PingFailTry more pings are made, with a wait
                // after each failure. PingFailTry 2 allows three pings in all; zero or less means
                // one failure already restarts.
                for (var i = 0; i < mAirPushConfig.PingFailTry; i++)
                {
                    if (PingServer())
                    {
                        pingResult = true;
                        break;
                    }

                    Utility.WaitSeconds(mAirPushConfig.PingFailTryInterval);
                }

                if (!pingResult)
                {
                    Log.Information("第二次探测PingServer失败...Disconnect...");
                    // Stopping first nulls the timer, so the rearm below is skipped and the
                    // heartbeat stays off until StartHeartBeat runs again.
                    StopHeartBeat();
                    AirSocket.RestartPushServer("pong timeout");
                }
            }

            if (heartBeatTimer != null) heartBeatTimer.Start();
        }

        private bool PingServer()
        {
            return AirSocket.SendPushHeartBeat(mAirPushConfig.PingTimeout);
        }
    }
}
