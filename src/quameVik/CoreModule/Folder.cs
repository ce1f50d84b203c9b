using Foundation;

namespace quameVik.CoreModule
{
	/// <summary>
	/// Folder.
	/// </summary>
    public class Folder
	{
		 
		/// <summary>
		/// Gets the resource folder.
		/// </summary>
		/// <value>The resource folder.</value>
		public static string ResourceFolder
		{
			// This is read again on every access. MyResource scans this folder once and builds
			// image paths relative to it.
			get { return NSBundle.MainBundle.ResourcePath; }
		}
	}
}
