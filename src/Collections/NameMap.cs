/*
 * Pairs a fixed From name with a settable To string that starts empty, and orders instances by
 * From, ignoring case.
 */
using System;

namespace GalroRo.Interior.Collections
{
    public class NameMap : IComparable
    {
        private string m_strFrom;
        private string m_strTo = String.Empty;

        public NameMap(string strName)
        {
            this.m_strFrom = strName;
        }

        public string From { get { return this.m_strFrom; } }
        public string To { get { return this.m_strTo; } set { this.m_strTo = value; } }

        int IComparable.CompareTo(object obj)
        {
            NameMap nmToCompare = obj as NameMap;

            if (nmToCompare != null) {
                return String.Compare(this.m_strFrom, nmToCompare.m_strFrom, true);
            }

            // Anything that is not a NameMap is cast to string, so a string key compares directly
            // with From, while other types throw InvalidCastException.
            return String.Compare(this.m_strFrom, (string)obj, true);
        }
    }
}
