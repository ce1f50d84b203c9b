/*
 * Runs a background HTTP responder on localhost port 8080. A GET for the root path gets a small
 * JSON version object, and every other request gets a JSON 404 body. Start sets the shared
 * isRunning_ flag and hands Port8080ToHttpCore to a named thread. That loop creates a listener,
 * serves one request per pass through _listen_port8080, and builds a new listener after a failure.
 * Stop clears the flag, and the loop reads it between requests.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace GarroVik
{
    public static class AirLocalHttpServer
    {
        private const string Port8080Prefix = "http://localhost:8080/";

        private static bool isRunning_ = false;

        public static void Start()
        {
            // The flag is tested and set inside the lock, so two callers at the same time start
            // only one listening thread; a call while already running does nothing.
            lock (Port8080Prefix)
            {
                if (!isRunning_)
                {
                    isRunning_ = true;
                    Port8080ToHttp();
                }
            }
        }

        /// <summary>
        /// Only clears the flag. The worker sees it after the blocking GetContext in
        /// _listen_port8080 returns, so the thread ends after the next request or listener failure,
        /// not at once.
        /// </summary>
        public static void Stop()
        {
            isRunning_ = false;
        }

        //启动http监听8080端口，返回版本请求
        private static void Port8080ToHttp()
        {
            ThreadManager.Shares.Start(
                 "hlep_serv_listen",
                new ThreadStart(Port8080ToHttpCore),
                null);
        }
        private static void Port8080ToHttpCore()
        {
            try
            {
                // Delay before each listener attempt, the first one included. It doubles after
                // each failed Start and stops growing at 16 seconds (1000, 2000, 4000, 8000,
                // 16000, 16000 ms), and goes back to 1000 once Start succeeds.
                int sleepTime = 1000;
                while (true)
                {
                    if (!isRunning_ ||
                        AirSocket.Shares.IsTerminate)
                        break;

                    // The predicate is never true, so SpinUntil just waits out the full timeout.
                    SpinWait.SpinUntil(() => false, sleepTime);

                    HttpListener port8080Listener = new HttpListener();
                    port8080Listener.Prefixes.Add(Port8080Prefix);

                    try
                    {
                        port8080Listener.Start();
                    }
                    catch (Exception)
                    {
                        sleepTime =
                            Math.Min(1000 * 16, sleepTime * 2);
                        continue;
                    }

                    //正常状态
                    sleepTime = 1000;
                    // Serves one request per pass; leaving this loop closes the listener, and the
                    // outer loop builds a fresh one after the delay.
                    while (true)
                    {
                        if (AirSocket.Shares.IsTerminate)
                            break;

                        try
                        {
                            if (isRunning_ == false)
                                break;

                            _listen_port8080(port8080Listener);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning(ex, "HTTP 服务中断，两秒钟后重试", new object[0]);
                            port8080Listener.Stop();
                            break;
                        }
                    }
                    port8080Listener.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "SocketServer.heart_beat", new object[0]);
            }
        }
        private static void _listen_port8080(HttpListener hlisten)
        {
            try
            {
                if (hlisten != null && hlisten.IsListening)
                {
                    // GetContext blocks until a request arrives, which is why the running flag is
                    // only checked again between requests.
                    HttpListenerContext hc = hlisten.GetContext();
                    if (hc == null)
                    {
                        Console.WriteLine("HttpListenerContext is null!");
                        return;
                    }

                    HttpListenerRequest hreq = hc.Request;
                    if (hreq == null)
                    {
                        Console.WriteLine("HttpListenerRequest is null!");
                        return;
                    }

                    HttpListenerResponse hr = hc.Response;

                    if (hr != null &&
                        hreq.HttpMethod == "GET")
                    {
                        // A GET for the root, or any GET whose Referer header has the root path,
                        // gets {"version":1}; the null-conditional sends requests with no Referer
                        // to the 404 path.
                        if (hreq.Url.AbsolutePath == "/" ||
                            hreq.UrlReferrer?.AbsolutePath == "/")
                        {
                            JsonObject jvalue = new JsonObject() {
                                { "version", 1 }};
                            Response_hlep_Port8080WithData(hr, jvalue);
                            return;
                        }
                    }

                    // Non-GET requests and other paths end up here; the body says 404, but no
                    // StatusCode is set, so the HTTP status stays at the response default.
                    Respond404Port8080(hr);
                }
                else
                {
                    Console.WriteLine("HttpListener is stoping!");
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions are logged and swallowed here, so the serving loop keeps the same
                // listener for the next request.
                Log.Warning(ex, "",
                    new object[0]);
            }
        }

        //响应http请求
        private static void Response_hlep_Port8080WithData(HttpListenerResponse hr,
            JsonObject data)
        {
            Console.WriteLine("Response: {0}",
                JsonParser.SaveString(data));
            
            byte[] buffer =
                Encoding.UTF8.GetBytes(JsonParser.SaveString(data));

            // The length must be the UTF-8 byte count, not the string length, because non-ASCII
            // text encodes to more bytes than characters.
            hr.ContentLength64 = buffer.Length;
            hr.ContentType = "application/json";
            hr.AppendHeader("Access-Control-Allow-Origin","*");
            hr.OutputStream.Write(buffer, 0, buffer.Length);

            hr.OutputStream.Close();
            hr.Close();
        }
        private static void Respond404Port8080(HttpListenerResponse hr)
        {
            JsonObject data = new JsonObject() {
                { "status", "404!" }
            };

            Response_hlep_Port8080WithData(hr, data);
        }

        /// <summary>
        /// Kills every running process with the given name except the current one, logging and
        /// skipping any that cannot be killed.
        /// </summary>
        private static void PostCmdProcess(string processName)
        {
            Process current = Process.GetCurrentProcess();    //获取当前正在运行的进程   
            Process[] myProcesses = Process.GetProcessesByName(processName);    //获取正在运行的名称为xxx的所有进程 
            foreach (Process process in myProcesses)
            {
                if (process.Id != current.Id)             //如果枚举得到的进程ID号不等当前进程ID号   
                {
                    //杀掉已运行的同名进程（即后运行的    
                    //同名进程自动关闭，保障只有一      
                    //个进程在运                        
                    try
                    {
                        process.Kill();
                    }
                    catch (Exception ex)
                    {
                        Log.Warning(ex, "PostCmdProcess.Kill", new object[0]);
                    }
                }
            }
        }
    }
}
