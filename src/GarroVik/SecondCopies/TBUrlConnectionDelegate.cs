/*
 * Tracks one HTTP transfer for a TaskInfo as the NSUrlConnection data delegate. It records the
 * response and status code, buffers body bytes in memory for 200 and 206 responses, and for
 * downloads updates the task's progress and speed about once per second. When loading finishes it
 * either writes the buffer to the task's FilePath or marks the task failed. ReceivedResponse must
 * run before ReceivedData, because it creates the buffer and sets the status that ReceivedData
 * checks. Status changes go through onTaskUpdate(status), which keeps a cancelled task's status
 * but still raises TaskUpdate.
 */
using System;
using System.IO;
using Foundation;
using System.Net;


namespace GarroVik
{
	public class TBUrlConnectionDelegate : NSUrlConnectionDataDelegate
	{
        /// <summary>
        /// When true, a download that saves successfully is also queued with AirDataCollector in
        /// FinishedLoading; both constructors leave it true unless told otherwise.
        /// </summary>
        public bool GatherData { get; set; }

        public event TaskActionDelegate TaskUpdate;

		private TaskInfo _task;

        /// <summary>
        /// Set when the delegate is constructed, so the elapsed time and average speed count from
        /// construction rather than from the first byte.
        /// </summary>
        private DateTime _startTime =DateTime.Now;

		/// <summary>
		/// Elapsed seconds at the last progress report; it starts at 0, so the first download
		/// report comes once at least one second has passed.
		/// </summary>
		private double _dblSeconds;


		/// <summary>
		/// Holds the whole response body in memory; it stays null until a response arrives and is
		/// replaced on every ReceivedResponse.
		/// </summary>
		private NSMutableData _recvData;

        public NSMutableData RecvData { get { return _recvData; } }


		/// <summary>
		/// Stays 0 until a response is seen; in FinishedLoading a download with status 0 fails the
		/// 200/206 test, while an upload with status 0 is below 400 and completes.
		/// </summary>
		private nint _statusCode = (nint)0;
		public nint StatusCode { get { return _statusCode; } }
        

        private NSHttpUrlResponse _response;

        public NSHttpUrlResponse Response { get { return _response; } }


        public TBUrlConnectionDelegate()
        {
            GatherData = true;
        }


		public TBUrlConnectionDelegate (TaskInfo task, TaskActionDelegate taskUpdate = null, bool gatherData = true)
            : this()
		{
			_task = task;
            GatherData = gatherData;

            if (taskUpdate != null)
			{
				TaskUpdate = taskUpdate;
			}
		}


		/// <summary>
		/// Stores only this chunk's byte count (bytesWritten, not totalBytesWritten), cast to int,
		/// and raises TaskUpdate on every call without throttling.
		/// </summary>
		public override void SentBodyData (NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
		{
			try
			{
				_task.BytesWritten = (int)bytesWritten;
				onTaskUpdate();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.SentBodyData");
			}
		}

		public override void ReceivedData (NSUrlConnection connection, NSData data)
		{
			try
			{
                // Only 200 and 206 (partial content) bodies are buffered; bodies of any other
                // status are dropped.
                if (_statusCode == (nint)(int)HttpStatusCode.OK || _statusCode == (nint)206)
                {
                    if (data != null)
                    { 
                        _recvData.AppendData(data);
                    }
    					
					if (_task.IsDownload) {
                        _task.ProgressSize = (long)_recvData.Length;
						var time = DateTimeHelper.GetCostSeconds (_startTime);
						// Throttles reports to one per elapsed second, e.g. previous report at 1.1
						// s and now 2.4 s gives a report and stores 2.4.
						if (time - _dblSeconds >= 1) {
							_dblSeconds = time;
							// Percentage and average speed since construction: 512000 of 2048000
							// bytes gives 25, and 512000 / 2.4 s gives about 213333 bytes/s before
							// formatting.
							var iValue = (int)(_task.ProgressSize * 100 / _task.FileSize);

							double speed = (_task.ProgressSize) / time;

							_task.ProgressValue = iValue;
						    _task.Speed = FileHelper.FormatFileSizeForSpeed((long)speed) + "/s";

						    // A cancelled task keeps buffering data but no longer raises progress
						    // events.
						    if (_task.Status != TaskStatusEnum.Cancel)
						    {
						        onTaskUpdate();
						    }
						}
					}
				}
					
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.ReceivedData");
			}
		}


		public override void ReceivedResponse (NSUrlConnection connection, NSUrlResponse response)
		{
			try
			{
				var r = response as NSHttpUrlResponse;
                this._response = r;

				_statusCode = r.StatusCode;

				// A fresh buffer per response means bytes from an earlier response, such as a
				// redirect, are not kept.
				_recvData = new NSMutableData();


				if (_task.IsDownload)
				{
					if (_statusCode == (nint)(int)HttpStatusCode.OK || 
                        _statusCode == (nint)206
					   )
					{
					    // Content-Length fills FileSize only when the task had no size; an
					    // unparsable value leaves contentLen 0, so FileSize stays 0.
					    if (_task.FileSize == 0)
					    {

							var allheader = r.AllHeaderFields;
							if (allheader.ContainsKey(new NSString("Content-Length")))
							{
								long contentLen;
								long.TryParse(allheader.ValueForKey(new NSString("Content-Length")).ToString(), out contentLen);
								_task.FileSize = contentLen;
							}

					    }
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.ReceivedResponse");
			}
		}

		public override void FailedWithError (NSUrlConnection connection, NSError error)
		{
			try
			{
                // Logs the URL for downloads and the local file path for uploads.
                Log.Debug("TaskManager.TBUrlConnectionDelegate.FailedWithError -> {0}, url: {1}, isdownload: {2}", error.LocalizedDescription, _task.IsDownload ? _task.Url : _task.FilePath, _task.IsDownload);
                onTaskUpdate(TaskStatusEnum.Failed);
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.FailedWithError");
			}
		}


        public override void FinishedLoading(NSUrlConnection connection)
		{
			try
			{
                // Any status of 400 or more fails the task; a download also fails on anything
                // other than 200 or 206.
                if (_statusCode >= 400 ||
                    (_task.IsDownload && _statusCode != (nint)(int)HttpStatusCode.OK && _statusCode != (nint)206))
                {
                    onTaskUpdate(TaskStatusEnum.Failed);
                    return;
                }

                if (_task.IsDownload)
                {
					bool saved = false;
					try
					{
						// Creates the target folder and deletes any existing file, so the saved
						// buffer replaces it.
						Folder.CreateFolder(Path.GetDirectoryName(_task.FilePath));
						_task.FilePath.DeleteFile();
						NSError fileErr;

                        saved = _recvData.Save(_task.FilePath, false, out fileErr);
					}
					catch (Exception ex)
					{
						Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading.Save");
					}

					// Both a false return from Save and an exception end in Failed, and the data
					// collector is skipped.
					if (!saved)
					{
						onTaskUpdate(TaskStatusEnum.Failed);
						return;
					}

                    if (GatherData)
                    {
                        AirDataCollector.ShareInstance.AddTask(AirSocket.ShareInstance.ResponseCloudDownload, _task.CloudKey, (int)AirCloudFileType.File, _task.CloudID);
                    }

                }

                // SetComplete runs before Completed is raised, so listeners already see the
                // finished task state.
                _task.SetComplete();
                onTaskUpdate(TaskStatusEnum.Completed);
            }
			catch (Exception ex)
			{
				Log.Warning(ex, "TBUrlConnectionDelegate.FinishedLoading");
			}

        }

        /// <summary>
        /// The new status is not written over Cancel, but the update event is still raised so
        /// listeners see the cancelled task.
        /// </summary>
        private void onTaskUpdate(TaskStatusEnum status)
        {
            if(_task.Status != TaskStatusEnum.Cancel)
            {
                _task.Status = status;
            }

            onTaskUpdate();
        }

        private void onTaskUpdate()
        {
            if (TaskUpdate != null)
            {
                TaskUpdate(_task, EventArgs.Empty);
            }
        }


    }
}
