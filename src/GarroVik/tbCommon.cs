/*
 * Offers three helpers: playing a sound file, checking an address string against a mail pattern,
 * and making a random boundary string.
 */
using ObjCRuntime;
using System;
using System.IO;
using System.Text.RegularExpressions;
using AVFoundation;
using Foundation;
using AppKit;
using Serilog;

namespace GarroVik
{
	public static class tbCommon
	{
		/// <summary>
		/// Holds every player still playing, so each stays referenced until its FinishedPlaying
		/// handler removes it; all access takes the list's lock.
		/// </summary>
		static readonly System.Collections.Generic.List<AVAudioPlayer> _playingPlayers = new System.Collections.Generic.List<AVAudioPlayer>();

		/// <summary>
		/// Missing files are skipped silently; the player is kept until it finishes playing, and
		/// playback errors are only logged.
		/// </summary>
		public static void PlaySound(string soundFile, EventHandler<AVStatusEventArgs> finishedPlaying = null)
		{
			if (!File.Exists(soundFile))
				return;
			try
			{
                using (new NSAutoreleasePool())
				{
					var _player = AVAudioPlayer.FromUrl(NSUrl.FromFilename(soundFile));
					_player.Volume = 1;
					if (finishedPlaying != null)
						_player.FinishedPlaying += finishedPlaying;
					lock (_playingPlayers) { _playingPlayers.Add(_player); }
					_player.FinishedPlaying += (s, e) => { lock (_playingPlayers) { _playingPlayers.Remove(_player); } };
					_player.Play();
				}
			}
			catch (Exception e)
			{
                Log.Warning(e, "play sound exception, error:");
            }
		}

        public static bool MailIsValid(string acct)
        {
            var result = false;

            if (!acct.IsEmpty())
            {
                // The first lookahead limits the whole input to 1 to 320 characters, and the
                // second rejects two dots in a row anywhere. No ignore-case option is given, so
                // only lowercase letters pass the character classes.
                var _regex = new Regex("^(?=.{1,320}$)(?!.*\\.{2})[a-z0-9!#$%&'*+/=?^_`{|}~.-]+@[a-z0-9]([-a-z0-9]*[a-z0-9])?(\\.[a-z0-9]([-a-z0-9]*[a-z0-9])?)*");

                if (_regex.IsMatch(acct))
                {
                    result = true;
                }
            }

            return result;
        }

        public static string RandomBoundary()
        {
            // The Guid's default format adds 36 hex and hyphen characters after the prefix, so
            // each call gives a different string.
            return $"------Boundary{Guid.NewGuid()}";
        }

    }
}
