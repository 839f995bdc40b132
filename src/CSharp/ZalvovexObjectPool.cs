using System.Collections.Generic;

// keeps unused objects (or structs) of one type to hand them out again
public class ZalvovexObjectPool<T> where T : new() {
	private static Stack<T> pool = new Stack<T>();

	public static T Get() {
		return pool.Count > 0 ? pool.Pop() : new T();
	}

	public static void Put(T obj) {
		pool.Push(obj);
	}
}

// clears collections before giving them back to ZalvovexObjectPool
public class ZalvovexCollectionPool<C, T> where C : ICollection<T>, new() {
	public static void Put(C collection) {
		if (collection == null)
			return;
		collection.Clear();
		ZalvovexObjectPool<C>.Put(collection);
	}
}

// resets objects before giving them back to ZalvovexObjectPool
public class ZalvovexResetablePool<T> where T : Resetable, new() {
	public static void Put(T obj) {
		if (obj == null)
			return;
		obj.Reset();
		ZalvovexObjectPool<T>.Put(obj);
	}
}

public class ZalvovexDictionaryPool<K, V> : ZalvovexCollectionPool<Dictionary<K, V>, KeyValuePair<K, V>> {}

public class ShmObjectPool<T> : ZalvovexObjectPool<T> where T : new() {}
public class ShmCollectionPool<C, T> : ZalvovexCollectionPool<C, T> where C : ICollection<T>, new() {}
public class ShmResetablePool<T> : ZalvovexResetablePool<T> where T : Resetable, new() {}
