/*
 * Runs media conversions through MediaTask objects, usually via a shared, lazily created instance.
 * Start puts a task on a ready list. A 1.5 s timer moves tasks to a converting list up to
 * MaxConvertCount and calls CreateVideo(true), and each task's end event removes it again, freeing
 * a slot. A second timer drains ringtone tasks deferred by CreateM4r. MediaTasksLocker guards both
 * lists and MaxConvertCountLock guards the ringtone queue, while task begin, progress and end
 * events are relayed through this class's events.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Timers;
using System.Collections.Generic;
using CoreGraphics;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 音视频转换管理器(用于媒体文件的管理和转换)
	/// </summary>
	public class MediaMaster
	{
		/// <summary>
		/// 进度改变的事件
		/// </summary>
		public event EventHandler<ConvertProgressArgs> ConvertProgress;

		/// <summary>
		/// 开始解压获取媒体文件时的事件
		/// </summary>
		public event EventHandler<ConvertProgressArgs> ConvertBegin;

		/// <summary>
		/// 转换结束的事件
		/// </summary>
		public event EventHandler<ConvertProgressArgs> ConvertEnd;

		/// <summary>
		/// 线程锁
		/// </summary>
		private object MaxConvertCountLock;
		/// <summary>
		/// Guards lstReadyMediaTask and lstConvertingMediaTask, which the timer thread, the end
		/// handler and Start, Stop and Delete all change.
		/// </summary>
		private object MediaTasksLocker;

		/// <summary>
		/// 最大同时转换的数量
		/// </summary>
		private int _MaxConvertCount;
		/// <summary>
		/// Waiting tasks; the ready timer always takes index 0, so they start in the order Start
		/// added them.
		/// </summary>
		private List<MediaTask> lstReadyMediaTask;
		private List<MediaTask> lstConvertingMediaTask;

		/// <summary>
		/// 检查可以转换的任务,如果有则转换
		/// </summary>
		private Timer tmrCheckReadyMedia;

		/// <summary>
		/// 响铃列表检查
		/// </summary>
		private Timer tmrCheckRingtoneList;
		/// <summary>
		/// Ringtone tasks deferred by CreateM4r, enqueued and drained under MaxConvertCountLock.
		/// </summary>
		private Queue<MediaTask> _Ringtones;

		private static object objLocker;
		private static MediaMaster _this;

		static MediaMaster()
		{
			objLocker = new object();
			_this = null;
		}

		/// <summary>
		/// 得到一个类静态实例
		/// </summary>
		/// <returns></returns>
		public static MediaMaster Instance()
		{
			// Double-checked locking: the outer test skips the lock once the instance exists, and
			// the inner test stops two racing threads from both constructing one.
			if (_this == null)
			{
				lock (objLocker)
				{
					if (_this == null)
					{
						_this = new MediaMaster();
					}
				}
			}
			return _this;
		}

		/// <summary>
		/// 创建指定媒体文件的封面
		/// </summary>
		/// <param name="strInputPath"></param>
		/// <param name="strOutputImagePath"></param>
		/// <returns></returns>
		public static VideoInfo CreateCover(string strInputPath, string strOutputImagePath)
		{
			// Runs synchronously with an empty UDID and no relayed events, and never enters the
			// queues.
			MediaTask mediaTask = new MediaTask(string.Empty)
			{
				InputFile = strInputPath,
				OutputImage = strOutputImagePath
			};
			mediaTask.CreateCover();
			return mediaTask.Info;
		}

		public int MaxConvertCount
		{
			get
			{
				return this._MaxConvertCount;
			}
			set
			{
				// Non-positive values are ignored. Lowering the limit stops tasks from the end of
				// the converting list until the count fits, e.g. three converting and a limit of 1
				// stops the last two. Stop removes each one, which ends the loop.
				if (value <= 0)
				{
					return;
				}
				this._MaxConvertCount = value;
				while (this.lstConvertingMediaTask.Count > this._MaxConvertCount)
				{
					MediaTask mediaTask = this.lstConvertingMediaTask[this.lstConvertingMediaTask.Count - 1];
					this.Stop(mediaTask);
				}
			}
		}
		public MediaMaster()
		{
			this._MaxConvertCount = 1;
			this.lstReadyMediaTask = new List<MediaTask>();
			this.lstConvertingMediaTask = new List<MediaTask>();
			this._Ringtones = new Queue<MediaTask>();
			this.MaxConvertCountLock = new object();
			this.MediaTasksLocker = new object();
			this.tmrCheckReadyMedia = new Timer();
			this.tmrCheckReadyMedia.Interval = 1500.0;
			// Removing before adding keeps the handler attached once; System.Timers ticks arrive
			// on thread-pool threads.
			this.tmrCheckReadyMedia.Elapsed -= new ElapsedEventHandler(this.TmrCheckReadyMedia_Elapsed);
			this.tmrCheckReadyMedia.Elapsed += new ElapsedEventHandler(this.TmrCheckReadyMedia_Elapsed);
			this.tmrCheckReadyMedia.Start();
			this.tmrCheckRingtoneList = new Timer();
			this.tmrCheckRingtoneList.Interval = 1500.0;
			this.tmrCheckRingtoneList.Elapsed -= new ElapsedEventHandler(this.tmrCheckRingtoneList_Elapsed);
			this.tmrCheckRingtoneList.Elapsed += new ElapsedEventHandler(this.tmrCheckRingtoneList_Elapsed);
			this.tmrCheckRingtoneList.Start();
		}
		private void TmrCheckReadyMedia_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (this.MediaTasksLocker)
			{
				if (this.lstConvertingMediaTask.Count < this._MaxConvertCount && this.lstReadyMediaTask.Count != 0)
				{
					MediaTask mediaTask = null;
					try
					{
						// i only bounds the loop. Each pass moves the head of the ready list to
						// converting and starts it, and stops at the limit. Example: with a limit
						// of 2, one converting and three ready, one task moves and the loop
						// breaks.
						for (int i = this.lstReadyMediaTask.Count - 1; i >= 0; i--)
						{
							mediaTask = this.lstReadyMediaTask[0];
							this.lstReadyMediaTask.Remove(mediaTask);
							this.lstConvertingMediaTask.Add(mediaTask);
							mediaTask.CreateVideo(true);
							if (this.lstConvertingMediaTask.Count >= this._MaxConvertCount)
							{
								break;
							}
						}
					}
					catch (Exception ex)
					{
						// The failing task has already left the ready list, so removing it from
						// converting drops it entirely.
						if (mediaTask != null)
						{
							this.lstConvertingMediaTask.Remove(mediaTask);
						}
						Common.LogException(ex.ToString(), "TmrCheckReadyMedia_Elapsed");
					}
				}
			}
		}

		private void tmrCheckRingtoneList_Elapsed(object sender, ElapsedEventArgs e)
		{ 
			// Every queued ringtone is built in turn on this timer thread; deferring calls in
			// CreateM4r wait on the lock until the drain ends.
			lock (this.MaxConvertCountLock)
			{ 
				while (this._Ringtones.Count > 0)
				{
					MediaTask mediaTask = this._Ringtones.Dequeue();
					mediaTask.CreateRingtone();
				}
			}
		}

		private void MediaTask_OnConvertBegin(object sender, ConvertProgressArgs e)
		{
			if (this.ConvertBegin != null)
			{
				this.ConvertBegin(sender, e);
			}
		}

		private void MediaTask_OnConvertEnd(object sender, ConvertProgressArgs e)
		{
			if (this.ConvertEnd != null)
			{
				this.ConvertEnd(sender, e);
			}
			// ConvertEnd is raised before removal, and removing the task frees a slot for the next
			// ready-timer tick.
			MediaTask mediaTask = (MediaTask)sender;
			lock (this.MediaTasksLocker)
			{
				this.lstReadyMediaTask.Remove(mediaTask);
				this.lstConvertingMediaTask.Remove(mediaTask);
			}
		}

		private void MediaTask_OnConvertProgress(object sender, ConvertProgressArgs e)
		{
			if (this.ConvertProgress != null)
			{
				this.ConvertProgress(sender, e);
			}
		}

		/// <summary>
		/// 解压 mp4 文件
		/// </summary>
		/// <param name="strFilePath"></param>
		/// <returns></returns>
		public MediaTask CreateMp4(string strFilePath, string UDID)
		{
			// strFilePath must be non-null because its Length is read first; an empty path or a
			// missing file returns null.
			if (strFilePath.Length == 0 || !File.Exists(strFilePath))
			{
				return null;
			}
			// A ready or converting task with the same input path is returned instead of a new
			// one.
			MediaTask mediaTask = this.GetMediaTask(strFilePath);
			if (mediaTask != null)
			{
				return mediaTask;
			}
			mediaTask = new MediaTask(UDID);
			mediaTask.InputFile = strFilePath;
			// E.g. clip.mov maps to $mp4_clip.mp4 in Folder.Mp4Folder. The task is not queued
			// here; the caller passes it to Start.
			mediaTask.OutputFile = Path.Combine(Folder.Mp4Folder, string.Format("$mp4_{0}.mp4", Path.GetFileNameWithoutExtension(strFilePath)));
			mediaTask.ConvertBegin -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertBegin += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertEnd -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertEnd += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertProgress -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			mediaTask.ConvertProgress += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			return mediaTask;
		}

		private MediaTask GetMediaTask(string path)
		{
			foreach (MediaTask current in this.lstReadyMediaTask)
			{
				if (current.InputFile == path)
				{
					return current;
				}
			}
			foreach (MediaTask current2 in this.lstConvertingMediaTask)
			{
				if (current2.InputFile == path)
				{
					return current2;
				}
			}
			return null;
		}

		/// <summary>
		/// 创建 m4r 铃声文件
		/// </summary>
		/// <param name="strFilePath">要转换的(mp3)文件路径</param>
		/// <param name="blnStartImmediately">是否马上开始转换，false为斩列</param>
		/// <param name="UDID"></param>
		public MediaTask CreateM4r(string strFilePath, bool blnStartImmediately, string UDID)
		{
			if (strFilePath.Length == 0 || !File.Exists(strFilePath))
			{
				return null;
			}
			// Unlike CreateMp4, no existing task is looked up, so each call builds a new one.
			MediaTask mediaTask = null;
			mediaTask = new MediaTask(UDID);
			mediaTask.InputFile = strFilePath;
			mediaTask.OutputFile = Path.Combine(Folder.M4rFolder, string.Format("$m4r_{0}.m4r", Path.GetFileNameWithoutExtension(strFilePath)));
			mediaTask.ConvertBegin -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertBegin += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertEnd -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertEnd += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertProgress -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			mediaTask.ConvertProgress += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			mediaTask.GetInfo();
			// Overrides whatever StartTime held after GetInfo, such as VideoInfo's constructor
			// default of 40, so the clip starts at the beginning.
			mediaTask.Info.StartTime = 0;
			// When true the ringtone is built on the caller's thread; otherwise it waits for the
			// ringtone timer.
			if (blnStartImmediately)
			{
				mediaTask.CreateRingtone();
			}
			else
			{
				lock (this.MaxConvertCountLock)
				{
					_Ringtones.Enqueue(mediaTask);
				}
			}
			return mediaTask;
		}
		/// <summary>
		/// Queues the task only if it is in neither list, and conversion begins on a later timer
		/// tick.
		/// </summary>
		public void Start(MediaTask item)
		{
			lock (this.MediaTasksLocker)
			{
				if (!this.lstConvertingMediaTask.Contains(item))
				{
					if (!this.lstReadyMediaTask.Contains(item))
					{
						this.lstReadyMediaTask.Add(item);
					}
				}
			}
		}
		/// <summary>
		/// Removes the task from whichever list holds it and sets Cancel. A later end event
		/// removing it again does nothing, since List.Remove then returns false.
		/// </summary>
		public void Stop(MediaTask item)
		{
			lock (this.MediaTasksLocker)
			{
				if (this.lstConvertingMediaTask.Contains(item))
				{
					this.lstConvertingMediaTask.Remove(item);
				}
				if (this.lstReadyMediaTask.Contains(item))
				{
					this.lstReadyMediaTask.Remove(item);
				}
				item.Cancel = true;
			}
		}
		public void Delete(MediaTask item)
		{
			lock (this.MediaTasksLocker)
			{
				bool wasListed = false;
				if (this.lstConvertingMediaTask.Contains(item))
				{
					this.lstConvertingMediaTask.Remove(item);
					wasListed = true;
				}
				if (this.lstReadyMediaTask.Contains(item))
				{
					this.lstReadyMediaTask.Remove(item);
					wasListed = true;
				}
				// The output file is deleted, and Cancel set, only when the task was listed and
				// the file exists; the single & evaluates both operands.
				if (File.Exists(item.OutputFile) & wasListed)
				{
					try
					{
						item.Cancel = true;
						File.Delete(item.OutputFile);
					}
					catch
					{
					}
				}
				item = null;
			}
		}

		/// <summary>
		/// 生成波形坐标
		/// </summary>
		/// <param name="strFilePath">音频文件路径</param>
		/// <returns></returns>
		public CGPoint[] CreateWaves(string strFilePath, string UDID)
		{
			CGPoint[] result = null;
			if (strFilePath.Length == 0 || !File.Exists(strFilePath))
			{
				return result;
			}
			MediaTask mediaTask = new MediaTask(UDID)
			{
				InputFile = strFilePath
			};
			mediaTask.ConvertBegin -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertBegin += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertBegin);
			mediaTask.ConvertEnd -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertEnd += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertEnd);
			mediaTask.ConvertProgress -= new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			mediaTask.ConvertProgress += new EventHandler<ConvertProgressArgs>(this.MediaTask_OnConvertProgress);
			// Runs synchronously; relayed events reach this manager's subscribers though the task
			// never enters the queues.
			result = mediaTask.CreateWaves();
			return result;
		}

		/// <summary>
		/// Puts a backslash before each double quote so a value stays inside its surrounding
		/// quotes, e.g. a"b becomes a\"b.
		/// </summary>
		private static string EscapeArgument(string value)
		{
			if (value == null)
			{
				return null;
			}
			return value.Replace("\"", "\\\"");
		}

		/// <summary>
		/// Runs opusdec to write a WAV at outFilePath and blocks until it exits. Success means only
		/// that outFilePath exists afterwards, whatever the exit code, and start failures are
		/// logged.
		/// </summary>
		public static bool ConvertWhatsappMedia(string strFilePath, string outFilePath)
		{
			try
			{
                Process process = new Process
                {
                    StartInfo = 
                    { 
                        FileName = MediaHelper.opusdec, 
                        UseShellExecute = false, 
                        CreateNoWindow = true, 
                        RedirectStandardOutput = true,
                        Arguments = string.Format("--force-wav \"{0}\" \"{1}\"", EscapeArgument(strFilePath), EscapeArgument(outFilePath))                            
                    }
				};
				process.Start();
				process.WaitForExit();
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "解码Whatsapp音频文件失败");
			}
			return File.Exists(outFilePath);
		}

		/// <summary>
		/// Stops and disposes both timers so no further ticks run; errors are swallowed.
		/// </summary>
		public void Dispose()
		{
			try
			{
				this.tmrCheckReadyMedia.Stop();
				this.tmrCheckRingtoneList.Stop();
				this.tmrCheckReadyMedia.Dispose();
				this.tmrCheckRingtoneList.Dispose();
			}
			catch
			{
			}
		}
	}
}
