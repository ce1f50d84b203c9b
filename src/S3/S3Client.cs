/*
 * Uploads a local file as an S3-style multipart upload in 5 MB parts, skipping parts whose entries
 * in Extra.Blocks are already OK. Start walks the block list in order and reads each unfinished
 * part from disk. ResumableBlockPut retries Mkblock, which asks a server for signed headers and
 * then has CallWithBinary PUT the bytes and return the ETag that is stored on the block. After the
 * loop, Mkfile posts a CompleteMultipartUpload XML of part numbers and ETags. CallWithBinary
 * blocks its thread on _waitEvent while a connection runs on the main thread, and Stop cancels
 * that connection and releases the wait.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using System.Xml;
using System.Net;
using System.Threading.Tasks;
using Foundation;
using GarroVik;

namespace S3
{
	/// <summary>
	/// S3 client.
	/// </summary>
	public class S3Client : NSObject, IClient
	{
		/// <summary>
		/// The extra.
		/// </summary>
		public BlkputExtra Extra { get; set; }
		/// <summary>
		/// Shared by every step: supplies the file path, cloud key, token and bucket, and receives
		/// status, progress and error text.
		/// </summary>
		private TaskInfo _task;//传参数据
		/// <summary>
		/// 5 × 1024 × 1024 = 5,242,880 bytes; block_count divides by it.
		/// </summary>
		private const int BLOCKSIZE = 1 * 1024 * 1024 * 5;//Block的大小   5M
		/// <summary>
		/// Occurs when task update.
		/// </summary>
		public event TaskActionDelegate TaskUpdate;
		/// <summary>
		/// Starts unsignalled; CallWithBinary resets it and waits, and it is set by the connection
		/// delegate once the part leaves Start status, or by Stop.
		/// </summary>
		private System.Threading.ManualResetEvent _waitEvent = new System.Threading.ManualResetEvent(false);

		/// <summary>
		/// Initializes a new instance of the <see cref="S3.S3Client"/> class.
		/// </summary>
		/// <param name="task">Task.</param>
		/// <param name="taskUpdate">Task update.</param>
		public S3Client(TaskInfo task, TaskActionDelegate taskUpdate = null)
		{
			_task = task;
			// Extra is the block list that Start walks, ResumableBlockPut writes ETags into, and
			// Mkfile turns into the completion XML.
			Extra = _task.BlockExtra;
			TaskUpdate = taskUpdate;
		}

		/// <summary>
		/// Computes the S256.
		/// </summary>
		/// <returns>The S256.</returns>
		/// <param name="arrBytes">Arr bytes.</param>
		public static string ComputeSHA256(byte[] arrBytes)
		{
			// Hashes the whole part body; Mkblock sends the hex digest to the auth endpoint along
			// with the part number.
			var arrHash = (new SHA256Managed()).ComputeHash(arrBytes);
			return arrHash.ToHexString();
		}

		/// <summary>
		/// Block count.
		/// </summary>
		/// <returns>The count.</returns>
		/// <param name="fsize">Fsize.</param>
		private int block_count(long fsize){
			// Rounds up, so a 12,582,912-byte file gives 2.4 → 3 blocks, exactly 10 MB gives 2,
			// and 0 bytes gives 0.
			return (int)Math.Ceiling(fsize * 1.0 / BLOCKSIZE);
		}

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void Start()
		{
			// Recounted from zero so that blocks uploaded in an earlier run are added back below
			// before new uploads begin.
			_task.CompleteBlockSize = 0;
			foreach(BlkputRet ret in Extra.Blocks){
				if(ret.OK){
					Log.Information("S3Client->Block {0} is already upload, total: {1}, size: {2}", ret.Index, Extra.Blocks.Length, ret.Length);
					_task.CompleteBlockSize += ret.Length;
					_task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
					onTaskUpdate(_task);
				}else{
					// A status other than Start stops the loop before any upload, leaving the
					// remaining blocks not OK.
					if(_task.Status != TaskStatusEnum.Start) break;
					Log.Information("S3Client->Start to upload block {0}, total: {1}, offset: {2}, length: {3}", ret.Index, Extra.Blocks.Length, ret.Offset, ret.Length);
					// Reads exactly this block's byte range from the file, opening it anew for
					// each block.
					byte[] buff = new byte[ret.Length];
					using(FileStream fs = File.OpenRead(_task.FilePath)){
						fs.Seek(ret.Offset, SeekOrigin.Begin);
						fs.Read(buff, 0, (int)ret.Length);	
					}
					// Can also throw, when the last retry throws, and that exception leaves Start.
					var body = ResumableBlockPut(buff, ret.Index);
					// The first failed block marks the task Failed, and later blocks are not
					// attempted.
					if(body == null || !body.OK) {
						onTaskUpdate(TaskStatusEnum.Failed);
						break;
					}
				}
			}
			// Completion runs unless the task was cancelled or marked Failed.
			if (_task.IsNotCancel && _task.Status != TaskStatusEnum.Failed)
			{
				_task.ProgressValue = (int)(_task.CompletedSize * 100 / _task.FileSize);
				onTaskUpdate(_task);
				var completeBlockResult = Mkfile();
				onTaskUpdate(completeBlockResult ? TaskStatusEnum.Completed : TaskStatusEnum.Failed);
			}
		}

		/// <summary>
		/// Stop this instance.
		/// </summary>
		public void Stop()
		{
			// Does nothing unless a part upload is in flight; setting the event releases
			// CallWithBinary's WaitOne, which then finds no response and returns an empty ETag.
			if(_conn != null){
				_conn.Cancel();
				_conn.Dispose();
				_conn = null;
				_waitEvent.Set();
			}
		}

		/// <summary>
		/// Raises the task update event.
		/// </summary>
		/// <param name="status">Status.</param>
		void onTaskUpdate(TaskStatusEnum status)
		{
			// For a cancelled task neither the status nor listeners are touched, so a later Failed
			// or Completed cannot replace the cancel state.
			if (_task.IsNotCancel)
			{
				_task.Status = status;
				TaskUpdate?.Invoke(_task, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raises the task update event.
		/// </summary>
		/// <param name="task">Task.</param>
		void onTaskUpdate(TaskInfo task)
		{
			// Passes on the given task, which may be the per-part child TaskInfo from
			// CallWithBinary rather than _task.
			if (_task.IsNotCancel) {
				if (TaskUpdate != null) {
					TaskUpdate(task, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Resumable the block put.
		/// </summary>
		/// <returns>The block put.</returns>
		/// <param name="body">Body.</param>
		/// <param name="blkIdex">Blk idex.</param>
		BlkputRet ResumableBlockPut(byte[] body,int blkIdex)
		{
			// Up to TryTimes attempts, with a one-second pause between them; a cancel ends the
			// loop before the next attempt.
			for(int i = 0; i < Extra.TryTimes; i ++){
				if(!_task.IsNotCancel) break;
				try{
					BlkputRet ret = Mkblock (body, blkIdex);
					if(ret != null) {
						// Written onto the shared entry, so Mkfile and later runs of Start see the
						// ETag and OK flag.
						Extra.Blocks [blkIdex].ETag = ret.ETag;
						Extra.Blocks [blkIdex].OK = ret.OK;
					}
				}catch(Exception e){
					// An exception on the final attempt is rethrown; earlier ones only cause a
					// retry.
					if(i == Extra.TryTimes - 1){
						throw e;
					}

					// The predicate is always false, so this simply waits the full 1000 ms.
					SpinWait.SpinUntil(() => false, 1000);
					continue;
				}
				// Success is judged by the entry's ETag, so a null result from Mkblock leads to a
				// retry.
				if (!Extra.Blocks[blkIdex].ETag.IsEmpty())
				{
					break;
				}
				if(i == Extra.TryTimes - 1){
					// Null tells Start that the block failed.
					return null;
				}
				SpinWait.SpinUntil(() => false, 1000);
			}
			// After a cancel break the entry is returned unchanged with OK still false; Start then
			// reports Failed, which onTaskUpdate ignores for a cancelled task.
			return Extra.Blocks[blkIdex];
		}
		/// <summary>
		/// Gets the part auth URL.
		/// </summary>
		/// <returns>The part auth URL.</returns>
		private string getPartAuthUrl()
		{
			if (_task.TransferFrom == AirTransferFrom.LogFile)
			{
				return AirSetting.UrlS3FeedbackAuthPart;
			}
			return AirSetting.UrlS3PartAuth;
		}

		/// <summary>
		/// Mkblock the specified firstChunk and blkIdex.
		/// </summary>
		/// <returns>The Mkblock.</returns>
		/// <param name="firstChunk">First chunk.</param>
		/// <param name="blkIdex">Blk idex.</param>
		BlkputRet Mkblock(byte[] firstChunk, int blkIdex)
		{
			// Arguments fill {0} cloud key, {1} part SHA-256, {2} part number and {3} token; part
			// numbers are 1-based, so block 0 is part 1, matching Mkfile.
			string authUrl = string.Format(getPartAuthUrl(), _task.CloudKey, ComputeSHA256(firstChunk), blkIdex + 1, _task.CloudToken);
            ExecuteResult authResult = WebHelper.ShareInstance.GetString(authUrl, 20);
			if(authResult.IsOk)
			{
				// This auth response is the JSON of signed headers that CallWithBinary reads.
				String authContent = authResult.ToString();
				String uploadUrl = string.Format(AirSetting.UrlS3PartUpload, _task.CloudBucket, _task.CloudKey, blkIdex + 1, _task.CloudToken);
				string etag = CallWithBinary(uploadUrl, authContent, firstChunk);
				// An auth failure or an empty ETag yields null, which ResumableBlockPut counts as
				// a failed attempt.
				if (!etag.IsEmpty()) {
					return new BlkputRet() { ETag = etag, OK = true };
				}
			}
			return null;
		}

		/// <summary>
		/// Mkfile this instance.
		/// </summary>
		bool Mkfile() 
		{
			bool isOK = false;
			string userId = AirSocket.ShareInstance.Invalid() ? "0" : AirSocket.ShareInstance.User.AccountId;
			StringWriter swSenderProp = new StringWriter();
			XmlWriter sXmlWriter = new XmlTextWriter(swSenderProp);
			sXmlWriter.WriteStartDocument();
			sXmlWriter.WriteStartElement("CompleteMultipartUpload");

			// Part numbers come from array position i + 1; null entries are skipped but do not
			// shift later numbers.
			for(int i = 0, len = Extra.Blocks.Length; i < len; ++i)
			{
				var blkResult = Extra.Blocks[i];
				if (blkResult != null)
				{
					sXmlWriter.WriteStartElement("Part");

					sXmlWriter.WriteStartElement("PartNumber");
					sXmlWriter.WriteString((i + 1).ToString());
					sXmlWriter.WriteEndElement();

					sXmlWriter.WriteStartElement("ETag");
					sXmlWriter.WriteString(blkResult.ETag);
					sXmlWriter.WriteEndElement();

					sXmlWriter.WriteEndElement();
				}
			}
			sXmlWriter.WriteEndElement();
			string strBody = swSenderProp.ToString();

			// The string is "url;mode"; [0] is the URL template and [1] the mode passed to the
			// POST, so the template must not itself contain ';'.
			String[] arrSplit = getPartCompleteUrl().Split(';');
			// Fills {0} cloud key, {1} token and {2} user id, which is "0" when the socket is
			// invalid.
			string completeUrl = string.Format(arrSplit[0], _task.CloudKey, _task.CloudToken, userId);
            ExecuteResult result = WebHelper.ShareInstance.PostDataForTextHtml(completeUrl, strBody,20,false,arrSplit[1]);
			if (result.IsOk)
			{
				var jsonObj = JsonParser.ParseString(result.ToString());
				// Success requires a JSON "code" of 1; a successful HTTP result alone is not
				// enough.
				isOK = jsonObj.GetInt("code") == 1;
			}else{
                Log.Information("S3Client.Mkfile-> Code={0},Message={1}", result.ReturnCode, result.Message);
            }
			return isOK;
		}
		private string getPartCompleteUrl()
		{
			// Log files use the feedback URL, both remote-support kinds use AirRSUrls, and
			// everything else uses the business URL.
			if (_task.TransferFrom == AirTransferFrom.LogFile)
			{
				return AirSetting.UrlS3FeedbackComplete + ";" + AirSetting.TokenInfo.Mode_Type;
			}
			else if(_task.TransferFrom == AirTransferFrom.RemoteSupport || _task.TransferFrom == AirTransferFrom.RemoteSupport_SR){
				return AirRSUrls.UrlS3PartRSComplete + ";" + AirRSUrls.TokenInfo.Mode_Type;
			}

            return AirSetting.UrlS3PartBizComplete + ";" + AirSetting.TokenInfo.Mode_Type;
		}

		/// <summary>
		/// Created on the main thread inside CallWithBinary and cleared by Stop.
		/// </summary>
		private NSUrlConnection _conn;
		/// <summary>
		/// Calls the with binary.
		/// </summary>
		/// <returns>The with binary.</returns>
		/// <param name="strUrl">String URL.</param>
		/// <param name="strAuth">String auth.</param>
		/// <param name="arrBytes">Arr bytes.</param>
		private string CallWithBinary(string strUrl, String strAuth, byte[] arrBytes)
		{
			string strEtag = string.Empty;
			try
			{
				// Any failure in parsing or reading these four headers is caught below and gives
				// an empty ETag.
				JsonObject objS3Auth = JsonParser.ParseString(strAuth);
				string auth = objS3Auth["Authorization"].ToString();
				string date = objS3Auth["Date"].ToString();
				string content_sha256 = objS3Auth["x-amz-content-sha256"].ToString();
				string x_amz_date = objS3Auth["x-amz-date"].ToString();
				long fileLength = arrBytes.Length;
				NSMutableData mutableData = new NSMutableData();
				NSMutableUrlRequest request = new NSMutableUrlRequest(NSUrl.FromString(strUrl));
				request.HttpMethod = "PUT";
				request["Date"] = date;
				request["X-amz-date"] = x_amz_date;
				request["x-amz-content-sha256"] = content_sha256;
				request["Authorization"] = auth;
				request["Content-Length"] = fileLength.ToString();
				request.CachePolicy = NSUrlRequestCachePolicy.UseProtocolCachePolicy;
				request.TimeoutInterval = 20;
				var ms = new MemoryStream(arrBytes, 0, arrBytes.Length);
				ms.Position = 0L;
				// An empty part is rejected before any request is made.
				if (ms.Length == 0)
				{
					throw new Exception("Stream is empty");
				}
				var data = NSData.FromStream(ms);
				if (data == null)
				{
					throw new Exception("data is null");
				}
				mutableData.AppendData(data);
				request.Body = mutableData;
					
				// AppendData copied the bytes into mutableData, so the stream and temporary NSData
				// can be released.
				ms.Dispose();
				data.Dispose();
    
				// Reset before starting so that a Set left over from a previous part does not end
				// this wait at once.
				_waitEvent.Reset();

				// A child TaskInfo sized to this part receives the connection's progress and final
				// status.
				TBUrlConnectionDelegate ucd = new TBUrlConnectionDelegate(new TaskInfo { FileSize = fileLength, IsBlockChild = true, Status = TaskStatusEnum.Start, Url=strUrl }, null, true);
				ucd.TaskUpdate += delegate (TaskInfo sender, EventArgs e) {
					onTaskUpdate(sender);
					// Any status other than Start ends the wait, whether the part finished or
					// failed.
					if (sender.Status != TaskStatusEnum.Start)
					{
						_waitEvent.Set();
					}
				};

				// Started from the main thread so that its delegate callbacks are delivered there
				// while this thread blocks.
				BeginInvokeOnMainThread(() => {
					_conn = NSUrlConnection.FromRequest(request, ucd);
					_conn.Start();
				});

				// No timeout; if this ran on the main thread, the queued start could never run and
				// the wait would never end.
				_waitEvent.WaitOne();

				NSHttpUrlResponse response = ucd.Response;
				if (response != null)
				{
					NSObject nsEtag;
					// A missing response or a missing ETag header leaves the empty string.
					if (response.AllHeaderFields.TryGetValue((NSString)"ETag", out nsEtag)) {
						strEtag = nsEtag.ToString();
					}
				}
			}
			catch(Exception ex)
			{
				// Errors accumulate in the task's Error text, and the empty return makes Mkblock
				// return null.
				_task.Error += ex + "\n";
				Log.Warning(ex, "S3Client.CallWithBinary");
			}
			return strEtag;
		}

	}
}
