/*
 * Holds a key and a text pair plus a FromPhone flag. The two-argument constructor leaves that flag
 * false, and the three-argument one sets it from its parameter.
 */
namespace GarroVik
{
	public class ActionObject
	{
		string _key;

		public string Key
		{
			get { return _key; }
			set { _key = value; }
		}

		string _text;

		public string Text
		{
			get { return _text; }
			set { _text = value; }
		}

		bool _from_phone;

		public bool FromPhone
		{
			get { return _from_phone; }
			set { _from_phone = value; }
		}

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
