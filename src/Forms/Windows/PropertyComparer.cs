using System;
using System.Collections;
using System.Reflection;

namespace GalroRo.Interior.Forms.Windows {

	/// <summary>
	/// Once you have your object collection that you want to sort by a property.
	/// Create the comparer and pass it in.
	/// </summary>
	public class PropertyComparer : IComparer {
		private MethodInfo miGetValue;
		private MethodInfo miCompareValue;
		private bool bInvert;

		/// <summary>
		/// Creates a comparer.
		/// </summary>
		/// <param name="typeObject">The type of objects that are to be sorted</param>
		/// <param name="strProperty">The property that should be used to sort.</param>
		public PropertyComparer( Type typeObject, string strProperty ) {
			// Only public instance properties are found. An unknown name throws, with that name as
			// the parameter name.
			PropertyInfo piProp = typeObject.GetProperty( strProperty );

			if (piProp == null)
				throw new ArgumentException( "The compare property is unknown.", strProperty );

			Type[] atypeParams = { typeof( object ) };

			// GetGetMethod returns only a public getter.
			miGetValue = piProp.GetGetMethod();
			// Only a CompareTo(object) overload is taken, so int compares numerically (9 before
			// 10). Types without one fall back to text comparison.
			miCompareValue = piProp.PropertyType.GetMethod( "CompareTo", atypeParams );
		}

		/// <summary>
		/// Creates a comparer.
		/// </summary>
		/// <param name="typeObject">The type of objects that are to be sorted</param>
		/// <param name="strProperty">The property that should be used to sort.</param>
		/// <param name="bInvert">True if reverse sort is desired</param>
		public PropertyComparer( Type typeObject, string strProperty, bool bInvert )
			: this( typeObject, strProperty ) {
			this.bInvert = bInvert;
		}

		public int Compare( object objX, object objY ) {
			int nResult;

			object objXValue = miGetValue.Invoke( objX, null );
			object objYValue = miGetValue.Invoke( objY, null );

			if (miCompareValue != null) {
				object[] aoParams = { objYValue };

				// CompareTo is called on the first object's value, so that value must not be null.
				nResult = (int)miCompareValue.Invoke( objXValue, aoParams );
			}
			else {
				// Text fallback ignores case, so "apple" and "Apple" compare equal.
				nResult = string.Compare( objXValue.ToString(), objYValue.ToString(), true );
			}

			return CheckInvert( nResult );
		}

		private int CheckInvert( int nCompValue ) {
			// Reversal negates the result, so equal values stay equal.
			if (bInvert)
				return nCompValue * -1;
			else
				return nCompValue;
		}
	}
}
