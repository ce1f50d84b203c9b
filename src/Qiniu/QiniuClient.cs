using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GarroVik;

namespace Qiniu
{
	/// <summary>
	/// Uploads a task's file to Qiniu in blocks with Qiniu's resumable upload over HTTP: each block
	/// is made (mkblk) with its first chunk and filled (bput) chunk by chunk, then the file is made
	/// (mkfile) from every block's last context. Blocks already OK in the task's BlkputExtra are
	/// kept, so a restarted upload resumes.
	/// </summary>
	public class QiniuClient : IClient
	{
		public event TaskActionDelegate TaskUpdate;

		public BlkputExtra Extra { get; set; }

		/// <summary>
		/// The upload host, the program's Qiniu address; bput goes to the host a block's reply
		/// names.
		/// </summary>
		public string UpHost { get; set; }

		private TaskInfo _task;
		private HttpWebRequest _request;
		private volatile bool _stopped;

		public QiniuClient(TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			_task = task;
			Extra = task.BlockExtra;
			TaskUpdate = taskUpdate;
			UpHost = AirSetting.UrlQiniu;
		}

		/// <summary>
		/// Sends the blocks not yet OK, in order, while the task stays started; a block that still
		/// fails after Extra.TryTimes attempts fails the task. The file is made only when every
		/// block is OK.
		/// </summary>
		public void Start()
		{
			_task.CompleteBlockSize = 0;
			bool allSent = true;
			foreach (BlkputRet block in Extra.Blocks)
			{
				if (!block.OK)
				{
					if (_stopped || _task.Status != TaskStatusEnum.Start)
					{
						allSent = false;
						break;
					}
					if (!PutBlock(block))
					{
						allSent = false;
						onTaskUpdate(TaskStatusEnum.Failed);
						break;
					}
				}
				_task.CompleteBlockSize += block.Length;
				if (_task.FileSize > 0)
				{
					_task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
				}
				onTaskUpdate(_task);
			}
			if (allSent && !_stopped && _task.IsNotCancel && _task.Status != TaskStatusEnum.Failed)
			{
				onTaskUpdate(MakeFile() ? TaskStatusEnum.Completed : TaskStatusEnum.Failed);
			}
		}

		/// <summary>
		/// Ends the upload: the request in flight is aborted and no further block is sent.
		/// </summary>
		public void Stop()
		{
			_stopped = true;
			HttpWebRequest request = _request;
			if (request != null)
			{
				request.Abort();
			}
		}

		void onTaskUpdate(TaskStatusEnum status)
		{
			if (_task.IsNotCancel)
			{
				_task.Status = status;
				TaskUpdate?.Invoke(_task, EventArgs.Empty);
			}
		}

		void onTaskUpdate(TaskInfo task)
		{
			if (_task.IsNotCancel)
			{
				TaskUpdate?.Invoke(task, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Sends one block: mkblk with the first Extra.ChunkSize bytes (the whole block when
		/// ChunkSize is 0), then bput with each next chunk at the offset the server reports. On
		/// success the block keeps its last context, checksum and CRC and is OK.
		/// </summary>
		bool PutBlock(BlkputRet block)
		{
			byte[] data = new byte[block.Length];
			using (FileStream fs = File.OpenRead(_task.FilePath))
			{
				fs.Seek(block.Offset, SeekOrigin.Begin);
				int read = 0;
				while (read < data.Length)
				{
					int n = fs.Read(data, read, data.Length - read);
					if (n <= 0)
					{
						break;
					}
					read += n;
				}
			}
			int chunkSize = Extra.ChunkSize > 0 ? Extra.ChunkSize : data.Length;
			int tryTimes = Math.Max(1, Extra.TryTimes);
			for (int attempt = 0; attempt < tryTimes && !_stopped && _task.IsNotCancel; attempt++)
			{
				if (attempt > 0)
				{
					Thread.Sleep(1000);
				}
				int first = Math.Min(chunkSize, data.Length);
				CallRet ret = Post(string.Format("{0}/mkblk/{1}", UpHost, data.Length), data, 0, first, "application/octet-stream");
				Dictionary<string, string> reply = ret.OK ? ParseReply(ret.Response) : null;
				long sent = 0;
				while (reply != null)
				{
					long offset = Convert.ToInt64(reply["offset"]);
					// A reply that does not take the block further fails this attempt.
					if (offset <= sent)
					{
						break;
					}
					sent = offset;
					if (offset >= data.Length)
					{
						block.Ctx = reply["ctx"];
						block.CheckSum = reply["checksum"];
						block.Crc32 = Convert.ToUInt32(reply["crc32"]);
						block.IsSent = true;
						block.OK = true;
						return true;
					}
					string host = string.IsNullOrEmpty(reply["host"]) ? UpHost : reply["host"];
					int count = (int)Math.Min(chunkSize, data.Length - offset);
					ret = Post(string.Format("{0}/bput/{1}/{2}", host, reply["ctx"], offset), data, (int)offset, count, "application/octet-stream");
					reply = ret.OK ? ParseReply(ret.Response) : null;
				}
				_task.Error += string.Format("Qiniu block {0}: {1} {2}\n", block.Index, (int)ret.StatusCode, ret.Exception != null ? ret.Exception.Message : ret.Response);
			}
			return false;
		}

		/// <summary>
		/// mkfile: the file of FileSize bytes under the task's key, from the blocks' contexts in
		/// order, with the MIME type and the callback parameters (as x: variables) when given. The
		/// file's hash goes to the task's CloudHash.
		/// </summary>
		bool MakeFile()
		{
			StringBuilder url = new StringBuilder();
			url.AppendFormat("{0}/mkfile/{1}/key/{2}", UpHost, _task.FileSize, Base64URLSafe.Encode(_task.CloudKey));
			if (!string.IsNullOrEmpty(Extra.MimeType))
			{
				url.AppendFormat("/mimeType/{0}", Base64URLSafe.Encode(Extra.MimeType));
			}
			if (Extra.CallbackParams != null)
			{
				foreach (string name in Extra.CallbackParams.AllKeys)
				{
					url.AppendFormat("/{0}/{1}", name.StartsWith("x:", StringComparison.Ordinal) ? name : "x:" + name, Base64URLSafe.Encode(Extra.CallbackParams[name]));
				}
			}
			List<string> contexts = new List<string>();
			foreach (BlkputRet block in Extra.Blocks)
			{
				contexts.Add(block.Ctx);
			}
			byte[] body = Encoding.UTF8.GetBytes(string.Join(",", contexts));
			CallRet ret = Post(url.ToString(), body, 0, body.Length, "text/plain");
			if (!ret.OK)
			{
				_task.Error += string.Format("Qiniu mkfile: {0} {1}\n", (int)ret.StatusCode, ret.Exception != null ? ret.Exception.Message : ret.Response);
				return false;
			}
			Dictionary<string, string> reply = ParseReply(ret.Response);
			if (reply != null && reply["hash"].Length > 0)
			{
				_task.CloudHash = reply["hash"];
			}
			return true;
		}

		/// <summary>
		/// One authorised POST (Authorization: UpToken) of count bytes of data from offset; the
		/// status and reply text, or the error when no reply came.
		/// </summary>
		CallRet Post(string url, byte[] data, int offset, int count, string contentType)
		{
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				_request = request;
				request.Method = "POST";
				request.ContentType = contentType;
				request.Headers[HttpRequestHeader.Authorization] = "UpToken " + _task.CloudToken;
				request.ContentLength = count;
				request.Timeout = 60000;
				using (Stream stream = request.GetRequestStream())
				{
					stream.Write(data, offset, count);
				}
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					return new CallRet(response.StatusCode, reader.ReadToEnd());
				}
			}
			catch (WebException e) when (e.Response is HttpWebResponse)
			{
				HttpWebResponse response = (HttpWebResponse)e.Response;
				using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
				{
					return new CallRet(response.StatusCode, reader.ReadToEnd());
				}
			}
			catch (Exception e)
			{
				return new CallRet(0, e);
			}
			finally
			{
				_request = null;
			}
		}

		/// <summary>
		/// The reply's fields as text (ctx, checksum, crc32, offset, host, hash; a missing one is
		/// "", or "0" for the numbers); null when the reply is no JSON object.
		/// </summary>
		static Dictionary<string, string> ParseReply(string text)
		{
			JsonObject json = JsonParser.ParseString(text);
			if (json == null)
			{
				return null;
			}
			Dictionary<string, string> reply = new Dictionary<string, string>();
			foreach (string key in new string[] { "ctx", "checksum", "crc32", "offset", "host", "hash" })
			{
				reply[key] = json.ContainsKey(key) && json[key] != null ? json[key].ToString() : (key == "crc32" || key == "offset" ? "0" : string.Empty);
			}
			return reply;
		}
	}
}
