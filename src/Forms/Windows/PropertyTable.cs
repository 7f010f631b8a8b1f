using System.Collections;

namespace GalroRo.Interior.Forms.Windows {

	/// <summary>
	/// Basically a values bag that uses a PropertyBag to determine the
	/// datatype of the value and presents it to the PropertyGrid.
	/// </summary>
	public class PropertyTable : PropertyBag {

		/// <summary>
		/// Values are keyed by property name. The PropertyBag specs supply the types shown in the
		/// grid.
		/// </summary>
		private Hashtable propValues;

		/// <summary>
		/// Creates a new instance of the PropertyTable class.
		/// </summary>
		public PropertyTable() {
			propValues = new Hashtable();
		}

		/// <summary>
		/// Reading a key that was never set gives null. Setting a key adds or replaces its value.
		/// </summary>
		public object this[string key] {
			get { return propValues[key]; }
			set { propValues[key] = value; }
		}

		protected override void OnGetValue( PropertySpecEventArgs e ) {
			// The stored value is placed on e before the base call runs. A name with no stored
			// value gives null.
			e.Value = propValues[e.Property.Name];
			base.OnGetValue( e );
		}

		protected override void OnSetValue( PropertySpecEventArgs e ) {
			propValues[e.Property.Name] = e.Value;
			base.OnSetValue( e );
		}
	}
}
