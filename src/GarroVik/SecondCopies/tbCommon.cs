/*
 * Static helpers for playing a sound file, checking that a string has the shape of an email
 * address, and making a random multipart boundary string.
 */
using System;
using AppKit;
using Foundation;
using AVFoundation;

namespace GarroVik
{
	public static class tbCommon
	{
		/// <summary>
		/// Holds each player until it finishes, so it stays referenced during playback. Access is
		/// locked because the finish handlers may run on another thread.
		/// </summary>
		private static readonly System.Collections.Generic.List<AVAudioPlayer> playingSounds = new System.Collections.Generic.List<AVAudioPlayer>();

		public static void PlaySound(string soundFile,EventHandler<AVStatusEventArgs> finishedPlaying = null)
		{
			// A missing file returns silently, and finishedPlaying is never raised.
			if (!System.IO.File.Exists (soundFile)) {
				return;
			}
			
			try {
				// The player is kept until it finishes playing; finishedPlaying is attached before play.
				using (var pool = new NSAutoreleasePool())
				{
					var audioPlayer = AVAudioPlayer.FromUrl(NSUrl.FromFilename(soundFile));
					audioPlayer.Volume = 1.0f;
					if (finishedPlaying != null)
						audioPlayer.FinishedPlaying += finishedPlaying;
					lock (playingSounds) { playingSounds.Add(audioPlayer); }
					audioPlayer.FinishedPlaying += (s, e) => { lock (playingSounds) { playingSounds.Remove(audioPlayer); } };
                    audioPlayer.Play();
				}
			}
            catch (Exception ex)
            {
                Log.Warning(ex, "tbCommon.PlaySound");
            }

		}

		public static bool MailIsValid(string acct)
		{
			bool res = false;

			if (acct.IsNotEmpty())
			{
				var regex = new System.Text.RegularExpressions.Regex(@"^[\w!#$%&'*+/=?^_`{|}~-]+(?:\.[\w!#$%&'*+/=?^_`{|}~-]+)*@(?:[\w](?:[\w-]*[\w])?\.)+[\w](?:[\w-]*[\w])?$");

				if (regex.IsMatch(acct))
				{
					res = true;
				}
			}
    
            return res;
	
		}

        public static string RandomBoundary()
        {
            // The "N" format gives 32 hex digits without hyphens, placed after ten leading
            // hyphens.
            return string.Format("----------{0:N}", Guid.NewGuid());
        }
	}
}
