/*
 * Keeps one shared LivingClient per living ID in a static dictionary guarded by _lockLiving,
 * creating each client on its first request with the LivingUrlWss value current at that moment.
 * DisposeAll calls Stop(true) on every cached client but leaves them all in the dictionary.
 */
using quameVik.Data;
using quameVik.DeviceManage;
using quameVik.DeviceMessage;
using quameVik.Transfers.Living;
using quameVik.WeChat;
using System;
using System.Collections.Generic;

namespace quameVik.Android
{
    public class MyLiving
    {
        public static event EventHandler<LivingArgs> LivingCallback;
        public static string LivingUrlHost;
        public static string LivingUrlWss;
        public static string LivintUrlOrigin;

        private static string _id = string.Empty;
        /// <summary>
        /// 默认运营ID,无需二次确认
        /// </summary>
        public static string DefaultLivingID
        {
            get
            {
                // An empty UniqueID is not cached, so it is read again on the next access.
                if (string.IsNullOrEmpty(_id))
                {
                    _id = AirSetting.UniqueID;
                }
                return _id;
            }
        }


        private static object _lockLiving = new object();
        private static Dictionary<string, LivingClient> _livingClients =
             new Dictionary<string, LivingClient>();

        /// <summary>
        /// Starts all three URL fields as empty strings rather than null.
        /// </summary>
        static MyLiving()
        {
            LivingUrlHost = string.Empty;
            LivingUrlWss = string.Empty;
            LivintUrlOrigin = string.Empty;
        }

        public static LivingClient GetLivingClient(string livingID)
        {
            LivingClient cl = null;
            // Lookup and insert happen under one lock, so two threads asking for the same new ID
            // get the same client.
            lock (_lockLiving)
            {
                if (_livingClients.ContainsKey(livingID))
                {
                    cl = _livingClients[livingID];
                }
                else
                {
                    cl = new LivingClient(livingID);
                    // WssUrl is assigned only when a client is created, so later changes to
                    // LivingUrlWss leave clients already in the dictionary unchanged here.
                    cl.WssUrl = MyLiving.LivingUrlWss;
                    _livingClients[livingID] = cl;
                }
            }

            return cl;
        }
        public static void DisposeAll()
        {
            foreach (var item in _livingClients.Values)
            {
                item.Stop(true);
            }
        }
    }
}
