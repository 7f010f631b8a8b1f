/*
 * Keeps a set of strings in an array sorted by a comparer that ignores case unless told otherwise,
 * so lookups, adds and removes use binary search over the used prefix of the array. Adding a value
 * that compares equal to one already present replaces it rather than adding a second copy. Inserts
 * go through _Insert and single removals through RemoveAt, which shift elements, grow storage
 * through Capacity, and bump a version number that the nested enumerator checks. A nested wrapper
 * serializes calls by locking the wrapped set's SyncRoot.
 */
using System;
using System.Collections;
using System.Text;

namespace GalroRo.Interior.Collections
{
	[Serializable]
	public class SortedStringSet : IEnumerable, ICloneable
	{
		/// <summary>
		/// Slots 0 to m_nSize-1 hold the values in ascending order under m_compCurrent, with no two
		/// comparing equal; later slots are null or spare capacity.
		/// </summary>
		string[]   m_astrValues;
		int        m_nSize;
		/// <summary>
		/// Incremented by _Insert, RemoveAt and Clear; enumerators compare it with their snapshot
		/// to detect changes.
		/// </summary>
		int        m_nVersion;
		IComparer  m_compCurrent;

		const int _defaultCapacity = 16;

		#region Constructors 

		public SortedStringSet() 
		{
			m_astrValues = new string[_defaultCapacity];
			// Without an argument the set ignores case, so "Abc" and "abc" count as one value.
			m_compCurrent = new CaseInsensitiveComparer();
		}

		public SortedStringSet(int initialCapacity)
		{
			if (initialCapacity < 0) 
			{
				throw new ArgumentOutOfRangeException("initialCapacity", "ArgumentOutOfRange_NeedNonNegNum");
			}
			// A capacity of 0 is allowed; the first insert then grows the array to
			// _defaultCapacity through _EnsureCapacity.
			m_astrValues = new string[initialCapacity];
			m_compCurrent = new CaseInsensitiveComparer();
		}

		public SortedStringSet(bool bIgnoreCase) : this()
		{
			if (bIgnoreCase)
			{
				m_compCurrent = new CaseInsensitiveComparer();
			}
			else
			{
				// Comparer.Default compares case-sensitively, so "Abc" and "abc" are kept as two
				// values.
				m_compCurrent = Comparer.Default;
			}
		}

		public SortedStringSet(bool bIgnoreCase, int capacity) : this(bIgnoreCase)
		{
			// The chained constructors have already set the comparer and a 16-slot array; this
			// resizes it, and a capacity of 0 gives a fresh 16-slot array instead.
			this.Capacity = capacity;
		}

		public SortedStringSet(IDictionary d) : this(d, true)
		{
		}

		/// <summary>
		/// The capacity is sized to d.Count before the body runs so the values fit; a null d gives
		/// capacity 0 here and is then rejected.
		/// </summary>
		public SortedStringSet(IDictionary d, bool bIgnoreCase) : this(bIgnoreCase, (d != null) ? d.Count : 0)
		{
			if (d == null)
			{
				throw new ArgumentNullException("d", "ArgumentNull_Dictionary");
			}
			// Copies the dictionary values straight in and sorts them; of values that compare
			// equal only the last in sorted order is kept, as Add would.
			d.Values.CopyTo(m_astrValues, 0);
			// With capacity d.Count the array holds exactly the copied values, so sorting the
			// whole array sorts just those; the values must be strings for the copy into the
			// string array.
			Array.Sort(m_astrValues, m_compCurrent);
			m_nSize = d.Count;
			// Walking downward keeps the indexes below i valid after each RemoveAt shift.
			for (int i = m_nSize - 1; i > 0; i--) if (m_compCurrent.Compare(m_astrValues[i - 1], m_astrValues[i]) == 0) RemoveAt(i - 1);
		}

		#endregion

		#region Methods

		public virtual void Add(string strValue) 
		{
			if (strValue == null)
			{
				throw new ArgumentNullException("strValue", "Argument Null");
			}
			
			// BinarySearch looks only at the used prefix; a negative result is the bitwise
			// complement of the insertion point.
			int i = Array.BinarySearch(m_astrValues, 0, m_nSize, strValue, m_compCurrent);

			if (i >= 0)
			{
				// An equal value is replaced, so with case ignored adding "ABC" over "abc" stores
				// "ABC"; m_nVersion is not bumped here.
				m_astrValues[i] = strValue;
			}
			else
			{
				// Example: with "a" and "c" stored, searching "b" returns -2, and ~(-2) = 1 puts
				// it between them.
				this._Insert(~i, strValue);
			}
		}

		public virtual void Add(SortedStringSet sssValues)
		{
			if (sssValues == null)
			{
				throw new ArgumentNullException("sssValues", "Argument Null");
			}
			// Goes through this.Add, so an overriding Add, such as the locking wrapper's, runs for
			// each value.
			for (int i = 0; i < sssValues.Count; i++)
			{
				this.Add(sssValues[i]);
			}
		}

		public virtual void AddSplit(string strValues, char[] acSplit)
		{
			this.AddSplit(strValues, acSplit, null);
		}

		public virtual void AddSplit(string strValues, char[] acSplit, char[] acTrim)
		{
			if (strValues == null)
			{
				throw new ArgumentNullException("strValues", "Argument Null");
			}
			if (acSplit == null)
			{
				throw new ArgumentNullException("acSplit", "Argument Null");
			}
			string[]   astrValues = strValues.Split(acSplit);

			for (int i = 0; i < astrValues.Length; i++)
			{
				// Trimming happens before the length check, so pieces made only of trim characters
				// are skipped as well as empty ones.
				string      strValue = (acTrim != null) ? astrValues[i].Trim(acTrim) : astrValues[i];

				if (strValue.Length > 0)
				{
					this.Add(strValue);
				}
			}
		}

		#endregion

		#region Properties

		public virtual int Capacity 
		{
			get 
			{
				return m_astrValues.Length;
			}
			set 
			{
				// Setting the current length does nothing.
				if (value != m_astrValues.Length) 
				{
					// Any negative value also fails here because m_nSize is never negative, so the
					// else branch below runs only for 0 on an empty set.
					if (value < m_nSize) 
					{
						throw new ArgumentOutOfRangeException("value", "ArgumentOutOfRange_SmallCapacity");
					}

					if (value > 0) 
					{
						string[] astrTemp = new string[value];
						if (m_nSize > 0)
						{
							Array.Copy(m_astrValues, 0, astrTemp, 0, m_nSize);
						}
						m_astrValues = astrTemp;
					} 
					else 
					{
						// A requested capacity of 0 yields _defaultCapacity slots, so TrimToSize
						// on an empty set leaves 16 slots.
						m_astrValues = new string[_defaultCapacity];
					}
				}
			}
		}

		public virtual int Count
		{
			get { return m_nSize; }
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		public virtual bool IsFixedSize
		{
			get { return false; }
		}

		public virtual bool IsSynchronized
		{
			get { return false; }
		}

		public virtual object SyncRoot
		{
			get { return this; }
		}

		public virtual void Clear()
		{
			m_nVersion++;
			m_nSize = 0;
			// Replacing the array rather than clearing it drops the old references and resets the
			// capacity to 16.
			m_astrValues = new string[_defaultCapacity];
		}

		public virtual object Clone()
		{
			// The clone gets an array sized to the current count, shares the comparer instance,
			// and copies the version number.
			SortedStringSet	  sssClone = new SortedStringSet(m_nSize);
			
			Array.Copy(m_astrValues, 0, sssClone.m_astrValues, 0, m_nSize);
			sssClone.m_nSize = m_nSize;
			sssClone.m_nVersion = m_nVersion;
			sssClone.m_compCurrent = m_compCurrent;
			return sssClone;
		}

		public virtual bool Contains(string strValue) 
		{
			return this.IndexOf(strValue) >= 0;
		}

		public virtual void CopyTo(Array array, int arrayIndex) 
		{
			if (array == null) 
			{
				throw new ArgumentNullException("array", "ArgumentNull_Array");
			}
			if (array.Rank != 1) 
			{
				throw new ArgumentException("Arg_RankMultiDimNotSupported");
			}
			if (arrayIndex < 0) 
			{
				throw new ArgumentOutOfRangeException("arrayIndex", "ArgumentOutOfRange_NeedNonNegNum");
			}
			// Only m_nSize elements are copied, so the spare capacity need not fit.
			if (array.Length - arrayIndex < Count) 
			{
				throw new ArgumentException("Arg_ArrayPlusOffTooSmall");
			}
			Array.Copy(m_astrValues, 0, array, arrayIndex, m_nSize);
		}

		/// <summary>
		/// There is no setter, so callers can't place a value out of sorted order.
		/// </summary>
		public virtual string this[int index] 
		{
			get 
			{
				if (index < 0 || index >= m_nSize) 
				{
					throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
				}
				return m_astrValues[index];
			}
		}

		/// <summary>
		/// Returns an IEnumerator for this SortedStringSet.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator() 
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Returns an IEnumerator for this SortedStringSet.
		/// </summary>
		public virtual IEnumerator GetEnumerator() 
		{
			// The enumerator covers positions 0 to m_nSize-1 as they stand when it is created.
			return new SortedStringSetEnumerator(this, 0, m_nSize);
		}

		public virtual int IndexOf(string strValue) 
		{
			if (strValue == null)
			{
				throw new ArgumentNullException("strValue", "Argument Null");
			}
			int i = Array.BinarySearch(m_astrValues, 0, m_nSize, strValue, m_compCurrent);

			// Any miss becomes -1, dropping the insertion point that Add uses.
			return (i >= 0) ? i : -1;
		}

		public virtual void RemoveAt(int index) 
		{
			if ((index < 0) || (index >= m_nSize)) 
			{
				throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
			}
			m_nSize--;
			if (index < m_nSize) 
			{
				// Shifts the tail left by one to close the gap; removing the last element needs no
				// copy.
				Array.Copy(m_astrValues, index + 1, m_astrValues, index, m_nSize - index);
			}
			// Clears the vacated slot so the array keeps no reference to the removed string.
			m_astrValues[m_nSize] = null;
			m_nVersion++;
		}

		public virtual void Remove(string strValue) 
		{
			int	   nIndex = this.IndexOf(strValue);

			if (nIndex >= 0)
			{
				this.RemoveAt(nIndex);
			}
		}

		public virtual void RemoveSplit(string strValues, char[] acSplit)
		{
			this.RemoveSplit(strValues, acSplit, null);
		}

		public virtual void RemoveSplit(string strValues, char[] acSplit, char[] acTrim)
		{
			if (strValues == null)
			{
				throw new ArgumentNullException("strValues", "Argument Null");
			}
			if (acSplit == null)
			{
				throw new ArgumentNullException("acSplit", "Argument Null");
			}
			string[]   astrValues = strValues.Split(acSplit);

            for (int i = 0; i < astrValues.Length; i++)
			{
				string      strValue = (acTrim != null) ? astrValues[i].Trim(acTrim) : astrValues[i];
                // Unlike AddSplit, empty pieces are not skipped; Remove of a value that isn't
                // present does nothing.
                this.Remove(strValue);
			}
		}

		public Array ToArray(Type typeArray)
		{
			// The element type must be able to hold strings, otherwise the copy in CopyTo throws.
			Array	      arrArray = Array.CreateInstance(typeArray, this.Count);

			this.CopyTo(arrArray, 0);
			return arrArray;
		}

		public string ToString(string strSeperator)
		{
			StringBuilder   sb = new StringBuilder();

			for (int i = 0; i < this.Count; i++)
			{
				if (i > 0)
				{
					sb.Append(strSeperator);
				}
				// Values are joined in sorted order; an empty set gives an empty string.
				sb.Append(this[i]);
			}
			return sb.ToString();
		}

		public override string ToString()
		{
			return ToString(",");
		}

		public static SortedStringSet Synchronized(SortedStringSet list) 
		{
			if (list == null)
				throw new ArgumentNullException("list");
			// The wrapper locks list.SyncRoot, which for a plain set is the set itself, so code
			// that locks the original set shares the same lock.
			return new SyncSortedStringSet(list);
		}
		
		public virtual void TrimToSize() 
		{
			this.Capacity = m_nSize;
		}

		#endregion

		#region Private Methods

		private void _EnsureCapacity(int min) 
		{
			// Doubles the length, or starts at 16 from an empty array; for example a full 16-slot
			// array grows to 32, unless min asks for more.
			int nNewCapacity = ((m_astrValues.Length == 0) ? _defaultCapacity : m_astrValues.Length * 2);

			if (nNewCapacity < min) 
			{
				nNewCapacity = min;
			}
			this.Capacity = nNewCapacity;
		}

		private void _Insert(int index, string strValue)
		{
			//////////////////////////////////////////////////////////////////////
			// INSERTS A VALUE INTO THE ARRAY
			//////////////////////////////////////////////////////////////////////
			if (m_nSize == m_astrValues.Length) 
			{
				// Growth happens only when every slot is used, before the shift, which needs one
				// free slot at the end.
				this._EnsureCapacity(m_nSize + 1);
			}
			if (index < m_nSize) 
			{
				// Moves positions index to m_nSize-1 right by one to open the slot.
				Array.Copy(m_astrValues, index, m_astrValues, index + 1, m_nSize - index);
			}
			m_astrValues[index] = strValue;
			m_nSize++;
			m_nVersion++;		
		}
		
		#endregion
		
		#region Nested Class SyncSortedStringSet

		[Serializable]
		private class SyncSortedStringSet : SortedStringSet 
		{
			/// <summary>
			/// The wrapped set; the locking overrides forward to it while holding _root.
			/// </summary>
			private SortedStringSet		_list;
			private object				_root;

			internal SyncSortedStringSet(SortedStringSet list) 
			{
				_list = list; 
				_root = list.SyncRoot;
			}

			public override int Count 
			{
				get 
				{
					lock(_root) 
					{ 
						return _list.Count; 
					} 
				}
			}

			public override object SyncRoot 
			{
				get 
				{ 
					return _root; 
				}
			}
			
			public override bool IsReadOnly 
			{
				get 
				{ 
					return _list.IsReadOnly; 
				}
			}

			public override bool IsFixedSize 
			{
				get 
				{ 
					return _list.IsFixedSize; 
				}
			}

			public override bool IsSynchronized 
			{
				get 
				{ 
					return true; 
				}
			}

			public override void Add(string strValue) 
			{
				lock(_root) 
				{ 
					_list.Add(strValue);
				}
			}
		
			public override int Capacity 
			{
				get 
				{
					lock(_root) 
					{ 
						return _list.Capacity; 
					} 
				}
				set 
				{
					lock(_root) 
					{ 
						_list.Capacity = value; 
					} 
				}
			}

			public override void Clear() 
			{
				lock(_root) 
				{ 
					_list.Clear(); 
				}
			}

			public override object Clone() 
			{
				lock(_root) 
				{ 
					return _list.Clone(); 
				}
			}

			public override bool Contains(string strValue) 
			{
				lock(_root) 
				{ 
					return _list.Contains(strValue); 
				}
			}

			public override void CopyTo(Array array, int index) 
			{
				lock(_root) 
				{ 
					_list.CopyTo(array, index); 
				}
			}

			public override string this[int index] 
			{
				get 
				{
					lock(_root) 
					{ 
						return _list[index]; 
					}
				}
			}

			public override IEnumerator GetEnumerator()
			{
				lock(_root)
				{
					// The lock is held only while the enumerator is created; later MoveNext calls
					// are not locked.
					return _list.GetEnumerator();
				}
			}

			public override int IndexOf(string strValue) 
			{
				lock(_root) 
				{ 
					return _list.IndexOf(strValue);
				}
			}

			public override void RemoveAt(int index) 
			{
				lock(_root) 
				{ 
					_list.RemoveAt(index); 
				}
			}

			public override void Remove(string strValue) 
			{
				lock(_root) 
				{ 
					_list.Remove(strValue); 
				}
			}

			public override void TrimToSize() 
			{
				lock(_root) 
				{ 
					_list.TrimToSize(); 
				}
			}
		}

		#endregion

		#region Nested Class SortedStringSetEnumerator

		[Serializable]
		private class SortedStringSetEnumerator : IEnumerator, ICloneable {
			private	SortedStringSet m_sssOwner;
			private int	m_nIndex;
			private int m_nStartIndex;
			private int	m_nEndIndex;
			private int	m_nVersion;
			private bool m_bCurrent;

			internal SortedStringSetEnumerator(SortedStringSet sssOwner, int index, int count) 
			{
				m_sssOwner = sssOwner;
				// Starts one before the first position, so the first MoveNext lands on index.
				m_nIndex = index - 1;
				m_nStartIndex = index;
				// Exclusive end of the range.
				m_nEndIndex = index + count;
				m_nVersion = sssOwner.m_nVersion;
				m_bCurrent = false;
			}

			public object Clone()
			{
				// MemberwiseClone copies the position and version snapshot, and the copy shares
				// the owner.
				return this.MemberwiseClone();
			}

			public virtual bool MoveNext()
			{
				// Any _Insert, RemoveAt or Clear on the owner after creation makes this throw.
				if (m_nVersion != m_sssOwner.m_nVersion) 
				{
					throw new InvalidOperationException("InvalidOperation_EnumFailedVersion");
				}
				m_nIndex++;
				if (m_nIndex < m_nEndIndex)
				{  
					m_bCurrent = true;
					return true;
				}
				m_bCurrent = false;
				return false;
			}

			public virtual object Current 
			{
				get 
				{
					// m_bCurrent is false before the first MoveNext and after the end, so Current
					// is valid only between them; unlike Value it does not check the version.
					if (!m_bCurrent) 
					{
						throw new InvalidOperationException("InvalidOperation_EnumOpCantHappen");
					}
					return m_sssOwner.m_astrValues[m_nIndex];
				}
			}

			public virtual string Value 
			{
				get 
				{
					if (m_nVersion != m_sssOwner.m_nVersion) 
					{
						throw new InvalidOperationException("EnumFailedVersion");
					}
					if (!m_bCurrent) 
					{
						throw new InvalidOperationException("InvalidOperation_EnumOpCantHappen");
					}

					return m_sssOwner.m_astrValues[m_nIndex];
				}
			}
			
			public virtual void Reset() 
			{
				if (m_nVersion != m_sssOwner.m_nVersion) 
				{
					throw new InvalidOperationException("EnumFailedVersion");
				}
				// Rewinds to before the start, so the next MoveNext returns the first element
				// again.
				m_nIndex = m_nStartIndex - 1;
				m_bCurrent = false;
			}
		}

		#endregion
	}
}
