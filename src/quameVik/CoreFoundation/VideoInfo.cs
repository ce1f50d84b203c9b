using System;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// 媒体文件信息类
	/// </summary>
	public class VideoInfo
	{
		/// <summary>
		/// 标题
		/// </summary>
		private string _VideoName;

		/// <summary>
		/// 标题
		/// </summary>
		public string Title
		{
			get
			{
				return this._VideoName;
			}
			set
			{
				this._VideoName = value;
			}
		}

		/// <summary>
		/// 艺术家
		/// </summary>
		private string _Artist;

		/// <summary>
		/// 艺术家
		/// </summary>
		public string Artist
		{
			get
			{
				return this._Artist;
			}
			set
			{
				this._Artist = value;
			}
		}

		/// <summary>
		/// 专辑名
		/// </summary>
		private string _Album;

		/// <summary>
		/// 专辑名
		/// </summary>
		public string Album
		{
			get
			{
				return this._Album;
			}
			set
			{
				this._Album = value;
			}
		}

		/// <summary>
		/// 专辑艺术家
		/// </summary>
		private string _AlbumArtist;

		/// <summary>
		/// 专辑艺术家
		/// </summary>
		public string AlbumArtist
		{
			get
			{
				return this._AlbumArtist;
			}
			set
			{
				this._AlbumArtist = value;
			}
		}

		/// <summary>
		/// 流派
		/// </summary>
		private string _Genre;

		/// <summary>
		/// 流派
		/// </summary>
		public string Genre
		{
			get
			{
				return this._Genre;
			}
			set
			{
				this._Genre = value;
			}
		}

		/// <summary>
		/// 作曲
		/// </summary>
		private string _Composer;

		/// <summary>
		/// 作曲
		/// </summary>
		public string Composer
		{
			get
			{
				return this._Composer;
			}
			set
			{
				this._Composer = value;
			}
		}

		/// <summary>
		/// 包含歌词
		/// </summary>
		private bool _HasLyrics;

		/// <summary>
		/// 包含歌词
		/// </summary>
		public bool HasLyrics
		{
			get
			{
				return this._HasLyrics;
			}
			set
			{
				this._HasLyrics = value;
			}
		}

		/// <summary>
		/// 作者
		/// </summary>
		private string _Author;

		/// <summary>
		/// 作者
		/// </summary>
		public string Author
		{
			get
			{
				return this._Author;
			}
			set
			{
				this._Author = value;
			}
		}

		/// <summary>
		/// 版权
		/// </summary>
		private string _Copyright;

		/// <summary>
		/// 版权
		/// </summary>
		public string Copyright
		{
			get
			{
				return this._Copyright;
			}
			set
			{
				this._Copyright = value;
			}
		}

		/// <summary>
		/// 备注
		/// </summary>
		private string _Comment;

		/// <summary>
		/// 备注
		/// </summary>
		public string Comment
		{
			get
			{
				return this._Comment;
			}
			set
			{
				this._Comment = value;
			}
		}
		private string _SoundTrack;
		public string SoundTrack
		{
			get
			{
				return this._SoundTrack;
			}
			set
			{
				this._SoundTrack = value;
			}
		}

		/// <summary>
		/// 采样率
		/// </summary>
		private int _Sampling;

		/// <summary>
		/// 采样率
		/// </summary>
		public int Sampling
		{
			get
			{
				return this._Sampling;
			}
			set
			{
				this._Sampling = value;
			}
		}

		/// <summary>
		/// 比特率
		/// </summary>
		private int _BitRate;

		/// <summary>
		/// 比特率
		/// </summary>
		public int BitRate
		{
			get
			{
				return this._BitRate;
			}
			set
			{
				this._BitRate = value;
			}
		}

		/// <summary>
		/// 媒体时长
		/// </summary>
		private double _Duration;

		/// <summary>
		/// 媒体时长
		/// </summary>
		public double Duration
		{
			get
			{
				return this._Duration;
			}
			set
			{
				this._Duration = value;
				if (this._EndTime <= 0.0)
				{
					this._EndTime = value;
				}
			}
		}

		/// <summary>
		/// 媒体时长（毫秒）
		/// </summary>
		public int DurationMilliseconds
		{
			get
			{
				// The value is rounded to even at .5, so 1.2345 s gives 1234 ms. Durations above
				// int.MaxValue ms throw OverflowException.
				return Convert.ToInt32(this._Duration * 1000.0);
			}
		}

		/// <summary>
		/// 年代
		/// </summary>
		private int _Year;

		/// <summary>
		/// 年代
		/// </summary>
		public int Year
		{
			get
			{
				return this._Year;
			}
			set
			{
				this._Year = value;
			}
		}

		/// <summary>
		/// 视频的像素宽
		/// </summary>
		private int _Width;

		/// <summary>
		/// 视频的像素宽
		/// </summary>
		public int Width
		{
			get
			{
				return this._Width;
			}
			set
			{
				this._Width = value;
			}
		}
		/// <summary>
		/// 视频的像素高
		/// </summary>
		private int _Height;

		/// <summary>
		/// 视频的像素高
		/// </summary>
		public int Height
		{
			get
			{
				return this._Height;
			}
			set
			{
				this._Height = value;
			}
		}

		/// <summary>
		/// 截取文件中的一段作为铃声(起始时间，以文件开头为0计时。单位是秒。)
		/// </summary>
		private double _StartTime;

		/// <summary>
		/// 截取文件中的一段作为铃声(起始时间，以文件开头为0计时。单位是秒。)
		/// </summary>
		public double StartTime
		{
			get
			{
				return this._StartTime;
			}
			set
			{
				this._StartTime = value;
			}
		}

		/// <summary>
		/// 截取文件中的一段作为铃声(结束时间，以文件开头计时。单位是秒。)
		/// </summary>
		private double _EndTime;

		/// <summary>
		/// 截取文件中的一段作为铃声(结束时间，以文件开头计时。单位是秒。)
		/// </summary>
		public double EndTime
		{
			get
			{
				return this._EndTime;
			}
			set
			{
				this._EndTime = value;
			}
		}

		/// <summary>
		/// 进度条 0-100
		/// </summary>
		private int _Progress;

		/// <summary>
		/// 进度条 0-100
		/// </summary>
		public int Progress
		{
			get
			{
				return this._Progress;
			}
			set
			{
				this._Progress = value;
			}
		}
		/// <summary>
		/// Text fields start empty rather than null. The start time defaults to 40 s, and EndTime
		/// stays 0 until Duration or EndTime is set.
		/// </summary>
		public VideoInfo()
		{
			_VideoName = string.Empty;
			_Artist = string.Empty;
			_Album = string.Empty;
			_AlbumArtist = string.Empty;
			_Genre = string.Empty;
			_Composer = string.Empty;
			_HasLyrics = false;
			_Author = string.Empty;
			_Copyright = string.Empty;
			_Comment = string.Empty;
			_SoundTrack = string.Empty;
			// CreateM4r sets this back to 0, so the 40 s default applies only to tasks built
			// elsewhere.
			_StartTime = 40.0;
		}
	}
}
