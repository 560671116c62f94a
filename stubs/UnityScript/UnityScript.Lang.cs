// Stand-in for the UnityScript runtime library (UnityScript.Lang: Array, UnityBuiltins, UnityRuntimeServices), for running the app's scripts on this machine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace UnityScript.Lang
{
	public class Array : IList
	{
		private List<object> _items = new List<object>();

		// A single collection (not a string) is copied element by element.
		public Array(params object[] items)
		{
			if (items.Length == 1 && items[0] is IEnumerable && !(items[0] is string))
				foreach (object item in (IEnumerable)items[0]) _items.Add(item);
			else
				_items.AddRange(items);
		}

		public int Count { get { return _items.Count; } }

		public int length
		{
			get { return _items.Count; }
			set
			{
				if (value < _items.Count) _items.RemoveRange(value, _items.Count - value);
				while (_items.Count < value) _items.Add(null);
			}
		}

		public object this[int index]
		{
			get { return _items[index]; }
			set
			{
				if (index >= _items.Count) length = index + 1;
				_items[index] = value;
			}
		}

		public int Add(object value)
		{
			_items.Add(value);
			return _items.Count - 1;
		}

		public int Push(object value)
		{
			_items.Add(value);
			return _items.Count;
		}

		public object Shift()
		{
			if (_items.Count == 0) return null;
			object first = _items[0];
			_items.RemoveAt(0);
			return first;
		}

		public void Remove(object value) { _items.Remove(value); }

		public void RemoveAt(int index) { _items.RemoveAt(index); }

		public void Clear() { _items.Clear(); }

		public bool Contains(object value) { return _items.Contains(value); }

		public void Sort() { _items.Sort(Comparer.Default.Compare); }

		public void Reverse() { _items.Reverse(); }

		public Array Concat(ICollection value)
		{
			Array result = new Array(_items);
			foreach (object item in value) result.Add(item);
			return result;
		}

		public System.Array ToBuiltin(Type type)
		{
			System.Array result = System.Array.CreateInstance(type, _items.Count);
			for (int i = 0; i < _items.Count; i++) result.SetValue(_items[i], i);
			return result;
		}

		public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

		int IList.IndexOf(object value) { return _items.IndexOf(value); }
		void IList.Insert(int index, object value) { _items.Insert(index, value); }
		bool IList.IsFixedSize { get { return false; } }
		bool IList.IsReadOnly { get { return false; } }
		void ICollection.CopyTo(System.Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
		bool ICollection.IsSynchronized { get { return false; } }
		object ICollection.SyncRoot { get { return this; } }
	}

	public static class UnityBuiltins
	{
		// JavaScript-like: the leading number of the text counts; no number gives 0.
		public static int parseInt(string value)
		{
			Match m = Regex.Match(value ?? "", @"^\s*[-+]?\d+");
			int result;
			return m.Success && int.TryParse(m.Value.Trim(), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out result) ? result : 0;
		}

		public static float parseFloat(string value)
		{
			Match m = Regex.Match(value ?? "", @"^\s*[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
			float result;
			return m.Success && float.TryParse(m.Value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
		}
	}

	public static class UnityRuntimeServices
	{
		// A list gives an enumerator whose current element Update can replace, as converted
		// foreach loops write their loop variable back.
		public static IEnumerator GetEnumerator(object obj)
		{
			if (obj is IList) return new ListUpdateableEnumerator((IList)obj);
			if (obj is IEnumerator) return (IEnumerator)obj;
			return ((IEnumerable)obj).GetEnumerator();
		}

		public static void Update(IEnumerator e, object newValue)
		{
			ListUpdateableEnumerator l = e as ListUpdateableEnumerator;
			if (l != null) l.Update(newValue);
		}

		private class ListUpdateableEnumerator : IEnumerator
		{
			private IList _list;
			private int _index = -1;

			public ListUpdateableEnumerator(IList list) { _list = list; }

			public object Current { get { return _list[_index]; } }

			public bool MoveNext() { return ++_index < _list.Count; }

			public void Reset() { _index = -1; }

			public void Update(object newValue) { _list[_index] = newValue; }
		}
	}
}
