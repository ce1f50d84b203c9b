/*
 * Runs a TCP listener on the machine's address and hands each accepted connection to a background
 * transfer task. StartThread picks a free port, publishes it through the static FILE_SERVER_PORT,
 * starts listening, then loops accepting sockets while m_is_opened is set and AirSocket reports a
 * connection. Each client becomes a ThreadManager entry whose key starts with "FileTransfer", the
 * same string StopTasks passes to AbortAll, so a failure closes the listener and aborts those
 * transfer threads together.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using Serilog;

namespace GarroVik
{
    public class AirFileServer
    {
        private static AirFileServer m_sharedFileServer = null;
        private TcpListener m_tcpListener;

        public static string FILE_SERVER_PORT = "65411";

        private AirFileServer()
        {
        }

        /// <summary>
        /// Creates the single instance on first access and returns it afterwards.
        /// </summary>
        public static AirFileServer Shares
        {
            get
            {
                if (m_sharedFileServer == null)
                {
                    m_sharedFileServer = new AirFileServer();
                }
                return m_sharedFileServer;
            }
        }

        bool m_is_opened = false;

        public void Start()
        {
        }

        void StopTasks()
        {
            if (m_tcpListener != null)
            {
                try
                {
                    m_tcpListener.Stop();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    System.Console.WriteLine("StopListener: " + e.ToString());
                }
            }
            ThreadManager.Shares.AbortAll("FileTransfer");
        }

        public void Stop()
        {
        }

        public void StartThread()
        {
            try
            {
                string m_HOST = Common.GetIPAddress();
                Log.Information("FileServer", m_HOST);
                // Without a usable local address nothing is started and FILE_SERVER_PORT keeps its
                // old value.
                if (string.IsNullOrEmpty(m_HOST))
                {
                    return;
                }
                int m_PORT = GetValidPort();
                // The port is stored before listening starts and before PushPCInfo is called.
                FILE_SERVER_PORT = "" + m_PORT;
                IPAddress m_ip;
                if (!IPAddress.TryParse(m_HOST, out m_ip))
                {
                    return;
                }

                m_tcpListener = new TcpListener(m_ip, m_PORT);
                m_tcpListener.Start();

                AirSocket.Shares.PushPCInfo();
                while (m_is_opened)
                {
                    try
                    {
                        Log.Information("AcceptSocket", m_HOST, m_PORT);

                        if (AirSocket.Shares.IsConnected == false)
                        {
                            break;
                        }

                        // The predicate is always false, so this simply waits the full 100 ms
                        // before each accept.
                        System.Threading.SpinWait.SpinUntil(() =>
                        {
                            return false;

                        }, 100);
                        
                        
                        // Blocks until a client connects; its buffers are then set to 30720 bytes
                        // and both timeouts to 5000 ms.
                        Socket client = m_tcpListener.AcceptSocket();
                        client.SendBufferSize = 1024 * 30;
                        client.ReceiveBufferSize = 1024 * 30;

                        client.ReceiveTimeout = 5000;
                        client.SendTimeout = 5000;
                        Log.Information("AftClient.Blocking", client.Blocking, client.RemoteEndPoint.ToString());

                        // The millisecond timestamp keeps each key distinct per accept, while the
                        // prefix ties it to StopTasks.
                        string key = "FileTransfer" + DateTimeHelper.CurrentUnixMilliseconds;
                        ThreadManager.Shares.Add(key, delegate { TransferManager.Shares.Add(new TaskSocket(client)); }, null);
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch
                    {
                        // Any other failure tears down the listener and transfer threads and, if
                        // the server is still marked open, queues a fresh StartThread run instead
                        // of continuing this loop.
                        StopTasks();
                        if (m_is_opened)
                        {
                            ThreadManager.Shares.Add("AirFileServer.StartThread", StartThread, true);
                        }
                        break;
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (SocketException e)
            {
                Log.Warning(e, "SocketException");
            }
            finally
            {
                // Runs on every exit, including the early returns, so the null check covers the
                // case where no listener was ever created.
                if (m_tcpListener != null)
                {
                    m_tcpListener.Stop();
                }
            }
        }

        /// <summary>
        /// Probes ports upward from 30001 by running lsof through bash, waiting 100 ms before each
        /// probe; empty output means nothing holds the port. For example, if 30001 is busy and
        /// 30002 is free, 30002 is returned. If the command throws, the candidate reached so far is
        /// returned unchecked.
        /// </summary>
        private int GetValidPort()
        {
            int startPort = 30000;
            try
            {
                bool isValid = false;
                do
                {
                    System.Threading.SpinWait.SpinUntil(() =>
                    {
                        return false;

                    }, 100);
                    startPort++;
                    isValid = false;

                    string status = AirHelper.DoTaskAndReturn("/bin/bash",
                        "-c",
                        "lsof -i tcp:"+ startPort).Replace("\n", "");
                    isValid = !status.IsEmpty();
                    System.Console.WriteLine("port:" + status);
                } while (isValid);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                Log.Warning(e, "Exception");
            }

            return startPort;
        }
    }
}
