/*
 * Holds a key, some text and a FromPhone flag; the two-argument constructor leaves FromPhone
 * false.
 */
namespace GarroVik
{
	public class ActionObject
	{
		public string Key { get; set; }
		public string Text { get; set; }
		public bool FromPhone { get; set; }

		public ActionObject(string key, string text)
		{
			Key = key;
			Text = text;
			FromPhone = false;
		}

		public ActionObject(string key, string text, bool fromPhone)
		{
			Key = key;
			Text = text;
			FromPhone = fromPhone;
		}
	}
}
