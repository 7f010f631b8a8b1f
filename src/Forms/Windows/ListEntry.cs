/*
 * Pairs a display name with an arbitrary value, and the name alone drives ToString, equality,
 * hashing and sorting.
 */
using System;

namespace GalroRo.Interior.Forms.Windows {
	/// <summary>
    /// Value/Display pair for use in showing a two value list.
	/// </summary>
	public class ListEntry : IComparable {

        private string strName;
        private object objValue;

        public ListEntry( object objValue ) {
            // Builds the name from the value's text, e.g. "Big_Box" becomes "Big Box".
            this.strName = objValue.ToString().Replace( "_", " " );
            this.objValue = objValue;
        }

        public ListEntry( string strName, object objValue ) {
            this.strName = strName;
            this.objValue = objValue;
        }

        public string Name {
            get { return this.strName; }
        }

        public object Value {
            get { return this.objValue; }
        }

        public override string ToString() {
            return this.strName;
        }

        /// <summary>
        /// Equality is case-sensitive on the name and also matches a plain string equal to the
        /// name, while CompareTo ignores case.
        /// </summary>
        public override bool Equals( object obj ) {
            ListEntry leOther = obj as ListEntry;
            if (leOther != null) return this.strName.Equals( leOther.strName );
            return this.strName.Equals( obj );
        }

        public override int GetHashCode() {
            return this.strName.GetHashCode();
        }

        public int CompareTo( object obj ) {
            // A non-ListEntry argument throws InvalidCastException here.
            ListEntry leOther = (ListEntry)obj;
            return string.Compare( this.strName, leOther.strName, true );
        }
    }
}
