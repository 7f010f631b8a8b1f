/*
 * Holds distinct, non-null values in an object array kept sorted by an IComparer, with m_nSize
 * counting the used slots at the front. Every lookup, add and remove runs a binary search over
 * that prefix, and an add that meets an equal value replaces it instead of inserting, so the
 * comparer decides what counts as a duplicate. Inserts, removals and Clear bump m_nVersion, which
 * the nested enumerator checks so that it fails once the set has been changed under it.
 * Synchronized wraps a set in SyncSortedSet, which forwards each call to the wrapped set under a
 * lock on its SyncRoot.
 */
using System;
using System.Collections;

namespace GalroRo.Interior.Collections
{
    #region SortedSet

    [Serializable]
    public class SortedSet : IEnumerable, ICloneable
    {
        /// <summary>
        /// Only indices below m_nSize are in use, in ascending comparer order; slots past them are
        /// null.
        /// </summary>
        private object[] m_aoValues;

        private int m_nSize;
        /// <summary>
        /// Incremented by inserts, removals and Clear, and compared by enumerators to detect
        /// changes; replacing an equal value in Add leaves it unchanged.
        /// </summary>
        private int m_nVersion;
        /// <summary>
        /// Never null: constructors fall back to Comparer.Default when given null.
        /// </summary>
        private IComparer m_compCurrent;
        /// <summary>
        /// Used by the parameterless constructor and Clear, when Capacity is set to zero, and when
        /// a zero-length array must grow.
        /// </summary>
        private const int _defaultCapacity = 16;

        public SortedSet()
        {
            this.m_aoValues = new object[SortedSet._defaultCapacity];
            this.m_compCurrent = Comparer.Default;
        }

        /// <summary>
        /// A capacity of zero is allowed and gives an empty array that _EnsureCapacity grows to the
        /// default on the first insert.
        /// </summary>
        public SortedSet(int initialCapacity)
        {
            if (initialCapacity < 0) {
                throw new ArgumentOutOfRangeException("initialCapacity", "ArgumentOutOfRange_NeedNonNegNum");
            }
            this.m_aoValues = new object[initialCapacity];
            this.m_compCurrent = Comparer.Default;
        }

        /// <summary>
        /// A null comparer keeps the Comparer.Default set by the parameterless constructor.
        /// </summary>
        public SortedSet(IComparer compCurrent) : this()
        {
            if (compCurrent != null) {
                this.m_compCurrent = compCurrent;
            }
        }

        /// <summary>
        /// Capacity is applied after the default array exists, so a capacity of zero leaves a
        /// default-sized array, because the Capacity setter maps zero to the default.
        /// </summary>
        public SortedSet(IComparer compCurrent, int capacity) : this(compCurrent)
        {
            this.Capacity = capacity;
        }

        public SortedSet(IDictionary d) : this(d, null)
        {
        }

        /// <summary>
        /// Values are copied and sorted once here; of values the comparer finds equal only the
        /// last in sorted order is kept, as Add would.
        /// </summary>
        public SortedSet(IDictionary d, IComparer compCurrent) : this(compCurrent, d != null ? d.Count : 0)
        {
            if (d == null) {
                throw new ArgumentNullException("d", "ArgumentNull_Dictionary");
            }
            d.Values.CopyTo(this.m_aoValues, 0);
            // Sort with compCurrent as passed; when it is null Array.Sort uses the default comparer,
            // which matches the one this() installed.
            Array.Sort(this.m_aoValues, compCurrent);
            this.m_nSize = d.Count;
            // Walking down from the end, each adjacent pair the comparer calls equal loses its
            // earlier member, and moving downward keeps the indices still to be checked valid
            // after each shift. Example: sorted [1,2,2,3] checks (2,3) at i=3, removes index 1 at
            // i=2 to leave [1,2,3], then checks (1,2) at i=1.
            for (int i = this.m_nSize - 1; i > 0; i--) if (this.m_compCurrent.Compare(this.m_aoValues[i - 1], this.m_aoValues[i]) == 0) this.RemoveAt(i - 1);
        }

        #region Methods
            /// <summary>
            /// Rejects null. When the comparer finds an equal value, that slot is overwritten with
            /// the new object and the count stays the same; otherwise the value is inserted at the
            /// complement of the search result.
            /// </summary>
            public virtual void Add(object objValue)
            {
                if (objValue == null) {
                    throw new ArgumentNullException("key", "ArgumentNull_Key");
                }
                int iPos = Array.BinarySearch(this.m_aoValues, 0, this.m_nSize, objValue, this.m_compCurrent);
            
                if (iPos >= 0) {
                    this.m_aoValues[iPos] = objValue;
                    return;
                }
                this._Insert(~iPos, objValue);
            }

            public virtual int Capacity
            {
                get
                {
                    return this.m_aoValues.Length;
                }
                // Growing or shrinking copies the used prefix into a new array of exactly the
                // given length. A value below Count throws, which also rejects every negative
                // value; zero, possible only on an empty set, swaps in a fresh default-sized array
                // instead. Setting the current length does nothing.
                set
                {
                    if (value != this.m_aoValues.Length) {
                        if (value < this.m_nSize) {
                            throw new ArgumentOutOfRangeException("value", "ArgumentOutOfRange_SmallCapacity");
                        }
                        if (value > 0) {
                            object[] aoNewValues = new object[value];
                            if (this.m_nSize > 0) {
                                Array.Copy(this.m_aoValues, 0, aoNewValues, 0, this.m_nSize);
                            }
                            this.m_aoValues = aoNewValues;
                            return;
                        }
                        this.m_aoValues = new object[_defaultCapacity];
                    }
                }
            }

            public virtual int Count { get { return this.m_nSize; } }
            public virtual bool IsReadOnly { get { return false; } }
            public virtual bool IsFixedSize { get { return false; } }
            public virtual bool IsSynchronized { get { return false; } }
            public virtual object SyncRoot { get { return this; } }

            /// <summary>
            /// Replaces the array rather than clearing it, so capacity returns to the default.
            /// </summary>
            public virtual void Clear()
            {
                this.m_nVersion++;
                this.m_nSize = 0;
                this.m_aoValues = new object[SortedSet._defaultCapacity];
            }

            /// <summary>
            /// The clone gets an array sized to the current count and holds the same value
            /// references and comparer; its version starts equal to this set's.
            /// </summary>
            public virtual object Clone()
            {
                SortedSet ssClone = new SortedSet(this.m_nSize);
                Array.Copy(this.m_aoValues, 0, ssClone.m_aoValues, 0, this.m_nSize);
                ssClone.m_nSize = this.m_nSize;
                ssClone.m_nVersion = this.m_nVersion;
                ssClone.m_compCurrent = this.m_compCurrent;
                return ssClone;
            }

            public virtual bool Contains(object objValue)
            {
                return (this.IndexOf(objValue) >= 0);
            }

            public virtual void CopyTo(Array array, int arrayIndex)
            {
                if (array == null) {
                    throw new ArgumentNullException("array", "ArgumentNull_Array");
                }
                if (array.Rank != 1) {
                    throw new ArgumentException("Arg_RankMultiDimNotSupported");
                }
                if (arrayIndex < 0) {
                    throw new ArgumentOutOfRangeException("arrayIndex", "ArgumentOutOfRange_NeedNonNegNum");
                }
                if (array.Length - arrayIndex < this.Count) {
                    throw new ArgumentException("Arg_ArrayPlusOffTooSmall");
                }
                Array.Copy(this.m_aoValues, 0, array, arrayIndex, this.m_nSize);
            }

            public virtual object this[int index]
            {
                get
                {
                    if (index < 0 || index >= this.m_nSize) {
                        throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
                    }
                    return this.m_aoValues[index];
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return this.GetEnumerator();
            }

            public virtual IEnumerator GetEnumerator()
            {
                return new SortedSetEnumerator(this, 0, this.m_nSize);
            }

            /// <summary>
            /// Returns -1 for any miss rather than the complement Array.BinarySearch gives, so
            /// callers cannot use it to find an insertion point.
            /// </summary>
            public virtual int IndexOf(object objValue)
            {
                if (objValue == null) {
                    throw new ArgumentNullException("key", "ArgumentNull_Key");
                }
                int iPos = Array.BinarySearch(this.m_aoValues, 0, this.m_nSize, objValue, this.m_compCurrent);
                if (iPos < 0) {
                    return -1;
                }
                return iPos;
            }

            /// <summary>
            /// Shifts the tail left by one and nulls the freed last slot so the array no longer
            /// references the removed value. Example: removing index 1 from [a,b,c] copies c to
            /// index 1, then clears index 2, leaving size 2.
            /// </summary>
            public virtual void RemoveAt(int index)
            {
                if (index < 0 || index >= this.m_nSize) {
                    throw new ArgumentOutOfRangeException("index", "ArgumentOutOfRange_Index");
                }
                this.m_nSize--;
                if (index < this.m_nSize) {
                    Array.Copy(this.m_aoValues, index + 1, this.m_aoValues, index, this.m_nSize - index);
                }
                this.m_aoValues[this.m_nSize] = null;
                this.m_nVersion++;
            }

            public virtual void Remove(object objValue)
            {
                int iPos = this.IndexOf(objValue);
                if (iPos >= 0) {
                    this.RemoveAt(iPos);
                }
            }

            /// <summary>
            /// typeArray must be a type that every stored value can be stored as, or the copy in
            /// CopyTo fails.
            /// </summary>
            public Array ToArray(Type typeArray)
            {
                Array arrValues = Array.CreateInstance(typeArray, this.Count);
                this.CopyTo(arrValues, 0);
                return arrValues;
            }

            /// <summary>
            /// Walks indices startIndex to endIndex-1 of the owner's array directly, with no copy.
            /// index starts one before startIndex, and current is true only after a successful
            /// MoveNext, which guards Current and Value.
            /// </summary>
            [Serializable]
            private class SortedSetEnumerator : IEnumerator, ICloneable
            {
                private SortedSet m_ssOwner;

                private int index;
                private int startIndex;
                private int endIndex;
                private int m_nVersion;
                private bool current;

                internal SortedSetEnumerator(SortedSet ssOwner, int index, int count)
                {
                    this.m_ssOwner = ssOwner;
                    this.index = index - 1;
                    this.startIndex = index;
                    this.endIndex = index + count;
                    this.m_nVersion = ssOwner.m_nVersion;
                    this.current = false;
                }

                /// <summary>
                /// The copy refers to the same owner but keeps its own position, so both can
                /// advance separately.
                /// </summary>
                public object Clone()
                {
                    return base.MemberwiseClone();
                }

                public virtual bool MoveNext()
                {
                    // Any insert, removal or Clear since the enumerator was made makes every later
                    // MoveNext throw.
                    if (this.m_nVersion != this.m_ssOwner.m_nVersion) {
                        throw new InvalidOperationException("InvalidOperation_EnumFailedVersion");
                    }
                    this.index++;
                    if (this.index < this.endIndex) {
                        this.current = true;
                        return true;
                    }
                    this.current = false;
                    return false;
                }

                /// <summary>
                /// Unlike Value, Current does not check the version, so it reads whatever now sits
                /// at index.
                /// </summary>
                public virtual object Current
                {
                    get
                    {
                        if (!this.current) {
                            throw new InvalidOperationException("InvalidOperation_EnumOpCantHappen");
                        }
                        return this.m_ssOwner.m_aoValues[this.index];
                    }
                }

                public virtual object Value
                {
                    get
                    {
                        if (this.m_nVersion != this.m_ssOwner.m_nVersion) {
                            throw new InvalidOperationException("EnumFailedVersion");
                        }
                        if (!this.current) {
                            throw new InvalidOperationException("InvalidOperation_EnumOpCantHappen");
                        }
                        return this.m_ssOwner.m_aoValues[this.index];
                    }
                }

                public virtual void Reset()
                {
                    if (this.m_nVersion != this.m_ssOwner.m_nVersion) {
                        throw new InvalidOperationException("EnumFailedVersion");
                    }
                    this.index = this.startIndex - 1;
                    this.current = false;
                }
            }
        #endregion

        #region helpers
            /// <summary>
            /// Doubles the array, or starts at the default when it is empty, but never goes below
            /// min. Example: a full 16-slot array grows to 32.
            /// </summary>
            private void _EnsureCapacity(int min)
            {
                int newCapacity = ((this.m_aoValues.Length == 0) ? SortedSet._defaultCapacity : (this.m_aoValues.Length * 2));
                if (newCapacity < min) {
                    newCapacity = min;
                }
                this.Capacity = newCapacity;
            }

            /// <summary>
            /// Callers pass the complement of a failed binary search, so index lies between 0 and
            /// m_nSize and the order is kept. A full array grows first; then the values from index
            /// on move up one slot to open the gap.
            /// </summary>
            private void _Insert(int index, object objValue)
            {
                if (this.m_nSize == this.m_aoValues.Length) {
                    this._EnsureCapacity(this.m_nSize + 1);
                }
                if (index < this.m_nSize) {
                    Array.Copy(this.m_aoValues, index, this.m_aoValues, index + 1, this.m_nSize - index);
                }
                this.m_aoValues[index] = objValue;
                this.m_nSize++;
                this.m_nVersion++;
            }
        #endregion

        #region Misc
            /// <summary>
            /// Overrides each virtual member of SortedSet to act on the wrapped set, holding a lock
            /// on that set's SyncRoot around every call except the flag properties and SyncRoot
            /// itself.
            /// </summary>
            [Serializable]
            private class SyncSortedSet : SortedSet
            {
                private SortedSet _list;
                private object _root;

                internal SyncSortedSet(SortedSet list)
                {
                    this._list = list;
                    // For a plain SortedSet the root is the set itself; wrapping a wrapper reuses
                    // the inner root, so both wrappers share one lock.
                    this._root = list.SyncRoot;
                }

                public override int Count
                {
                    get
                    {
                        lock (this._root) {
                            return this._list.Count;
                        }
                    }
                }

                public override object SyncRoot
                {
                    get
                    {
                        return this._root;
                    }
                }

                public override bool IsReadOnly
                {
                    get
                    {
                        return this._list.IsReadOnly;
                    }
                }

                public override bool IsFixedSize
                {
                    get
                    {
                        return this._list.IsFixedSize;
                    }
                }

                public override bool IsSynchronized
                {
                    get
                    {
                        return true;
                    }
                }

                public override void Add(object objValue)
                {
                    lock (this._root) {
                        this._list.Add(objValue);
                    }
                }

                public override int Capacity
                {
                    get
                    {
                        lock (this._root) {
                            return this._list.Capacity;
                        }
                    }                    
                    set
                    {
                        lock (this._root) {
                            this._list.Capacity = value;
                        }
                    }
                }

                public override void Clear()
                {
                    lock (this._root) {
                        this._list.Clear();
                    }
                }

                /// <summary>
                /// Returns the wrapped set's own unsynchronized copy.
                /// </summary>
                public override object Clone()
                {
                    lock (this._root) {
                        return this._list.Clone();
                    }
                }

                public override bool Contains(object objValue)
                {
                    lock (this._root) {
                        return this._list.Contains(objValue);
                    }
                }

                public override void CopyTo(Array array, int index)
                {
                    lock (this._root) {
                        this._list.CopyTo(array, index);
                    }
                }

                public override object this[int index]
                {
                    get
                    {
                        lock (this._root) {
                            return this._list[index];
                        }
                    }
                }

                /// <summary>
                /// Only creating the enumerator is locked; callers that iterate while other threads
                /// write must hold SyncRoot for the whole loop, or MoveNext may throw on a version
                /// change.
                /// </summary>
                public override IEnumerator GetEnumerator()
                {
                    lock (this._root) {
                        return this._list.GetEnumerator();
                    }
                }

                public override int IndexOf(object objValue)
                {
                    lock (this._root) {
                        return this._list.IndexOf(objValue);
                    }
                }

                public override void RemoveAt(int index)
                {
                    lock (this._root) {
                        this._list.RemoveAt(index);
                    }
                }

                public override void Remove(object objValue)
                {
                    lock (this._root) {
                        this._list.Remove(objValue);
                    }
                }

                public override void TrimToSize()
                {
                    lock (this._root) {
                        this._list.TrimToSize();
                    }
                }
            }
        #endregion

        /// <summary>
        /// The wrapper and the original share the same data, so calls made directly on the original
        /// still take no lock.
        /// </summary>
        public static SortedSet Synchronized(SortedSet list)
        {
            if (list == null) {
                throw new ArgumentNullException("list");
            }
            return new SyncSortedSet(list);
        }

        /// <summary>
        /// Shrinks the array to Count; on an empty set the Capacity setter substitutes a
        /// default-sized array.
        /// </summary>
        public virtual void TrimToSize()
        {
            this.Capacity = this.m_nSize;
        }
    }
    #endregion
}
