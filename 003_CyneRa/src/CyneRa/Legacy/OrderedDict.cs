/*
 * A dictionary that keeps insertion order. list holds the keys in order, dict maps each key to its
 * value, and vallist is a cached copy of the values in key order that is rebuilt only on demand.
 * Every mutating method sets vallistNeedsUpdate, so the next read of Values rebuilds the cache.
 * Items can be reached by key or by position in the key list.
 */
using System.Collections.Generic;

namespace CyneRa.Legacy
{
	public class OrderedDict<TKey, TValue>
	{
		private List<TKey> list = new List<TKey>();
		private List<TValue> vallist = new List<TValue>();
		bool vallistNeedsUpdate = true;

		private Dictionary<TKey, TValue> dict = new Dictionary<TKey, TValue>();

		public OrderedDict()
		{
		}

		public void Clear()
		{
			dict.Clear();
			list.Clear();
			vallist.Clear();
			vallistNeedsUpdate = true;
		}

		/// <summary>
		/// Positional access goes through the key list; setting a value replaces it but keeps the
		/// key's position.
		/// </summary>
		public TValue this[int i]
		{
			get { return dict[list[i]]; }
			set { dict[list[i]] = value; vallistNeedsUpdate = true; }
		}

		public TValue this[TKey i]
		{
			get { return dict[i]; }
			// Assigning a new key appends it at the end, while assigning an existing key keeps its
			// place.
			set { if (!dict.ContainsKey(i)) list.Add(i); dict[i] = value; vallistNeedsUpdate = true; }
		}

		public bool ContainsKey(TKey k)
		{
			return dict.ContainsKey(k);
		}
		
		public int Count
		{
			get { return list.Count; }
		}
		
		/// <summary>
		/// Returns the internal key list itself, so changes made through it alter the stored order
		/// directly.
		/// </summary>
		public List<TKey> Keys
		{
			get { return list; }
		}
		
		public List<TValue> Values
		{
			// Returns the same list instance every time, rebuilt only after a change.
			get { UpdateValueList(); return vallist; }
		}

		
		public void Add(TKey k, TValue v)
		{
			// dict.Add throws on a duplicate key before list changes, so the two collections stay
			// in step.
			dict.Add(k, v);
			list.Add(k);
			CheckSanity();
			vallistNeedsUpdate = true;
		}
		
		public void Insert(int n, TKey k, TValue v)
		{
			list.Insert(n, k);
			// If the key already exists, the key just inserted at n is removed again before
			// rethrowing, so list and dict keep matching.
			try { dict.Add(k, v); } catch { list.RemoveAt(n); throw; }
			CheckSanity();
			vallistNeedsUpdate = true;
		}
		
		public void Remove(TKey k)
		{
			// Removing a missing key changes neither collection.
			list.Remove(k);
			dict.Remove(k);
			CheckSanity();
			vallistNeedsUpdate = true;
		}

		void UpdateValueList ()
		{
			if (vallistNeedsUpdate)
			{
				vallist.Clear ();
				for (int i=0; i<list.Count; i++)
				{
					vallist.Add (dict[list[i]]);
				}
				vallistNeedsUpdate = false;
			}
		}
	 
		public void Sort(System.Comparison<TValue> comp)
		{
			// Sorts the keys by comparing their values, so Keys, Values and positional indexing
			// all follow the new order; the dictionary itself is untouched.
			list.Sort(delegate (TKey d1, TKey d2) { return comp(dict[d1], dict[d2]);});
			vallistNeedsUpdate = true;
		}

		public IEnumerable<TValue> Where(System.Predicate<TValue> p)
		{
			// Builds a new list of matching values in key order.
			List<TValue> ret = new List<TValue>(list.Count);
			for (int i=0; i<list.Count; i++)
			{
				if (p(dict[list[i]]))
				{
					ret.Add(dict[list[i]]);
				}
			}
			return ret;
		}

		void CheckSanity()
		{
		}
	}
}
