/*
 * Receives the callbacks of one NSUrlConnection transfer and turns them into file writes, progress
 * reports and a final state on the shared AirFileOperateArgs and its TransItem. For a download,
 * ReceivedResponse works out the expected size and opens a temp file stream, ReceivedData appends
 * each chunk and reports progress, and FinishedLoading moves the temp file onto the destination.
 * For an upload, SentBodyData counts the bytes sent and ReceivedData reads the server's reply.
 * Endings are reported through close(state), which sets the task and transfer states, notifies the
 * adapter, releases the stream and buffer, and signals the event that WaitOne blocks on.
 */
using System;
using System.IO;
using System.Threading;
using System.Linq;
using AppKit;
using Foundation;

namespace GarroVik
{
    public class AirFileTransConnectionDataDelegate : NSUrlConnectionDataDelegate
    {
        /// <summary>
        /// Operation record shared with the adapter; each state change in this class is written
        /// onto it and then passed to Adapter.OnCallback.
        /// </summary>
        readonly AirFileOperateArgs _args;

        NSMutableData _receiveData;
        /// <summary>
        /// Created on first access; closeSteam disposes it and nulls the field, so the next access
        /// makes a fresh buffer. Only the flag overload of writeToFile reads it.
        /// </summary>
        NSMutableData receiveData
        {
            get
            {
                if (_receiveData == null)
                {
                    _receiveData = new NSMutableData();
                }
                return _receiveData;
            }
        }

        /// <summary>
        /// Temp file stream opened in ReceivedResponse for downloads. It is null for uploads and
        /// after closeSteam, and in that case writeToFile skips the write but still reports
        /// success.
        /// </summary>
        FileStream _stream;
        /// <summary>
        /// Starts unsignalled. close() and Cancel set it and then drop it to null, so it is set at
        /// most once and later calls skip the signal.
        /// </summary>
        ManualResetEvent _waitOne = new ManualResetEvent(false);
        public AirFileTransConnectionDataDelegate(AirFileOperateArgs item)
        {
            _args = item;
        }

        public override void FailedWithError(NSUrlConnection connection, NSError error)
        {
            // A connection failure ends as NetWorkError with the error text as the message. A null
            // error gives an empty message, which close leaves out of _args.Message.
            close(AirCloudStateEnum.NetWorkError, error != null ? error.ToString() : "", "FailedWithError");
        }

        /// <summary>
        /// Blocks the calling thread until close() or Cancel signals the event, so a synchronous
        /// caller can wait for the asynchronous connection to end.
        /// </summary>
        public void WaitOne()
        {
            _waitOne.WaitOne();
        }
        /// <summary>
        /// Returns after timeOut milliseconds even if the transfer is still running; the result of
        /// the wait is discarded.
        /// </summary>
        public void WaitOne(int timeOut)
        {
            _waitOne.WaitOne(timeOut);
        }

        /// <summary>
        /// Releases any waiter without touching the states or the stream. Because the event is then
        /// null, a later close() skips the signal.
        /// </summary>
        public void Cancel()
        {
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }
        /// <summary>
        /// Cleanup shared by close(state) and Dispose. An item that did not end Completed has
        /// TransSize reset to 0, so no partial progress is kept. The stream and buffer are then
        /// released and the waiter signalled.
        /// </summary>
        void close()
        {
            if (_args.TransItem != null && _args.TransItem.TransState != AirCloudStateEnum.Completed)
            {
                _args.TransItem.TransSize = 0;
            }
            closeSteam();
            if (_waitOne != null)
            {
                _waitOne.Set();
                _waitOne = null;
            }
        }

        /// <summary>
        /// Maps the transfer result onto the task. Completed stays Completed, Cancel and the error
        /// states become Fail, Pause and Stop become Stop, and Deleted stays Deleted. Any other
        /// state, such as Running, leaves TaskState unchanged.
        /// </summary>
        void close(AirCloudStateEnum state, string msg = "", string fromModule = "")
        {
            Log.Debug("--->close:{0},fromModule:{1}",state,fromModule);
            switch (state)
            {
                case AirCloudStateEnum.Completed:
                    _args.TransItem.TaskState = AirFileTaskStateEnum.Completed;
                    break;
				case AirCloudStateEnum.Cancel:
				case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.NoPermission:
                    _args.TransItem.TaskState = AirFileTaskStateEnum.Fail;
                    break;
				case AirCloudStateEnum.Pause:
				case AirCloudStateEnum.Stop:
					_args.TransItem.TaskState = AirFileTaskStateEnum.Stop;
					break;
				case AirCloudStateEnum.Deleted:
					_args.TransItem.TaskState = AirFileTaskStateEnum.Deleted;
					break;
            }

            // Every ending except Completed cancels the item's Collection and logs the outcome
            // with the target's full name.
            switch (state)
            {
                case AirCloudStateEnum.Cancel:
                case AirCloudStateEnum.NetWorkError:
                case AirCloudStateEnum.NoFileError:
                case AirCloudStateEnum.NoTempFile:
                case AirCloudStateEnum.WriteFail:
                case AirCloudStateEnum.Fail:
                case AirCloudStateEnum.DiskSpaceFail:
                case AirCloudStateEnum.ReplaceFail:
                case AirCloudStateEnum.MoveFail:
                case AirCloudStateEnum.NoPermission:
				case AirCloudStateEnum.Deleted:
				case AirCloudStateEnum.Pause:
				case AirCloudStateEnum.Stop:
					if (_args.TransItem.Collection != null)
					{
						_args.TransItem.Collection.Cancel();
					}
					Log.Information("{0} File: {1} State: {2}", _args.TransItem.TransType, _args.TransItem.Target == null ? "" : _args.TransItem.Target.FullName, state);
					break;
            }

            // The item and the args both record the final state before the adapter is called, so
            // the handler sees it.
            _args.TransItem.TransState = state;
            _args.State = state;
            // A message is formatted only when one was given. Otherwise any earlier Message, such
            // as one set by writeToFile, is kept.
            if (msg.IsNotEmpty())
            {
                _args.Message = string.Format("file:{0} msg:{1} state:{2}", _args.DestFile, msg, state);
            }
            // The adapter is notified before close() zeroes TransSize and signals the event. The
            // waiter is therefore released only after OnCallback has returned.
            _args.Adapter.OnCallback(_args);
            close();
        }
        /// <summary>
        /// Closes the temp file and disposes the receive buffer, nulling both so repeated calls do
        /// nothing. Exceptions are only logged as a warning.
        /// </summary>
        void closeSteam()
        {
            try
            {
                if (_stream != null)
                {
                    _stream.Close();
                    _stream = null;
                }
                if (_receiveData != null)
                {
                    _receiveData.Dispose();
                    _receiveData = null;
                }
            }
            catch (Exception e)
            {
                Log.Warning(e.ToString(),"closeSteam");
            }
        }

        public override void FinishedLoading(NSUrlConnection connection)
        {
            Console.WriteLine("AirFileTransConnectionDataDelegate.FinishedLoading->{0}", _args.SourceFile);

            AirCloudStateEnum state = AirCloudStateEnum.Completed;
            if (_args.IsDownloadOperate)
            {
                // The stream is closed first so the temp file can be moved.
                closeSteam();
                // A body shorter than expected counts as a network error; for example, 600 bytes
                // received against a ContentLength of 1000. Thumbnails skip this check.
                if (_args.ReceivedSize < _args.ContentLength && _args.Operate != AirFileOperateEnum.DownloadThumbnail)
                {
                    state = AirCloudStateEnum.NetWorkError;
                }
                else if (File.Exists(_args.TempFile))
                {
                    // When replacing, the existing destination is deleted first. A failed delete
                    // gives ReplaceFail, and a failed move after a successful delete gives
                    // MoveFail.
                    if (_args.TransItem.WillReplace && File.Exists(_args.DestFile))
                    {
                        if (_args.DestFile.DeleteFile())
                        {
                            if (!_args.TempFile.MoveFile(_args.DestFile))
                            {
                                state = AirCloudStateEnum.MoveFail;
                            }
                        }
                        else
                        {
                            state = AirCloudStateEnum.ReplaceFail;
                        }
                    }
                    else
                    {
                        if (!_args.TempFile.MoveFile(_args.DestFile))
                        {
                            state = AirCloudStateEnum.MoveFail;
                        }
                    }

                }
                else
                {
                    state = AirCloudStateEnum.NoTempFile;
                }
                // On any failure the temp file is removed, so no partial download is left behind.
                if (state != AirCloudStateEnum.Completed)
                {
                    _args.TempFile.DeleteFile();
                }
            }
            else if (_args.TransItem != null)
            {
                // The parent task's state decides the upload outcome, or the item's own state when
                // it has no parent. A stopped or deleted task ends as Fail and is marked canceled.
                // An already completed task returns without calling close, so no second callback
                // is sent.
                AirFileTransItem item = _args.TransItem.Parent ?? _args.TransItem;
                if (item.TaskState == AirFileTaskStateEnum.Stop || item.TaskState == AirFileTaskStateEnum.Deleted)
                {
                    state = AirCloudStateEnum.Fail;
                    _args.TransItem.IsCanceled = true;
                }
                else if(item.TaskState == AirFileTaskStateEnum.Completed)
                {
                    return;
                }
            }

            close(state,"", "AirFileTransConnectionDataDelegate.FinishedLoading");
        }

        public override void ReceivedData(NSUrlConnection connection, NSData data)
        {
            if (data != null)
            {
                if (_args.IsDownloadOperate)
                {
                    // A download reply that begins with an {"err" JSON object is a server error
                    // rather than file content. The transfer ends as NoPermission, with the reply
                    // text as the message.
                    if (data.ToString().StartsWith("{\"err\"", StringComparison.OrdinalIgnoreCase))
                    {
                        close(AirCloudStateEnum.NoPermission, data.ToString(), "AirFileTransConnectionDataDelegate.ReceivedData");
                        return;
                    }
                    // ReceivedResponse normally sets FileSize and ContentLength to the same value.
                    // If FileSize is smaller here, the chunk ends the transfer as NetWorkError;
                    // thumbnails are exempt.
                    if (_args.FileSize < _args.ContentLength && _args.Operate != AirFileOperateEnum.DownloadThumbnail)
                    {
                        close(AirCloudStateEnum.NetWorkError, data.ToString(), "AirFileTransConnectionDataDelegate.ReceivedData");
                        return;
                    }

                    // A stop or delete request cancels the connection. Stop is chosen when the
                    // item or its parent is in the Stop task state; otherwise the ending is
                    // Deleted.
                    if (_args.TransItem.IsStoped)
                    {
                        connection.Cancel();
                        if (_args.TransItem.TaskState == AirFileTaskStateEnum.Stop || (_args.TransItem.Parent != null && _args.TransItem.Parent.TaskState == AirFileTaskStateEnum.Stop))
                            close(AirCloudStateEnum.Stop);
                        else
                        {
                            close(AirCloudStateEnum.Deleted);
                        }
                        return;
                    }
                    _args.State = AirCloudStateEnum.Running;
                    _args.ReceivedSize += (long)data.Length;
                    _args.TransItem.LastTransTime = DateTime.Now;
                    _args.TransItem.TransSize = _args.ReceivedSize;
                    _args.TransItem.TaskState = AirFileTaskStateEnum.Running;
                    // A child item reads its parent's progress. The adapter is called only when
                    // progress rose by at least one point since the last report (41 after 40, for
                    // example) or when the item asks for a UI update.
                    Int32 progressValue = (_args.TransItem.Parent ?? _args.TransItem).ProgressValue;
                    Boolean canUpdateUI = _args.TransItem.CanUpdateUI;
                    if ((progressValue - _args.ProgressValue) >= 1 || canUpdateUI)
                    {
                        _args.ProgressValue = progressValue;
                        _args.Adapter.OnCallback(_args);
                    }

                    // The chunk is written straight to the temp stream; the receiveData buffer is
                    // not used on this path.
                    if (!writeToFile(data.ToArray()))
                    {
                        close(AirCloudStateEnum.WriteFail);
                    }
					// If the device is no longer linked, the transfer ends as NetWorkError after
					// the chunk has been written.
					if(_args.Adapter != null && _args.Adapter.Device != null && !_args.Adapter.Device.IsLinked)
					{
						close(AirCloudStateEnum.NetWorkError);
						return;
					}
                }
                else if (_args.Operate == AirFileOperateEnum.Upload)
                {
                    // For uploads the server's reply is read as JSON. A result of -3 ends the
                    // upload as Fail; any other reply is passed on as ReceivedResponse.
                    if (data.ToString().GetIntFromJson("result") == -3)
                    {
                        close(AirCloudStateEnum.Fail, data.ToString());
                        return;
                    }
                    _args.State = AirCloudStateEnum.ReceivedResponse;
                    _args.Adapter.OnCallback(_args);
                }

            }
        }

        /// <summary>
        /// Writes one chunk to the temp stream. An empty chunk or a missing stream is skipped but
        /// still counts as success. An exception is stored in _args.Message and the method returns
        /// false.
        /// </summary>
        bool writeToFile(byte[] buff)
        {
            bool result = false;
            try
            {
				if (buff.Length != 0 && _stream != null)
				{
					_stream.Write(buff, 0, buff.Length);
				}
				result = true;
            }
            catch (IOException e)
            {
				_args.Message = e.ToString();
            }
            catch (Exception e)
            {
				_args.Message = e.ToString();
            }
            return result;
        }
        /// <summary>
        /// Writes the accumulated receiveData buffer to the stream and then empties it. When
        /// closeFile is true, the stream and buffer are closed in finally, even if the write
        /// throws.
        /// </summary>
        bool writeToFile(bool closeFile = false)
        {
            bool result = false;
            try
            {
                if (receiveData.Length > 0 && _stream != null)
                {
                    _stream.Write(receiveData.ToArray(), 0, (int)receiveData.Length);
                    receiveData.SetData(new NSData());
                }
                result = true;
            }
            catch (IOException e)
            {
                _args.Message = e.ToString();
            }
            catch (Exception e)
            {
                _args.Message = e.ToString();
            }
            finally
            {
                if (closeFile)
                {
                    closeSteam();
                }
            }
            return result;
        }

        /// <summary>
        /// Disposing also runs close(). This releases the stream and any waiter and zeroes
        /// TransSize of an unfinished item, but sends no adapter callback.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            close();
        }

        public override void SentBodyData(NSUrlConnection connection, nint bytesWritten, nint totalBytesWritten, nint totalBytesExpectedToWrite)
        {
            Console.WriteLine("---------->SentBodyData");
            try
            {
                if (_args.Operate == AirFileOperateEnum.Upload)
                {
                    if (_args.TransItem.IsStoped)
                    {
                        if (_args.TransItem.TaskState == AirFileTaskStateEnum.Stop || (_args.TransItem.Parent != null && _args.TransItem.Parent.TaskState == AirFileTaskStateEnum.Stop))
                            close(AirCloudStateEnum.Stop);
                        else
                        {
                            close(AirCloudStateEnum.Deleted);
                        }
                        return;
                    }
                    _args.State = AirCloudStateEnum.Running;
                    // bytesWritten is the size of this send only, so adding it each time gives the
                    // running total. It is narrowed to Int32 before it is added.
                    _args.ReceivedSize += (Int32)bytesWritten;
                    _args.TransItem.TaskState = AirFileTaskStateEnum.Running;

                    _args.TransItem.TransSize = _args.ReceivedSize;
                    _args.TransItem.LastTransTime = DateTime.Now;
                    // Unlike downloads, upload progress is read from the item itself, not from its
                    // parent.
                    Int32 progressValue = _args.TransItem.ProgressValue;
                    Boolean canUpdateUI = _args.TransItem.CanUpdateUI;
					if ((progressValue - _args.ProgressValue) >= 1 || canUpdateUI)
                    {
                        Log.Debug("SentBodyData->File:{0},TransSize:{1},TotalTransSize={2},TotalTransFileSize={3},ProgressValue={4},Speed={5}",
                            _args.TransItem.SourceFile, _args.TransItem.TransSize, _args.TransItem.TotalTransSize, _args.TransItem.TotalTransFileSize, _args.TransItem.ProgressValue, _args.TransItem.Speed);
                        _args.ProgressValue = progressValue;
                        _args.Adapter.OnCallback(_args);
                    }
					if(_args.Adapter != null && _args.Adapter.Device != null && !_args.Adapter.Device.IsLinked)
					{
						close(AirCloudStateEnum.NetWorkError);
					}
                }
            }
            catch { }
        }

        public override void ReceivedResponse(NSUrlConnection connection, NSUrlResponse response)
        {
            Console.WriteLine("---------->ReceivedResponse");
            try
            {
                AirCloudStateEnum state = AirCloudStateEnum.Begin;
                if (_args.IsDownloadOperate)
                {
                    // Lists the target's parent folder on the device, and the entry with the same
                    // file name supplies the expected size. A listing code other than 1 leaves
                    // FileSize unchanged.
                    if(_args.Target != null && _args.Adapter != null)
                    {
                        string parentPath = Path.GetDirectoryName(_args.Target.FullName);
                        string fileName = Path.GetFileName(_args.Target.FullName);

                        AirGetFilesResult result = _args.Adapter.GetFiles(parentPath,_args.Target.Uri, _args.Target.Child_Uri);
                        if(result.Code == 1)
                        {
                            var item = result.Value.Find(a => a.Name.Compare(fileName));
							if (item != null)
							{
								_args.Target.Size = item.Size;
								_args.FileSize = item.Size;
                            }
                        }
                        if(result != null){
                            result.Dispose();
                        }
                    }
                    // ContentLength starts as the listed size. A numeric Content-Length header
                    // then replaces both ContentLength and FileSize.
                    _args.ContentLength = _args.FileSize;
                    NSDictionary headers = (response as NSHttpUrlResponse).AllHeaderFields;
                    if (headers != null && headers.ContainsKey(new NSString("Content-Length")))
                    {
                        Int64 length;
                        if (Int64.TryParse(headers.ValueForKey(new NSString("Content-Length")).ToString(), out length))
                        {
                            Log.Debug("{3} file:{0},Content-Length={1},FileSize={2}", _args.DestFile, length, _args.FileSize,_args.Operate);
                            // A header smaller than the listed size and under 100 bytes is taken
                            // as an error body rather than the file. For example, 60 bytes against
                            // a 5000-byte file ends as NetWorkError. Thumbnails are exempt.
                            if (length < _args.FileSize && length < 100 && _args.Operate != AirFileOperateEnum.DownloadThumbnail)
                            {
                                close(AirCloudStateEnum.NetWorkError, "", "AirFileTransConnectionDataDelegate.ReceivedResponse");
                                return;
                            }
                            else
                            {
                                _args.ContentLength = length;
                                _args.FileSize = length;
                            }
                        }

                    }

                    // The state is never changed from Begin above, so the temp file is always
                    // recreated here once the response has been accepted.
                    if (state == AirCloudStateEnum.Begin)
                    {
                        // The old temp file is deleted and its folder created before the stream
                        // opens with Create, so each attempt writes from offset 0.
                        _args.TempFile.DeleteFile();
						Folder.CreateFolder(Path.GetDirectoryName(_args.TempFile));
                        _stream = new FileStream(_args.TempFile, FileMode.Create, FileAccess.Write);
                    }
                    if (state == AirCloudStateEnum.NoPermission)
                    {
                        close(AirCloudStateEnum.NoPermission);
                    }
                    else
                    {
                        // On success the item and the args both move to ReceivedResponse, and the
                        // adapter is notified.
                        _args.TransItem.TransState = AirCloudStateEnum.ReceivedResponse;
                        _args.State = AirCloudStateEnum.ReceivedResponse;
                        _args.Adapter.OnCallback(_args);
                    }
                }
            }
            catch (IOException e)
            {
                _args.State = AirCloudStateEnum.WriteFail;
                _args.Message = e.ToString();
                // Only the low 16 bits of HResult are compared; either of the two listed codes is
                // reported as DiskSpaceFail instead of WriteFail.
                if ((e.HResult & 0x0000FFFF) == 0x27 || (e.HResult & 0x0000FFFF) == 0x70)
                {
                    _args.State = AirCloudStateEnum.DiskSpaceFail;
                }
            }
            catch (Exception e)
            {
                _args.State = AirCloudStateEnum.WriteFail;
                _args.Message = e.ToString();
            }
            finally
            {
                // close runs in finally, so an exception anywhere in the try ends the transfer
                // with the matching state. A normal run leaves State at ReceivedResponse, and
                // nothing happens here.
                if (_args.State == AirCloudStateEnum.WriteFail)
                {
                    close(AirCloudStateEnum.WriteFail);
                }
                else if (_args.State == AirCloudStateEnum.DiskSpaceFail)
                {
                    close(AirCloudStateEnum.DiskSpaceFail);
                }
            }
        }
    }
}
