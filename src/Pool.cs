/*
 * Keyed instance pool. AddToPool appends under a key and creates the list on first use.
 * GetAndRemoveInstance removes the oldest entry for a key, or returns an empty Maybe when the key
 * is missing or its list is empty.
 */
using System.Collections.Generic;

public class Pool<T>
{
	private Dictionary<string, List<T>> _instanceTable = new Dictionary<string, List<T>>();
	
	public Dictionary<string, List<T>> InsntanceTable { get { return _instanceTable; } }
	
	public void AddToPool (string key, T instance)
	{
		if (!_instanceTable.ContainsKey (key)) {
			_instanceTable[key] = new List<T> ();
		}
		_instanceTable[key].Add (instance);
	}
	
	public Maybe<T> GetAndRemoveInstance (string key)
	{
		if (!_instanceTable.ContainsKey (key)) {
			return new Maybe<T> ();
		}

		if(_instanceTable[key].Count == 0){
			return new Maybe<T> ();
		}

		T instance = _instanceTable [key] [0];
		_instanceTable [key].RemoveAt (0);

		return new Maybe<T> (instance);
	}
}
