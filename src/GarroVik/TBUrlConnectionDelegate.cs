/*
 * Receives the callbacks of an NSUrlConnection for one TaskInfo, tracks the HTTP status and
 * progress, and raises TaskUpdate so the UI can refresh. ReceivedResponse must run first, because
 * it stores the status code and creates the receive buffer that ReceivedData appends to. For
 * downloads, the body is kept in memory and written to the task's FilePath in FinishedLoading.
 * Failures go through _HandleFail, which keeps a Cancel status.
 */
using System;
using System.IO;
using Foundation;

namespace GarroVik
{
	public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
	{
		public bool GatherData { get; set; } = true;
		TaskActionDelegate _taskUpdate;
		/// <summary>
		/// The event is backed by the _taskUpdate field so that the constructor can attach a
		/// handler and _RequestUpdateUI can invoke it.
		/// </summary>
		public event TaskActionDelegate TaskUpdate
		{
			add
			{
				_taskUpdate += value;
			}
			remove
			{
				_taskUpdate -= value;
			}
		}

		private TaskInfo _task;
		private DateTime _lastTime;
		private double _lastCostSeconds;
		private NSMutableData _recvData;
		private nint _StatusCode = 0;
		public NSMutableData RecvData
		{
			get
			{
				return _recvData;
			}
		}
		public nint StatusCode
		{
			get
			{
				return _StatusCode;
			}
		}
		private NSHttpUrlResponse _response;
		public NSHttpUrlResponse Response
		{
			get
			{
				return _response;
			}
		}

		public TBUrlConnectionDelegate()
		{
			// _lastTime is the start of the transfer; the speed shown in ReceivedData is the
			// average since this moment.
			_lastTime = DateTime.Now;
			_StatusCode = 0;
		}
		public TBUrlConnectionDelegate(TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true)
			: this()
		{
			this._task = task;
			GatherData = gatherData;
			if (taskUpdate != null)
			{
				this._taskUpdate = taskUpdate;
			}
		}
		public override void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
		{
			try
			{
				// This is the size of the latest chunk, not totalBytesWritten.
				_task.BytesWritten = (int)bytesWritten;
				_RequestUpdateUI();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.SentBodyData 失败");
			}
		}
		public override void ReceivedData(NSUrlConnection connection, NSData data)
		{
			try
			{
				// Bodies of responses other than 200 or 206 are dropped, so an error page is never
				// written as the downloaded file.
				if (_StatusCode == 200 || _StatusCode == 206)
				{
					if (data != null)
					{
						_recvData.AppendData(data);
					}

					if (_task.IsDownload)
					{
						_task.ProgressSize = (long)_recvData.Length;

						var secs = DateTimeHelper.GetCostSeconds(_lastTime);
						// Progress is reported at most about once per second: the elapsed time
						// must be at least one second past the value stored at the previous
						// report.
						if (secs - _lastCostSeconds >= 1.0)
						{
							_lastCostSeconds = secs;

							// For example, 512000 bytes received of a 2048000-byte file gives 25;
							// a FileSize of 0 reports 0 to avoid dividing by zero.
							var progressValue = _task.FileSize > 0 ? (int)(_task.ProgressSize * 100L / _task.FileSize) : 0;
							// For example, 3000000 bytes after 2.5 seconds gives 1200000 bytes per
							// second before formatting.
							var speed = _task.ProgressSize / secs;
							_task.ProgressValue = progressValue;
							_task.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "/s";

							if (_task.Status != TaskStatusEnum.Cancel)
							{
								_RequestUpdateUI();
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ReceivedData");
			}
		}
		public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
		{
			try
			{
				var resp = response as NSHttpUrlResponse;
				_response = resp;
				_StatusCode = resp.StatusCode;
				_recvData = new NSMutableData();

				if (_task.IsDownload)
				{
					if (_StatusCode == 200 || _StatusCode == 206)
					{
						// A known FileSize is kept; Content-Length is used only when it is still
						// 0, so 200 with Content-Length 1048576 sets FileSize to 1048576.
						if (_task.FileSize == 0)
						{
							var d = resp.AllHeaderFields;
							if (d.ContainsKey(new NSString("Content-Length")))
							{
								var fl = 0L;
								if (long.TryParse(d.ValueForKey(new NSString("Content-Length")).ToString(), out fl))
								{
									_task.FileSize = fl;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ReceivedResponse");
			}
		}
		public override void FailedWithError(NSUrlConnection connection, NSError error)
		{
			try
			{
				Log.Information("NSUrlConnection FailedWithError:{0}, {1}, {2}", error.LocalizedDescription, (_task.IsDownload ? _task.Url : _task.FilePath), _task.IsDownload);

				_HandleFail(TaskStatusEnum.Failed);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "FailedWithError");
			}
		}
		public override void FinishedLoading(NSUrlConnection connection)
		{
			try
			{
				// Any 4xx or 5xx status is treated as a failure here, and so is a download answered
				// with anything but 200 or 206, whose body ReceivedData does not keep.
				if (_StatusCode >= 400 || (_task.IsDownload && _StatusCode != 200 && _StatusCode != 206))
				{
					_HandleFail(TaskStatusEnum.Failed);
				}
				else
				{
					if (_task.IsDownload)
					{
						bool saved = false;
						try
						{
							// Creating the folder and deleting any existing file come before Save,
							// which is called with atomically false.
							Folder.CreateFolder(Path.GetDirectoryName(_task.FilePath));
							ObjectExtension.DeleteFile(_task.FilePath);

							NSError error;
							saved = _recvData.Save(_task.FilePath, false, out error);
						}
						catch (Exception ex)
						{
							Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading 下载保存文件时出错");
						}

						if (!saved)
						{
							// Returning here skips SetComplete, so a download whose file could not
							// be written ends as Failed.
							_HandleFail(TaskStatusEnum.Failed);
							return;
						}

						if (GatherData)
						{
							AirDataCollector.Shares.AddTask(AirSocket.Shares.ResponseCloudDownload, _task.CloudKey, 2, _task.CloudID);
						}
					}

					_task.SetComplete();
					_RequestUpdateUI();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading 失败");
			}
		}

		#region --Private Methods--
		void _HandleFail(TaskStatusEnum statusEnum)
		{
			// A cancelled task keeps its Cancel status, but the UI is still notified.
			if (_task.Status != TaskStatusEnum.Cancel)
			{
				_task.Status = statusEnum;
			}

			if (statusEnum == TaskStatusEnum.Failed)
			{
				Log.Information("TBUrlConnectionDelegate 请求出错:{0}, {1}", _task.Url, _StatusCode);
			}

			_RequestUpdateUI();
		}

		void _RequestUpdateUI()
		{
			if (_taskUpdate != null)
			{
				_taskUpdate(_task, EventArgs.Empty);
			}
		}
		#endregion
	}
}
