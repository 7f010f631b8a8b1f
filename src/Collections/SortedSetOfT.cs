using System;
using System.Collections;
using System.Security.Permissions;

namespace GalroRo.Interior.Collections
{
	/// <summary>
	/// A sorted set keeps its items ordered by a comparer. Adding an item that compares
	/// equal to an existing item replaces the existing item.
	/// </summary>
	[SerializableAttribute()]
	public class SortedSet<T>: IEnumerable, ICloneable
	{
		// Static data
		private const int _defaultCapacity = 16;


		// Data members
		private T[]		_aoValues;
		private int		_nSize;
		private int		_nVersion;
		[NonSerializedAttribute()]
		private IComparer	_compCurrent;



		// Constructors
		public SortedSet()
		{
			_aoValues		= new T[_defaultCapacity];
			_compCurrent	= System.Collections.Comparer.Default;
		}


		public SortedSet(int initialCapacity)
		{
			if (initialCapacity < 0)
				throw new ArgumentOutOfRangeException("initialCapacity", "ArgumentOutOfRange_NeedNonNegNum");

			// Zero capacity is allowed; the first insert then grows to the default of 16.
			_aoValues = new T[initialCapacity];
			_compCurrent = System.Collections.Comparer.Default;
		}


		public SortedSet(IComparer compCurrent) : this()
		{
			// A null comparer keeps the default comparer rather than being stored.
			if (compCurrent != null)
				_compCurrent = compCurrent;
		}



		public SortedSet(IComparer compCurrent, int capacity) : this(compCurrent)
		{
			// Will trigger resize
			Capacity = capacity;
		}



		public SortedSet(IDictionary d) : this(d, null) {		}


		public SortedSet(IDictionary d, IComparer compCurrent) : this(compCurrent, (d != null ? d.Count : 0))
		{
			if (d == null)
				throw new ArgumentNullException("d", "ArgumentNull_Dictionary");

			// Copy the dictionary values into the backing store and sort them with
			// the supplied comparer, a null comparer sorts with the default one
			d.Values.CopyTo(_aoValues, 0);
			// Sorts the whole array, including empty slots past Count; with reference types the
			// trailing nulls may sort in ahead of the values.
			Array.Sort(_aoValues, compCurrent);

			_nSize = d.Count;
			// Of values the comparer finds equal only the last in sorted order is kept, as Add would.
			for (int i = _nSize - 1; i > 0; i--) if (_compCurrent.Compare(_aoValues[i - 1], _aoValues[i]) == 0) RemoveAt(i - 1);
		}



		// Interface implementation
		//


		virtual public void Add(T objValue)
		{
			if (objValue == null)
				throw new ArgumentNullException("key", "ArgumentNull_Key");

			// Return may be negative int32, if key missing
			// this is bitwise complimented to get the notional insert location
			//
			int nIndex = Array.BinarySearch(_aoValues, 0, _nSize, objValue, _compCurrent);

			// Equal items replace each other in place, so Count stays the same and the version is
			// not bumped.
			if (nIndex >= 0)
			{
				// Key exists replace given keys value
				_aoValues[nIndex] = objValue;
			}
			else
			{
				// Insert grows the backing storage when it is full
				_Insert(~nIndex, objValue);
			}
		}



		/// <summary>
		/// Increase or decrease the storage capacity of the collection
		/// </summary>
		virtual public int Capacity { get { return _aoValues.Length; }
			set
			{
				if (value != _aoValues.Length)
				{
					// Do not allow revision below active count of backing store
					if (value < _nSize)
						throw new ArgumentOutOfRangeException("value", "ArgumentOutOfRange_SmallCapacity");


					if (value > 0)
					{
						T[] objValues = new T[value];

						// Copy the info over
						if (_nSize > 0)
							Array.Copy(_aoValues, 0, objValues, 0, _nSize);

						_aoValues = objValues;
					}
					else
						_aoValues = new T[_defaultCapacity];
				}
			}
		}



		virtual public int Count { get { return _nSize; } }

		virtual public bool IsReadOnly { get { return false; } }
		virtual public bool IsFixedSize { get { return false; } }
		virtual public bool IsSynchronized { get { return false; } }
		virtual public object SyncRoot { get { return this; } }


		virtual public void Clear()
		{
			_nVersion++;

			_nSize = 0;
			// Allocates a fresh array rather than clearing, so references to old items are
			// released.
			_aoValues = new T[_defaultCapacity];
		}


		virtual public Object Clone()
		{
			// The clone shares the comparer and items, not copies; its capacity equals the current
			// count.
			SortedSet<T> lstBuffer = new SortedSet<T>(_nSize);

			// Copy to the new instance
			Array.Copy(_aoValues, 0, lstBuffer._aoValues, 0, _nSize);

			lstBuffer._nSize		= _nSize;
			lstBuffer._nVersion		= _nVersion;
			lstBuffer._compCurrent	= _compCurrent;

			return lstBuffer;
		}


		virtual public bool Contains(T objValue)
		{
			return (IndexOf(objValue) >= 0);
		}


		virtual public void CopyTo(System.Array array, int arrayIndex)
		{
			if (array == null)
				throw new ArgumentNullException("array", "ArgumentNull_Array");

			if (array.Rank != 1)
				throw new ArgumentException("Arg_RankMultiDimNotSupported");

			if (arrayIndex < 0)
				throw new ArgumentOutOfRangeException("arrayIndex", "ArgumentOutOfRange_NeedNonNegNum");

			if (array.Length - arrayIndex < Count)
				throw new ArgumentException("Arg_ArrayPlusOffTooSmall");

			// Copy the array to the target at the offset
			Array.Copy(_aoValues, 0, array, arrayIndex, _nSize);
		}


		virtual public T this[int index]
		{
			get
			{
				if (index < 0 || index >= _nSize)
					throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");

				return _aoValues[index];
			}
		}


		IEnumerator IEnumerable.GetEnumerator()
		{
			// Return the default getter interface (note generic entry as well)
			return GetEnumerator();
		}


		virtual public IEnumerator GetEnumerator()
		{
			return new SortedSetEnumerator(this, 0, _nSize);
		}



		virtual public int IndexOf(T objValue)
		{
			if (objValue == null)
				throw new ArgumentNullException("key", "ArgumentNull_Key");

			// Find the values index position in the backing store
			int nIndex = Array.BinarySearch(_aoValues, 0, _nSize, objValue, _compCurrent);

			// Has range of 32bit int then a negative index indicates the item is not present
			return ((nIndex >= 0) ? nIndex : -1);
		}


		virtual public void RemoveAt(int index)
		{
			if ((index < 0) || (index >= _nSize))
				throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");

			// We shift everybody above the value into one slot down, and the erase the last
			// empty slot
			_nSize--;

			// bypass copying if we simply the last element in the collection
			if (index < _nSize)
			{
				// Shifts the tail down one slot to close the gap; the last slot is then cleared so
				// it holds no stale reference.
				Array.Copy(_aoValues, index + 1, _aoValues, index, _nSize - index);
			}

			// Erase the last item, type default(T) returns a known empty object by number
			_aoValues[_nSize] = default(T);

			_nVersion++;
		}


		virtual public void Remove(T objValue)
		{
			int nIndex = IndexOf(objValue);

			if (nIndex >= 0)
			{
				RemoveAt(nIndex);
			}
		}


		public System.Array ToArray(System.Type typeArray)
		{
			// We return a runtime type as specified by the caller
			Array aBackingArray = Array.CreateInstance(typeArray, Count);
			CopyTo(aBackingArray, 0);

			return aBackingArray;
		}


		/// <summary>
		/// Return a thread syncronized wrapper around the supplied set
		/// </summary>
		public static SyncSortedSet<T> Synchronized(SortedSet<T> list)
		{
			if (list == null)
				throw new ArgumentNullException("list");

			return new SyncSortedSet<T>(list);
		}


		/// <summary>
		/// Reduce the storage capacity of the collection to its active count
		/// </summary>
		virtual public void TrimToSize()
		{
			Capacity = _nSize;
		}


		private void _EnsureCapacity(int min)
		{
			// Double the backing store, or start with the default capacity
			int nNewCapacity = (_aoValues.Length == 0) ? _defaultCapacity : _aoValues.Length * 2;

			if (nNewCapacity < min)
				nNewCapacity = min;

			Capacity = nNewCapacity;
		}


		private void _Insert(int index, T objValue)
		{
			// Grow the backing store when it is full
			if (_nSize == _aoValues.Length)
				_EnsureCapacity(_nSize + 1);

			// Shift everybody at and above the insert location one slot up
			if (index < _nSize)
			{
				// Opens a slot by moving items index.._nSize-1 up one place, keeping the order
				// sorted.
				Array.Copy(_aoValues, index, _aoValues, index + 1, _nSize - index);
			}

			_aoValues[index] = objValue;
			_nSize++;
			_nVersion++;
		}


		/// <summary>
		/// SyncSortedSet is a wrapper for a sortedset, allowing for thread syncronized access
		/// </summary>
		[SerializableAttribute()]
		public class SyncSortedSet<T>: SortedSet<T>
		{
			private SortedSet<T>	_list;
			private object				_root;

			// Constructor
			internal SyncSortedSet(SortedSet<T> list)
			{
				// Wraps the given set without copying; every call forwards to it under its
				// SyncRoot.
				_list = list;
				_root = list.SyncRoot;
			}


			public override int Count
			{
				get { lock(_root) { return _list.Count; } }
			}

			public override object SyncRoot
			{
				get { return _root; }
			}

			public override bool IsReadOnly
			{
				get { return _list.IsReadOnly; }
			}

			public override bool IsFixedSize
			{
				get { return _list.IsFixedSize; }
			}

			public override bool IsSynchronized
			{
				get { return true; }
			}


			public override void Add(T objValue)
			{
				lock (_root)
				{
					_list.Add(objValue);
				}
			}


			public override int Capacity
			{
				get { lock (_root) {return _list.Capacity; }
				}
				set { lock (_root) { _list.Capacity = value; } }
			}


			public override void Clear()
			{
				lock (_root)
				{
					_list.Clear();
				}
			}

			public override object Clone()
			{
				lock (_root)
				{
					return _list.Clone();
				}
			}

			public override bool Contains(T objValue)
			{
				lock (_root)
				{
					return _list.Contains(objValue);
				}
			}

			public override void CopyTo(System.Array array, int index)
			{
				lock (_root)
				{
					_list.CopyTo(array, index);
				}
			}

			public override T this[int index]
			{
				get { lock (_root) { return _list[index]; } }
			}


			public override IEnumerator GetEnumerator()
			{
				lock (_root)
				{
					// The lock covers only creating the enumerator; iterating it is not locked,
					// and a change made meanwhile makes MoveNext throw.
					return _list.GetEnumerator();
				}
			}


			public override int IndexOf(T objValue)
			{
				lock (_root)
				{
					return _list.IndexOf(objValue);
				}
			}


			public override void RemoveAt(int index)
			{
				lock (_root)
				{
					_list.RemoveAt(index);
				}
			}

			public override void Remove(T objValue)
			{
				lock (_root)
				{
					_list.Remove(objValue);
				}
			}


			public override void TrimToSize()
			{
				lock (_root)
				{
					_list.TrimToSize();
				}
			}
		}


		/// <summary>
		/// An enumerator for the internal components of the sorted list
		/// </summary>
		[Serializable()]
		private class SortedSetEnumerator : System.Collections.IEnumerator, System.ICloneable
		{
			private SortedSet<T>	_ssOwner;
			private int				_intIndex;
			private int				_intStartIndex;	// Used to allow checks on index offset
			private int				_intEndIndex;	// To set max bound
			private int				_intVersion;
			private bool			_bCurrent;


			// Clone method
			public object Clone()
			{
				return MemberwiseClone();
			}


			// Constructor
			internal SortedSetEnumerator(SortedSet<T> ssOwner, int index, int count)
			{
				_ssOwner = ssOwner;
				_intIndex = index - 1;
				_intStartIndex = index;
				_intEndIndex = index + count;
				_intVersion = ssOwner._nVersion;
				_bCurrent = false;
			}


			// Methods and Properties
			virtual public bool MoveNext()
			{
				// Any Add, Insert, RemoveAt or Clear after creation changes the version and makes
				// enumeration fail fast.
				if (_intVersion != _ssOwner._nVersion)
					throw new InvalidOperationException("InvalidOperation_EnumFailedVersion");

				_intIndex++;

				if (_intIndex < _intEndIndex)
				{
					_bCurrent = true;
					return true;
				}

				_bCurrent = false;
				return false;
			}


			virtual public object Current
			{
				get
				{
					if (!_bCurrent)
						throw new InvalidOperationException("InvalidOperation_EnumOpCantHappen");

					// Current reads without a version check, so it can return a stale or shifted
					// item after a change.
					return _ssOwner._aoValues[_intIndex];
				}
			}


			virtual public T Value
			{
				get
				{
					if (_intVersion != _ssOwner._nVersion)
						throw new InvalidOperationException("EnumFailedVersion");

					if (!_bCurrent)
						throw new System.InvalidOperationException("InvalidOperation_EnumOpCantHappen");

					return _ssOwner._aoValues[_intIndex];
				}
			}


			virtual public void Reset()
			{
				if (_intVersion != _ssOwner._nVersion)
					throw new InvalidOperationException("EnumFailedVersion");

				_intIndex = _intStartIndex - 1;
				_bCurrent = false;
			}
		}
	}
}
