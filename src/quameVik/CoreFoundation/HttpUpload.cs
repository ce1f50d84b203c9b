/*
 * Sends one local file to a URL as a multipart/form-data POST, streaming it in chunks and
 * reporting progress and completion through caller-supplied delegates. The caller builds an
 * instance with the paths, URL, callbacks and tag, then calls StartUpload, which blocks until the
 * response has been read. CancelUpload sets Cancel flags that the send loop checks between chunks.
 * One progress args object and one completed args object are created per instance and reused for
 * every callback.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace quameVik.CoreFoundation;

public class HttpUpload
{
	private string _pcPath;

	private string _phonePath;

	private string _postUrl;

	private object _tag;

	private HttpUploadProgressHandler _progressCallback;

	private HttpUploadCompletedHandler _completedCallback;

	private HttpUploadProgressEventArgs _progressArgs;

	private HttpUploadCompletedEventArgs _completedArgs;

	/// <summary>
	/// The setter copies the value into both args objects so callbacks see it. The constructor
	/// assigns the fields directly, so the args objects keep their empty defaults until a setter
	/// runs.
	/// </summary>
	public string PcPath
	{
		get
		{
			return _pcPath;
		}
		set
		{
			_progressArgs.PcPath = value;
			_completedArgs.PcPath = value;
			_pcPath = value;
		}
	}

	public string iPath
	{
		get
		{
			return _phonePath;
		}
		set
		{
			_progressArgs.PhonePath = value;
			_completedArgs.PhonePath = value;
			_phonePath = value;
		}
	}

	public object Tag
	{
		get
		{
			return _tag;
		}
		set
		{
			_progressArgs.Tag = value;
			_completedArgs.Tag = value;
			_tag = value;
		}
	}

	public HttpUpload(string pcPath, string postUrl, HttpUploadProgressHandler callBackProgress, HttpUploadCompletedHandler callBackCompleted, string phonePath, object tag)
	{
		_pcPath = string.Empty;
		_phonePath = string.Empty;
		_postUrl = string.Empty;
		_progressArgs = new HttpUploadProgressEventArgs(0, 0, string.Empty);
		_completedArgs = new HttpUploadCompletedEventArgs(string.Empty);
		_pcPath = pcPath;
		_postUrl = postUrl;
		_progressCallback = callBackProgress;
		_completedCallback = callBackCompleted;
		_phonePath = phonePath;
		_tag = tag;
	}

	/// <summary>
	/// Returns the server's response body. It returns an empty string when the upload was cancelled
	/// or any exception was thrown, and the completed callback still runs in both cases, with Error
	/// set on failure.
	/// </summary>
	public string StartUpload()
	{
		string result = string.Empty;
		try
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(new Uri(_postUrl));
			using FileStream fileStream = new FileStream(_pcPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			string boundary = "---------------------------" + DateTime.Now.Ticks.ToString("x", NumberFormatInfo.InvariantInfo);
			string header = BuildFormHeader(_pcPath, boundary);
			byte[] headerBytes = Encoding.UTF8.GetBytes(header);
			byte[] trailerBytes = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n");
			// Content-Length must cover exactly the header, file and trailer bytes; for example, a
			// 200-byte header, a 10000-byte file and a 40-byte trailer give 10240.
			int contentLength = headerBytes.Length + (int)fileStream.Length + trailerBytes.Length;
			// The buffer is at most 8192 bytes. An empty file gives a zero-length buffer, so the
			// first Read returns 0 and the loop is skipped.
			byte[] buffer = new byte[(int)Math.Min(8192L, fileStream.Length)];
			httpWebRequest.KeepAlive = false;
			httpWebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
			httpWebRequest.ContentLength = contentLength;
			httpWebRequest.Timeout = 1800000;
			httpWebRequest.Method = "POST";
			_progressArgs.Total = contentLength;
			Stream requestStream = httpWebRequest.GetRequestStream();
			requestStream.Write(headerBytes, 0, headerBytes.Length);
			int bytesRead = fileStream.Read(buffer, 0, buffer.Length);
			int sentBytes = 0;
			// Cancelling stops further chunks from being sent, but the trailer is still written
			// and the stream closed; the response is then not read.
			while (bytesRead > 0 && !_progressArgs.Cancel)
			{
				requestStream.Write(buffer, 0, bytesRead);
				bytesRead = fileStream.Read(buffer, 0, buffer.Length);
				sentBytes += bytesRead;
				_progressArgs.Send = sentBytes;
				if (_progressCallback != null)
				{
					_progressCallback(_progressArgs);
				}
			}
			requestStream.Write(trailerBytes, 0, trailerBytes.Length);
			requestStream.Close();
			if (!_progressArgs.Cancel)
			{
				StreamReader streamReader = new StreamReader(httpWebRequest.GetResponse().GetResponseStream());
				result = streamReader.ReadToEnd();
				streamReader.Close();
				fileStream.Close();
				_progressArgs.Send = _progressArgs.Total;
			}
		}
		catch (Exception ex)
		{
			_completedArgs.Error = ex;
			Debug.WriteLine(ex.ToString());
		}
		if (_completedCallback != null)
		{
			_completedCallback(_completedArgs);
		}
		return result;
	}

	public void CancelUpload()
	{
		_completedArgs.Cancel = true;
		_progressArgs.Cancel = true;
	}

	/// <summary>
	/// Builds the multipart preamble: one form field named after the file name, carrying the
	/// URL-encoded text application/octet-stream, then the headers of the file part. It ends with a
	/// blank line so the file bytes follow directly.
	/// </summary>
	private string BuildFormHeader(string filePath, string boundary)
	{
		string[] fieldNames = new string[1] { Path.GetFileName(filePath) };
		string[] fieldValues = new string[1] { "application/octet-stream" };
		StringBuilder stringBuilder = new StringBuilder();
		for (int i = 0; i < fieldNames.Length; i++)
		{
			stringBuilder.Append("--");
			stringBuilder.Append(boundary).Append("\r\n").AppendFormat("Content-Disposition: form-data; name=\"{0}\"", fieldNames[i])
				.Append("\r\n\r\n");
			stringBuilder.Append(HttpUtility.UrlEncode(fieldValues[i])).Append("\r\n");
		}
		stringBuilder.Append("--").Append(boundary).Append("\r\n");
		stringBuilder.AppendFormat("Content-Disposition: form-data; name=\"file\"; filename=\"{0}\"", Path.GetFileName(filePath))
			.Append("\r\n");
		stringBuilder.Append("Content-Type: application/octet-stream").Append("\r\n\r\n");
		return stringBuilder.ToString();
	}
}
