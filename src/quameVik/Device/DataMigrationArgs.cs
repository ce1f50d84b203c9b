using System;

namespace quameVik.Device
{
	/// <summary>
	/// Data migration arguments.
	/// </summary>
	public class DataMigrationArgs : EventArgs
	{
	    /// <summary>
	    /// The status.
	    /// </summary>
		public DataMigrationStatus Status;
	    /// <summary>
	    /// The folder path.
	    /// </summary>
		public string FolderPath;
	    /// <summary>
	    /// The progress.
	    /// </summary>
		public int Progress;
	    /// <summary>
	    /// The error message.
	    /// </summary>
		public string ErrorMsg;
		
	    /// <summary>
	    /// Initializes a new instance of the
	    /// <see cref="T:quameVik.Device.DataMigrationArgs"/> class.
	    /// </summary>
		public DataMigrationArgs()
		{
			
			// Both strings start empty rather than null; Progress and Status keep their zero
			// defaults until assigned.
			FolderPath = string.Empty;
			ErrorMsg = string.Empty;
		}
		
	}
}
