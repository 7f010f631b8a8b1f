/*
 * Keeps NameMap entries in an ArrayList sorted by From. Lookups, inserts and removals by name use
 * a binary search with a plain string key, which is compared through NameMap's ordering, so they
 * ignore case and Add never inserts a second entry for a name. Add finds or inserts an entry, and
 * the string indexer goes through Add, so reading by name also creates entries. The NameMap
 * overloads of Remove, Contains and IndexOf search linearly by equality, which for NameMap is
 * reference identity, not name.
 */
using System;
using System.Collections;

namespace GalroRo.Interior.Collections
{
    public class NameMapCollection : ICollection
    {
        private ArrayList m_alContainer = new ArrayList();

        public NameMapCollection()
        {
        }

        public NameMap Add(string strName)
        {
            NameMap nmItem;
            // A negative result is the bitwise complement of the index where strName belongs; for
            // example, -3 means insert at 2, which keeps the list sorted.
            int iPos = this.m_alContainer.BinarySearch(strName);

            if (iPos >= 0) {
                nmItem = (NameMap)this.m_alContainer[iPos];
            } else {
                nmItem = new NameMap(strName);
                this.m_alContainer.Insert(~iPos, nmItem);
            }

            return nmItem;
        }

        public void Remove(string strName)
        {
            int iPos = this.m_alContainer.BinarySearch(strName);

            if (iPos >= 0) {
                this.m_alContainer.RemoveAt(iPos);
            }
        }

        public void Remove(NameMap value)
        {
            this.m_alContainer.Remove(value);
        }

        public void RemoveAt(int index)
        {
            this.m_alContainer.RemoveAt(index);
        }

        public bool Contains(string strName)
        {
            return (this.m_alContainer.BinarySearch(strName) >= 0);
        }

        public bool Contains(NameMap value)
        {
            return this.m_alContainer.Contains(value);
        }

        public void Clear()
        {
            this.m_alContainer.Clear();
        }

        public int IndexOf(NameMap value)
        {
            return this.m_alContainer.IndexOf(value);
        }

        public int IndexOf(string strName)
        {
            int iPos = this.m_alContainer.BinarySearch(strName);

            return ((iPos >= 0) ? iPos : -1 );
        }

        /// <summary>
        /// Reading an unknown name inserts a new entry with an empty To and returns it.
        /// </summary>
        public NameMap this[string strName] { get { return this.Add(strName); } }

        public NameMap this[int index]
        {
            get
            {
                return (NameMap)this.m_alContainer[index];
            }
        }

        #region ICollection Members

        public bool IsSynchronized
        {
            get { return this.m_alContainer.IsSynchronized; }
        }

        public int Count
        {
            get { return this.m_alContainer.Count; }
        }

        public void CopyTo(Array array, int index)
        {
            this.m_alContainer.CopyTo(array, index);
        }

        public object SyncRoot
        {
            get { return this.m_alContainer.SyncRoot; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator()
        {
            return this.m_alContainer.GetEnumerator();
        }

        #endregion
    }
}
