using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxveZa
{
	/// <summary>
	/// An ordered list that holds at most one item per key; adding an item whose key is already
	/// present leaves the list unchanged. Null items have no key and are skipped.
	/// </summary>
	public class UniqueCollection<TKey, TValue> : IList<TValue>
	{
		readonly Func<TValue, TKey> keySelector;
		readonly List<TValue> items = new List<TValue>();
		readonly Dictionary<TKey, TValue> byKey = new Dictionary<TKey, TValue>();

		public UniqueCollection(Func<TValue, TKey> keySelector)
		{
			this.keySelector = keySelector;
		}

		public UniqueCollection(Func<TValue, TKey> keySelector, IEnumerable<TValue> items)
			: this(keySelector)
		{
			AddRange(items);
		}

		public virtual void Add(TValue item)
		{
			if (item == null || byKey.ContainsKey(keySelector(item)))
				return;

			byKey.Add(keySelector(item), item);
			items.Add(item);
		}

		public void AddRange(IEnumerable<TValue> list)
		{
			// Copied first, so a range taken from this collection itself can be added.
			foreach (var item in list.ToList())
				Add(item);
		}

		/// <summary>
		/// Replaces the item with the same key in place, or appends the item.
		/// </summary>
		public void AddOrReplace(TValue item)
		{
			var index = IndexOf(item);
			if (index < 0)
				Add(item);
			else
				this[index] = item;
		}

		public TValue GetByKey(TKey key)
		{
			TValue item;
			byKey.TryGetValue(key, out item);
			return item;
		}

		public bool ContainsKey(TKey key)
		{
			return key != null && byKey.ContainsKey(key);
		}

		#region IList implementation

		public TValue this[int index]
		{
			get { return items[index]; }
			set
			{
				byKey.Remove(keySelector(items[index]));
				byKey[keySelector(value)] = value;
				items[index] = value;
			}
		}

		public int Count { get { return items.Count; } }

		public bool IsReadOnly { get { return false; } }

		public int IndexOf(TValue item)
		{
			if (item == null || !byKey.ContainsKey(keySelector(item)))
				return -1;

			var key = keySelector(item);
			return items.FindIndex(i => EqualityComparer<TKey>.Default.Equals(keySelector(i), key));
		}

		public void Insert(int index, TValue item)
		{
			if (item == null || byKey.ContainsKey(keySelector(item)))
				return;

			byKey.Add(keySelector(item), item);
			items.Insert(index, item);
		}

		public void RemoveAt(int index)
		{
			byKey.Remove(keySelector(items[index]));
			items.RemoveAt(index);
		}

		public bool Remove(TValue item)
		{
			var index = IndexOf(item);
			if (index < 0)
				return false;

			RemoveAt(index);
			return true;
		}

		public virtual void Clear()
		{
			items.Clear();
			byKey.Clear();
		}

		/// <summary>
		/// Matches by key, so a separate copy of a held item is found too.
		/// </summary>
		public bool Contains(TValue item)
		{
			return item != null && byKey.ContainsKey(keySelector(item));
		}

		public void CopyTo(TValue[] array, int arrayIndex)
		{
			items.CopyTo(array, arrayIndex);
		}

		public IEnumerator<TValue> GetEnumerator()
		{
			return items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
