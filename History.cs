/*
 * Keeps an undo-style history in a list with a cursor. Add discards entries past the cursor and,
 * at capacity, the oldest entry, then points at the new item. Back and Forward move the cursor one
 * step and return the item there.
 */
using System.Collections.Generic;

namespace Quaveza
{
	public class History<T> : List<T>
	{
		private int current;
		private int capacity;

		public History(int capacity)
			: base(capacity)
		{
			this.capacity = capacity;
			current = -1;
		}

		/// <summary>
		/// With capacity 3, adding A, B and C and then calling Back leaves the cursor on B; adding
		/// D then drops C, giving A, B, D with the cursor on D.
		/// </summary>
		public void Add(T item)
		{
			if (current != Count - 1)
			{
				RemoveRange(current + 1, Count - current - 1);
			}
			if (Count >= capacity)
			{
				RemoveAt(0);
			}
			base.Add(item);
			current = Count - 1;
		}

		public T Back()
		{
			// At index 0 the cursor stays put and the first item is returned again; default(T)
			// comes back only when the cursor is -1.
			if (current > 0)
			{
				current--;
			}
			if (current >= 0)
			{
				return this[current];
			}
			else
			{
				return default(T);
			}
		}

		public void MoveTo(T item)
		{
			// IndexOf gives -1 for an item not in the list, which leaves no current entry.
			current = IndexOf(item);
		}

		public List<T> Past
		{
			get
			{
				List<T> ret = new List<T>();
				// Listed nearest first, the reverse of stored order.
				for (int i = current - 1; i >= 0; i--)
				{
					ret.Add(this[i]);
				}
				return ret;
			}
		}

		public List<T> Future
		{
			get
			{
				List<T> ret = new List<T>();
				for (int i = current + 1; i < Count; i++)
				{
					ret.Add(this[i]);
				}
				return ret;
			}
		}

		public T Forward()
		{
			if (current < Count - 1)
			{
				current++;
			}
			if (current != -1)
			{
				return this[current];
			}
			else
			{
				return default(T);
			}
		}

		public bool CanGoBack
		{
			get
			{
				return current > 0;
			}
		}

		public bool CanGoForward
		{
			get
			{
				return current < Count - 1;
			}
		}
	}
}
