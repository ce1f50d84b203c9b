/*
 * Keeps one shared TokenInfo per mode type in a static list and creates it on first lookup, so
 * Item never returns null. Biz and RS are shortcuts to Item. Clear resets every stored token but
 * keeps the entries.
 */
using System.Collections.Generic;

namespace GarroVik
{
	public class TokenManager
	{

		static private List<TokenInfo> _items = new List<TokenInfo> ();

		public static TokenInfo Item (string mode_Type)
		{
			TokenInfo res = _items.Find ((TokenInfo aa) => {
				return aa.Mode_Type.Compare (mode_Type);
			});
			if (res == null) {
				res = new TokenInfo (mode_Type);
				_items.Add (res);
			}
			return res;
		}

		public static void Clear ()
		{
			if (_items != null) {
				_items.ForEach ((TokenInfo obj) => {
					obj.Clear ();
				});
			}
		}

		public static TokenInfo Biz {
			get {
				return Item (AirHelper.Biz_Mode_Type);
			}
		}

		public static TokenInfo RS {
			get {
				return Item (AirHelper.RS_Mode_Type);
			}
		}
	}
}
