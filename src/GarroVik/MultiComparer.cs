using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace GarroVik
{
	/// <summary>
	/// Orders items of any type by the value of one of their properties (or fields), named by key,
	/// ascending or descending; for the table views' column sorting. A key the type lacks keeps
	/// every pair equal.
	/// </summary>
	public class MultiComparer<T> : IComparer<T>
	{
		readonly PropertyInfo _property;
		readonly FieldInfo _field;
		readonly SortMode_Enum _mode;

		public MultiComparer(string key, SortMode_Enum mode)
		{
			_mode = mode;
			if (string.IsNullOrEmpty(key))
				return;
			const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
			_property = typeof(T).GetProperty(key, flags) ?? typeof(T).GetProperty(key, flags | BindingFlags.IgnoreCase);
			if (_property == null)
				_field = typeof(T).GetField(key, flags) ?? typeof(T).GetField(key, flags | BindingFlags.IgnoreCase);
		}

		object valueOf(T item)
		{
			if (item == null)
				return null;
			if (_property != null)
				return _property.GetValue(item, null);
			return _field?.GetValue(item);
		}

		public int Compare(T x, T y)
		{
			if (_property == null && _field == null)
				return 0;
			var result = Comparer.Default.Compare(valueOf(x), valueOf(y));
			return _mode == SortMode_Enum.Desc ? -result : result;
		}
	}
}
