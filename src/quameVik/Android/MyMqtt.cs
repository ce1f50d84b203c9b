/*
 * Keeps one MQTTnet factory whose event logger forwards diagnostic messages to the log file, and
 * caches the clients it creates under a hash of their connection values. GetMqtt only looks up a
 * cached client, while CreateMqtt also creates one when it is missing, and RemoveMqtt drops a
 * client by reference. The class also maps a device type and feature to a remote device type, and
 * keeps a pid-to-command table whose entries GetCmd hands out once.
 */
using quameVik.CoreFoundation;
using MQTTnet.Client;
using MQTTnet.Diagnostics;
using System;
using System.Collections.Generic;

namespace quameVik.Android
{
    public class MyMqtt
    {
        static MQTTnet.Diagnostics.MqttNetEventLogger mqttNetLogger;
        static MQTTnet.MqttFactory _factory;
        public static MQTTnet.MqttFactory Factory => _factory;

        static readonly object lockerMqttDev = new object();

        static Dictionary<string, MqttRTCClient> dictMqttRTCClient = new Dictionary<string, MqttRTCClient>();

        static readonly object lockerMqttClient = new object();
        static Dictionary<string, MQTTnet.Client.MqttClient> dictMqttClient = new Dictionary<string, MQTTnet.Client.MqttClient>();
        static Dictionary<string, string> dictMqttPid = new Dictionary<string, string>();

        /// <summary>
        /// Runs once before the class is first used. The logger is subscribed before the factory is
        /// built around it, so clients from this factory report their diagnostics through
        /// MqttNetLogger_LogMessagePublished.
        /// </summary>
        static MyMqtt()
        {
            mqttNetLogger = new MQTTnet.Diagnostics.MqttNetEventLogger(null);
            mqttNetLogger.LogMessagePublished += MqttNetLogger_LogMessagePublished;
            _factory = new MQTTnet.MqttFactory(mqttNetLogger);
        }

        private static void MqttNetLogger_LogMessagePublished(object sender, MqttNetLogMessagePublishedEventArgs e)
        {
            dd("", e.LogMessage.Message, true);
        }

        /// <summary>
        /// Only txt is written, with an empty category; client and isdd do not change the output.
        /// </summary>
        static void dd(string client, string txt, bool isdd = true)
        {
            MyLog.LogFile(txt, string.Empty);
        }

        /// <summary>
        /// Passes autoCreate false, so it returns null when no client is cached for these five
        /// values.
        /// </summary>
        public static MQTTnet.Client.MqttClient GetMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd) {
            return CreateMqtt(mqttUrl, mqttPort, mqttClientID, mqttUserName, mqttPwd, false);
        }

        /// <summary>
        /// Calls with the same five values share one instance. Changing any one of them, the
        /// password included, gives a separate client.
        /// </summary>
        public static MQTTnet.Client.MqttClient CreateMqtt(string mqttUrl, int mqttPort, string mqttClientID, string mqttUserName, string mqttPwd,bool autoCreate=true)
        {
            MQTTnet.Client.MqttClient mqttClient = null;
            lock (dictMqttClient)
            {
                // The key is the MD5 hex of the values joined by colons; for example host "h",
                // port 1883, id "c", user "u" and password "p" hash "h:1883:c:u:p".
                var key = quameVik.CoreFoundation.Common.GetMd5Hex($"{mqttUrl}:{mqttPort}:{mqttClientID}:{mqttUserName}:{mqttPwd}");
                if (dictMqttClient.ContainsKey(key))
                {
                    mqttClient = dictMqttClient[key];
                }
                else if (autoCreate) {
                    mqttClient = _factory.CreateMqttClient() as MQTTnet.Client.MqttClient;
                    dictMqttClient[key] = mqttClient;
                }
            }
            return mqttClient;
        }

        public static void RemoveMqtt(MQTTnet.Client.MqttClient mqtt) {
            if (mqtt == null) {
                return;
            }
            // Uses the same lock object as CreateMqtt, and the lock covers the whole foreach. The
            // loop stops right after Remove because enumerating a modified Dictionary further
            // throws InvalidOperationException.
            lock (dictMqttClient)
            foreach (var item in dictMqttClient) {
                if (item.Value == mqtt) {
                    dictMqttClient.Remove(item.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// The enum name is lowercased and tested for substrings in a fixed order, and the first
        /// match wins. "android" gives the Android pair, split by whether featureType is Camera,
        /// while "mac" gives the PC pair and "phone" or "ios" gives the IOS pair. "webcast" gives
        /// WebCast whatever the feature, and anything else stays Unknown.
        /// </summary>
        public static RTCRemoteDeviceType GetRemoteDeviceType(MqttDeviceType deviceType,MqttFeatureType featureType) {
            RTCRemoteDeviceType ret = RTCRemoteDeviceType.Unknown;
            string deviceTypeStr = deviceType.ToString().ToLower();
            if (deviceTypeStr.Contains("android"))
            {
                if (featureType == MqttFeatureType.Camera)
                {
                    ret = RTCRemoteDeviceType.AndroidCamera;
                }
                else {
                    ret = RTCRemoteDeviceType.AndroidDesktop;
                }
            }
            else if (deviceTypeStr.Contains("mac"))
            {
                if (featureType == MqttFeatureType.Camera)
                {
                    ret = RTCRemoteDeviceType.PCCamera;
                }
                else {
                    ret = RTCRemoteDeviceType.PCDesktop;
                }
            }
            else if (deviceTypeStr.Contains("phone") || deviceTypeStr.Contains("ios"))
            {
                if (featureType == MqttFeatureType.Camera)
                {
                    ret = RTCRemoteDeviceType.IOSCamera;
                }
                else {
                    ret = RTCRemoteDeviceType.IOSDesktop;
                }
            }
            else if (deviceTypeStr.Contains("webcast"))
            {
                ret = RTCRemoteDeviceType.WebCast;
            }
            return ret;
        }

        /// <summary>
        /// Returns Auto for every device type without reading the argument.
        /// </summary>
        public static RTCRemoteVideoRotateMode GetRemoteVideoRotateMode(RTCRemoteDeviceType deviceType) {
            return RTCRemoteVideoRotateMode.Auto;
        }

        /// <summary>
        /// Null or empty pids are ignored, and storing an existing pid overwrites its command.
        /// </summary>
        public static void AddPid(string pid,string cmd) {
            try
            {
                if (string.IsNullOrEmpty(pid))
                {
                    return;
                }
                dictMqttPid[pid] = cmd;
            }
            catch (Exception ex) {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// A null pid makes ContainsKey throw ArgumentNullException, which is caught and printed,
        /// so the call has no effect.
        /// </summary>
        public static void RemovePid(string pid) {
            try
            {
                if (dictMqttPid.ContainsKey(pid))
                {
                    dictMqttPid.Remove(pid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Reads and removes in one step, so a second call for the same pid returns an empty
        /// string, just as an unknown pid does.
        /// </summary>
        public static string GetCmd(string pid) {
            string ret = string.Empty;
            try
            {
                if (dictMqttPid.ContainsKey(pid))
                {
                    ret = dictMqttPid[pid];
                    dictMqttPid.Remove(pid);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
            return ret;
        }

    }
}
