// Stand-in for the PQueue priority-queue library (not available here): a sorted queue, highest priority first, equal priorities in arrival order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PQueue
{
	public class PriorityQueue : IEnumerable
	{
		struct Entry
		{
			public object item;
			public IComparable priority;
		}

		// Kept in dequeue order: highest priority first, first in first out among equals.
		readonly List<Entry> entries;

		public PriorityQueue(int initialCapacity) { entries = new List<Entry>(initialCapacity); }

		public int Count { get { return entries.Count; } }

		public void Enqueue(object item, IComparable priority)
		{
			// After every entry whose priority is not lower than the new one.
			int lo = 0, hi = entries.Count;
			while (lo < hi)
			{
				int mid = (lo + hi) / 2;
				if (priority.CompareTo(entries[mid].priority) > 0) hi = mid;
				else lo = mid + 1;
			}
			entries.Insert(lo, new Entry { item = item, priority = priority });
		}

		/// <summary>Removes and returns the item with the highest priority.</summary>
		public object Dequeue()
		{
			if (entries.Count == 0) throw new InvalidOperationException("The priority queue is empty.");
			object item = entries[0].item;
			entries.RemoveAt(0);
			return item;
		}

		/// <summary>Removes the first entry holding this item.</summary>
		public void Remove(object item)
		{
			int index = entries.FindIndex(e => Equals(e.item, item));
			if (index >= 0) entries.RemoveAt(index);
		}

		/// <summary>The items in dequeue order.</summary>
		public IEnumerator GetEnumerator() { return entries.Select(e => e.item).ToList().GetEnumerator(); }
	}

	/// <summary>A priority that orders the other way: the smallest value comes out first.</summary>
	public struct ReversePriority<T> : IComparable where T : IComparable
	{
		readonly T value;

		public ReversePriority(T value) { this.value = value; }

		public int CompareTo(object obj) { return ((ReversePriority<T>)obj).value.CompareTo(value); }
	}
}
