/*
 * Event data carrying one PackageInfo, given at construction and replaceable later through the
 * read-write Package property.
 */
using System;

namespace quameVik.CoreFoundation
{
	public class PackageUpdatedArgs : EventArgs
	{
		private PackageInfo _package;

		public PackageUpdatedArgs(PackageInfo info)
		{
			_package = info;
		}

		public PackageInfo Package
		{
			get
			{
				return _package;
			}
			set
			{
				_package = value;
			}
		}
	}
}
