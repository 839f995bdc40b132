/*
 * A growable list that can hand out its backing array: items[0..count) hold the elements, and the
 * slots past count are left at default by RemoveAt and Resize. Add doubles the storage when it is
 * full. Insert and RemoveAt shift the tail with Array.Copy, and RemoveAll compacts the survivors
 * in place. RemoveAll and Clear both finish through Resize, which clears the slots that were
 * dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class ZalvovexList<T> : IList<T> {
	private T[] items;
	private int count;

	public ZalvovexList() {
		items = new T[0];
	}

	public ZalvovexList(int capacity) {
		items = new T[capacity];
	}

	public ZalvovexList(IEnumerable<T> collection) : this() {
		AddRange(collection);
	}

	public int Count {
		get { return count; }
	}

	public int Capacity {
		get { return items.Length; }
		set { Array.Resize(ref items, value); }
	}

	public bool IsReadOnly {
		get { return false; }
	}

	public T this[int index] {
		get {
			// The uint cast folds the negative check into one compare: -1 becomes 4294967295,
			// which is never below count.
			if ((uint)index >= (uint)count)
				throw new ArgumentOutOfRangeException("index");
			return items[index];
		}
		set {
			if ((uint)index >= (uint)count)
				throw new ArgumentOutOfRangeException("index");
			items[index] = value;
		}
	}

	// makes room for at least capacity elements
	public void Reserve(int capacity) {
		if (capacity > items.Length) {
			Array.Resize(ref items, capacity);
		}
	}

	// sets the element count, new elements are default
	public void Resize(int newCount) {
		Reserve(newCount);
		if (newCount < count) {
			Array.Clear(items, newCount, count - newCount);
		}
		count = newCount;
	}

	// the array behind the list: it can be longer than Count
	public T[] GetInternalArray() {
		return items;
	}

	public void Add(T item) {
		if (count == items.Length) {
			// Math.Max sets the first growth from an empty array to 4 slots, then the storage
			// doubles: 0 -> 4 -> 8 -> 16.
			Reserve(Math.Max(4, count * 2));
		}
		items[count++] = item;
	}

	public void AddRange(IEnumerable<T> collection) {
		foreach (T item in collection) {
			Add(item);
		}
	}

	public void Insert(int index, T item) {
		if ((uint)index > (uint)count)
			throw new ArgumentOutOfRangeException("index");
		// Add grows count and storage and puts item at the end. The copy then moves
		// items[index..count-2] up one slot, and the last line writes item into the gap. Inserting
		// x at 1 into [a,b] gives [a,b,x], then [a,b,b], then [a,x,b].
		Add(item);
		Array.Copy(items, index, items, index + 1, count - index - 1);
		items[index] = item;
	}

	public int IndexOf(T item) {
		// Only the first count slots are searched, so default slots in spare capacity never match,
		// for example IndexOf(null).
		return Array.IndexOf(items, item, 0, count);
	}

	public bool Contains(T item) {
		return IndexOf(item) >= 0;
	}

	public bool Remove(T item) {
		int index = IndexOf(item);
		if (index < 0)
			return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index) {
		if ((uint)index >= (uint)count)
			throw new ArgumentOutOfRangeException("index");
		count--;
		Array.Copy(items, index + 1, items, index, count - index);
		// The shifted tail leaves a copy in the old last slot, which is reset to default here.
		items[count] = default(T);
	}

	public int RemoveAll(Predicate<T> match) {
		// kept trails i, so survivors keep their order. Removing evens from [1,2,3,4] writes
		// [1,3,3,4], and Resize(2) clears it to [1,3].
		int kept = 0;
		for (int i = 0; i < count; i++) {
			if (!match(items[i])) {
				items[kept++] = items[i];
			}
		}
		int removed = count - kept;
		Resize(kept);
		return removed;
	}

	public T Find(Predicate<T> match) {
		for (int i = 0; i < count; i++) {
			if (match(items[i]))
				return items[i];
		}
		// A miss returns default(T), which looks the same as a matching default element.
		return default(T);
	}

	public void Sort(Comparison<T> comparison) {
		// The nested comparer wraps the delegate, because this Array.Sort range overload takes an
		// IComparer.
		Array.Sort(items, 0, count, new ComparisonComparer(comparison));
	}

	public T[] ToArray() {
		T[] array = new T[count];
		Array.Copy(items, array, count);
		return array;
	}

	public void Clear() {
		Resize(0);
	}

	public void CopyTo(T[] array, int arrayIndex) {
		Array.Copy(items, 0, array, arrayIndex, count);
	}

	public IEnumerator<T> GetEnumerator() {
		for (int i = 0; i < count; i++) {
			yield return items[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}

	class ComparisonComparer : IComparer<T> {
		Comparison<T> comparison;

		public ComparisonComparer(Comparison<T> comparison) {
			this.comparison = comparison;
		}

		public int Compare(T x, T y) {
			return comparison(x, y);
		}
	}
}
