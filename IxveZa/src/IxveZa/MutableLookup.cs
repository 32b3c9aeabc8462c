using System;
using System.Collections.Generic;

namespace IxveZa
{
	/// <summary>
	/// Maps each key to a collection that is created on the key's first Add.
	/// </summary>
	public class MutableLookup<TKey, TElement, TCollection> where TCollection : ICollection<TElement>
	{
		readonly Func<TCollection> collectionFactory;
		readonly Dictionary<TKey, TCollection> collections = new Dictionary<TKey, TCollection>();

		public MutableLookup(Func<TCollection> collectionFactory)
		{
			this.collectionFactory = collectionFactory;
		}

		public void Add(TKey key, TElement element)
		{
			TCollection collection;
			if (!collections.TryGetValue(key, out collection))
				collections[key] = collection = collectionFactory();

			collection.Add(element);
		}

		public bool ContainsKey(TKey key)
		{
			return collections.ContainsKey(key);
		}

		/// <summary>
		/// The default (null) for a key that was never added.
		/// </summary>
		public TCollection this[TKey key]
		{
			get
			{
				TCollection collection;
				collections.TryGetValue(key, out collection);
				return collection;
			}
		}
	}
}
