// A plain stand-in for the UnityScript runtime helper that the engine ships: the members that src/ calls.
using System.Collections.Generic;
using System.Linq;

namespace UnityScript.Lang
{
	public class Array
	{
		private List<object> items;

		/// <summary>Made from one array, it holds that array's items.</summary>
		public Array(params object[] values)
		{
			items = values.Length == 1 && values[0] is System.Array array ? array.Cast<object>().ToList() : values.ToList();
		}

		public void RemoveAt(int index) => items.RemoveAt(index);

		public System.Array ToBuiltin(System.Type type)
		{
			System.Array builtin = System.Array.CreateInstance(type, items.Count);
			System.Array.Copy(items.ToArray(), builtin, items.Count);
			return builtin;
		}
	}
}
