/*
 * Runs a small HTTP endpoint on localhost port 29006 on a background thread and answers a /check
 * probe with a JSON result. Start sets the shared started flag and launches the listen loop once.
 * Stop only clears the flag, which the loop checks between requests. The loop retries a failed
 * bind with growing waits, then serves one request at a time until it is stopped, the socket layer
 * terminates, or a request throws.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Threading;

namespace GarroVik
{
	public static class AirLocalHttpServer
	{
		private const string Address = "http://localhost:29006/";
		private static bool started;

		public static void Start()
		{
			lock (Address)
			{
				// The flag is tested and set under the lock, so two callers cannot start two
				// listen threads.
				if (!started)
				{
					started = true;
					ThreadStartListen();
				}
			}
		}

		public static void Stop()
		{
			started = false;
		}

		private static void ThreadStartListen()
		{
			ThreadManager.ShareInstance.Start("AirLocalHttpServer.ThreadStartListen", delegate
			{
				StartListen();
			});
		}

		private static void StartListen()
		{
			try
			{
				int wait = 1000;

                while (true  && started && !AirSocket.ShareInstance.IsTerminate)
				{
					SpinWait.SpinUntil(() => false, wait);

					var listener = new HttpListener();
					listener.Prefixes.Add(Address);

					try
					{
						listener.Start();
					}
					catch (Exception)
					{
						// Binding failures double the wait up to 16 seconds: 1000, 2000, 4000,
						// 8000, then 16000 ms between attempts.
						wait = Math.Min(16000, wait * 2);
						continue;
					}

					wait = 1000;

					while (true && !AirSocket.ShareInstance.IsTerminate)
					{
						try
						{
							// GetContext blocks, so a Stop takes effect only after the next
							// request has been handled.
							if (started)
							{
								AwaitRequest(listener);
							}
							else
							{
								listener.Close();
								break;
							}
							
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "AirLocalHttpServer.StartListen.AwaitRequest");
							// After an error the listener is stopped, and the next outer pass
							// creates a new one.
							listener.Stop();
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirLocalHttpServer.StartListen");
			}
		}

		private static void AwaitRequest(HttpListener listener)
		{
			try
			{
				if (listener != null && listener.IsListening)
				{
					HttpListenerContext context = listener.GetContext();

					if (context == null)
					{
						Console.WriteLine("AwaitRequest context is null!");
						return;
					}

					HttpListenerRequest request = context.Request;

					if (request == null)
					{
						Console.WriteLine("AwaitRequest request is null!");
						return;
					}

					HttpListenerResponse response = context.Response;

					if (response != null && request.HttpMethod == "GET")
					{
						// A request is accepted when its own path or its referrer's path is
						// /check. Every other request gets an invalid_request body.
						if (request.Url.AbsolutePath == "/check" || (request.UrlReferrer != null && request.UrlReferrer.AbsolutePath == "/check"))
						{
							JsonObject resultJson = new JsonObject { { "result", 1 } };
							SendResponse(response, resultJson);
							return;
						}
					}

					Send404(response);
				}
				else
				{
					Console.WriteLine("AwaitRequest listener not islistening!");
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirLocalHttpServer.AwaitRequest");
			}
        }

        private static void SendResponse(HttpListenerResponse response, JsonObject body)
		{
			Console.WriteLine("SendResponse->{0}", JsonParser.SaveString(body));
			byte[] resultBytes = Encoding.UTF8.GetBytes(JsonParser.SaveString(body));
			response.ContentLength64 = resultBytes.Length;
            response.ContentType = "application/json";
            // The wildcard CORS header lets a page from any origin read the JSON reply.
            response.Headers.Add("Access-Control-Allow-Origin", "*");
			response.OutputStream.Write(resultBytes, 0, resultBytes.Length);
			response.OutputStream.Close();
			response.Close();
		}

		private static void Send404(HttpListenerResponse response)
		{
			JsonObject body = new JsonObject { { "type", "invalid_request" } };
			SendResponse(response, body);
		}

		private static void kill(string name)
		{
			Process current = Process.GetCurrentProcess();
			var all = Process.GetProcessesByName(name);


			// Every process with the given name except this one is killed. A failure on one is
			// logged and the rest are still tried.
			foreach (var p in all)
			{
                if (p.Id == current.Id)
                    continue;
                

				try
				{
					p.Kill();
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "AirLocalHttpServer.kill");
					continue;
				}
			}

		}
	}
}
