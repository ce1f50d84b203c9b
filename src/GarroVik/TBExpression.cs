/*
 * An NSObject carrying an ID and either a value or a path with description; Value and Path are
 * exported to Objective-C under those names.
 */
using Foundation;

namespace GarroVik
{
	public class TBExpression : NSObject
	{
		public int ID { get; set; }
		[Export("Value")]
		public string Value { get; set; }
		[Export("Path")]
		public string Path { get; set; }
		public string Description { get; set; }

		public TBExpression(int id, string value)
		{
			ID = id;
			Value = value;
		}

		public TBExpression(int id, string path, string description)
		{
			ID = id;
			Path = path;
			Description = description;
		}
	}
}
