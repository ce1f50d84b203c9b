/*
 * Holds a code, last-modified time and size, starting at -1, 0 and 0.
 */
namespace GarroVik
{
	public class SetPhotoOrientationResult
	{
		public int Code { get; set; }
		public long LastModified { get; set; }
		public long Size { get; set; }

		public SetPhotoOrientationResult()
		{
			Code = -1;
			LastModified = 0;
			Size = 0;
		}
	}
}
