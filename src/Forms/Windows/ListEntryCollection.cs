/*
 * Holds only ListEntry items in an ArrayList and exposes them through IList. It is built either
 * from an enum's members or by reading name and value properties from another collection via
 * reflection. Every mutating member checks the read-only flag first and throws
 * NotImplementedException when it is set, and the untyped Add, Insert and indexer setter also
 * reject non-ListEntry values. Contains, IndexOf and Remove rely on ListEntry.Equals, so entries
 * are matched by display name, and two entries with the same name but different values count as
 * equal.
 */
using System;
using System.Collections;
using System.Reflection;

namespace GalroRo.Interior.Forms.Windows {
	/// <summary>
	/// Collection object for streamlining ListEntry objects access.
	/// </summary>
    public class ListEntryCollection : IList {
        /// <summary>
        /// Set only by the enum constructor, and it also drives IsFixedSize.
        /// </summary>
        private bool bReadOnly;
        private ArrayList alValues = new ArrayList();

        #region Standard Constructors

        public ListEntryCollection() {
        }

        /// <summary>
        /// Each enum member becomes an entry whose name has underscores turned into spaces and
        /// whose value is the parsed enum value. The collection is read-only afterwards even when
        /// the type is not an enum, which leaves it empty.
        /// </summary>
        public ListEntryCollection( Type typeEnum ) {
            if (typeEnum.IsEnum) {
                foreach (string sName in Enum.GetNames( typeEnum )) {
                    alValues.Add( new ListEntry( sName.Replace( "_", " " ), Enum.Parse( typeEnum, sName ) ) );
                }
            }
            this.bReadOnly = true;
        }

        public ListEntryCollection( ICollection colData, string strNameProperty ) {
            if (colData.Count > 0) {
                Object[] aoData = new object[colData.Count];
                colData.CopyTo( aoData, 0 );
                // The property is looked up once on the first element's type, so every element is
                // read with that one PropertyInfo and each result is cast to string. An empty
                // source leaves the collection empty and writable.
                PropertyInfo piName = aoData[0].GetType().GetProperty( strNameProperty );

                for (int i = 0; i < aoData.Length; i++) {
                    alValues.Add( new ListEntry( (string)piName.GetValue( aoData[i], null ), aoData[i] ) );
                }
            }
        }

        public ListEntryCollection( ICollection colData, string strNameProperty, string strValueProperty ) {
            if (colData.Count > 0) {
                Object[] aoData = new object[colData.Count];
                colData.CopyTo( aoData, 0 );
                // Works like the two-argument constructor, but each entry's value is the second
                // property's value rather than the element itself.
                PropertyInfo piName = aoData[0].GetType().GetProperty( strNameProperty );
                PropertyInfo piValue = aoData[0].GetType().GetProperty( strValueProperty );


                for (int i = 0; i < aoData.Length; i++) {
                    alValues.Add( new ListEntry( (string)piName.GetValue( aoData[i], null ), piValue.GetValue( aoData[i], null ) ) );
                }
            }
        }

        #endregion

        #region IList Members

        public bool IsReadOnly {
            get { return bReadOnly; }
        }

        /// <summary>
        /// The typed indexer casts back to ListEntry, and its setter needs no type check because
        /// the parameter is already typed.
        /// </summary>
        public ListEntry this[int index] {
            get {
                return (ListEntry)alValues[index];
            }
            set {
                if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
                alValues[index] = value;
            }
        }

        object System.Collections.IList.this[int index] {
            get {
                return alValues[index];
            }
            set {
                if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
                if (!(value is ListEntry)) throw new InvalidCastException( "Collection can only contain ListEntry objects" );
                alValues[index] = value;
            }
        }
        
        public void RemoveAt( int index ) {
            if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
            alValues.RemoveAt( index );
        }

        public void Insert( int index, object value ) {
            if (this.bReadOnly) throw new NotImplementedException( "Collection is read-only" );
            if (!(value is ListEntry)) throw new InvalidCastException( "Collection can only contain ListEntry objects" );
            alValues.Insert( index, value );
        }

        public void Remove( object value ) {
            if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
            alValues.Remove( value );
        }

        public bool Contains( object value ) {
            return alValues.Contains( value );
        }

        public void Clear() {
            if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
            alValues.Clear();
        }

        public int IndexOf( object value ) {
            return alValues.IndexOf( value );
        }

        /// <summary>
        /// Returns the index the entry was stored at, as ArrayList.Add reports it.
        /// </summary>
        public int Add( object value ) {
            if (this.bReadOnly) throw new NotImplementedException( "This collection is read-only" );
            if (!(value is ListEntry)) throw new InvalidCastException( "Collection can only contain ListEntry objects" );
            return alValues.Add( value );
        }

        #endregion

        #region ICollection Members

        public bool IsFixedSize {
            get { return bReadOnly; }
        }

        public bool IsSynchronized {
            get { return alValues.IsSynchronized; }
        }

        public int Count {
            get { return alValues.Count; }
        }

        public void CopyTo( Array array, int index ) {
            alValues.CopyTo( array, index );
        }

        /// <summary>
        /// Locks on the collection itself rather than on the inner list.
        /// </summary>
        public object SyncRoot {
            get { return this; }
        }

        #endregion

        #region IEnumerable Members

        public IEnumerator GetEnumerator() {
            return alValues.GetEnumerator();
        }

        #endregion
    }
}
