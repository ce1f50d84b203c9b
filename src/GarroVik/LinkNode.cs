using System;

namespace GarroVik
{
	/// <summary>
	/// Link node.
	/// </summary>
	public class LinkNode
	{
		/// <summary>
		/// The key.
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// The value.
		/// </summary>
		public string Value { get; set; }
		/// <summary>
		/// The location.
		/// </summary>
		public int Location { get; set; }
		/// <summary>
		/// The index.
		/// </summary>
		public int Index { get; set; }

		/// <summary>
		/// Location starts at 0 and Index keeps its default of 0, so IndexKey for a node built this
		/// way is "-0".
		/// </summary>
		public LinkNode(string value)
		{
			Location = 0;
			Key = "";
			Value = value;
		}

		public LinkNode(string key, string value, int index)
		{
			Location = 0;
			Key = key;
			Value = value;
			Index = index;
		}

		/// <summary>
		/// Example: Key "icon" and Index 3 give "icon-3".
		/// </summary>
		public string IndexKey
		{
			get { return string.Format("{0}-{1}", Key, Index); }
		}

		public bool IsImage
		{
			get
			{
				// Key must not be null here, because Compare is called on it.
				return Key.Compare("icon");
			}
		}
	}
}
