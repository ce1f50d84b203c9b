/*
 * Holds the result of setting a photo's orientation: a code that starts at -1, and a last-modified
 * value and a size that start at 0 until they are filled in.
 */
namespace GarroVik
{
	public class SetPhotoOrientationResult
	{
		int _code;

		public int Code
		{
			get { return _code; }
			set { _code = value; }
		}

		long _last_modified;

		public long LastModified
		{
			get { return _last_modified; }
			set { _last_modified = value; }
		}

		long _size;

		public long Size
		{
			get { return _size; }
			set { _size = value; }
		}

		public SetPhotoOrientationResult()
		{
			_code = -1;
			_last_modified = 0;
			_size = 0;
		}
	}
}
