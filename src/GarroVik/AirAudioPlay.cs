/*
 * Plays one audio task at a time through the AVAudioPlayer held by the lazily created
 * ShareInstance, and reports progress through three events. Play stops whatever is current, then
 * starts the new file or, when it is missing or unreadable, raises FinishedPlay at once so a
 * listener can move on. Device, Current and IsAutoPlay expose the last request's state.
 */
using System;
using System.IO;
using SeldeVia;
using AudioToolbox;
using AVFoundation;
using Foundation;

//播放消息

namespace GarroVik
{
	public class AirAudioPlay: NSObject
	{
		public EventHandler<TaskInfo> StartPlay;
		public EventHandler<TaskInfo> FinishedPlay;
		public EventHandler<TaskInfo> StopPlay;

		private string _deviceId = "";

		private AVAudioPlayer _player;
		private bool _autoPlay;
		private TaskInfo _currPlay;

		public AirAudioPlay () {
		}

		private static AirAudioPlay _instance;
		public static AirAudioPlay ShareInstance {
			get {
				if (_instance == null)
					_instance = new AirAudioPlay ();
				return _instance;
			}
		}


		public void Play(TaskInfo task,bool autoPlay)
		{
			_deviceId = task.Device.DeviceID;
			_autoPlay = autoPlay;
			this.Stop (_currPlay);
			// A missing file raises FinishedPlay without becoming Current, so Current still names
			// the task that was just stopped.
			if (!File.Exists (task.FilePath)) {
				playNext (task, autoPlay);
				return;
			}
			startPlay (task, autoPlay);
		}

		private void startPlay (TaskInfo task, bool autoPlay)
		{
			_currPlay = task;

			if (StartPlay != null)
				StartPlay(this, task);

			// 播放
			var url = NSUrl.FromFilename (task.FilePath);
			_player = AVAudioPlayer.FromUrl (url);
			if (_player == null) {
				playNext (task, autoPlay);
				return;
			}
			_player.Play ();
			// Each player gets its own handler, so the task captured here is the one reported when
			// that file ends.
			_player.FinishedPlaying += (sender, e) => {

				playNext(task,autoPlay);
			};
		}

		private void playNext(TaskInfo task,bool autoPlay){
			if (FinishedPlay != null)
				FinishedPlay(this, task);
		}

		public bool IsAutoPlay
		{
			get { 
				return _autoPlay;
			}
		}

		public void Stop(string deviceId)
		{
			if (deviceId.IsEmpty ())
				return;
			if (_player != null) {
				_player.Stop ();
			}
			if (_currPlay != null && StopPlay != null)
				StopPlay(this, _currPlay);
		}
		public void Stop(TaskInfo task)
		{
			if (_player != null) {
				_player.Stop ();
			}
			if (task != null && StopPlay != null)
				StopPlay(this, task);
		}

		public string Device {
			get { 
				return _deviceId;
			}
		}
		public TaskInfo Current{
			get{ 
				return _currPlay;
			}
		}
	}
}
