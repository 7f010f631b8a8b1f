using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace GalroRo.Interior.Forms.Windows {

	/// <summary>
	/// Describes one property of a PropertyBag: its name and the type of its value.
	/// </summary>
	public class PropertySpec {

		private string strName;
		private Type typeValue;

		/// <summary>
		/// Creates a property description.
		/// </summary>
		/// <param name="strName">The name shown in the grid and used to find the value.</param>
		/// <param name="typeValue">The type of the property's value.</param>
		public PropertySpec( string strName, Type typeValue ) {
			this.strName = strName;
			this.typeValue = typeValue;
		}

		/// <summary>
		/// The name of the property.
		/// </summary>
		public string Name {
			get { return this.strName; }
		}

		/// <summary>
		/// The type of the property's value.
		/// </summary>
		public Type PropertyType {
			get { return this.typeValue; }
		}
	}

	/// <summary>
	/// Carries a property and its value to the GetValue and SetValue events of a PropertyBag.
	/// </summary>
	public class PropertySpecEventArgs : EventArgs {

		private PropertySpec psProperty;
		private object objValue;

		/// <summary>
		/// Creates the arguments for one property.
		/// </summary>
		public PropertySpecEventArgs( PropertySpec psProperty, object objValue ) {
			this.psProperty = psProperty;
			this.objValue = objValue;
		}

		/// <summary>
		/// The property being read or written.
		/// </summary>
		public PropertySpec Property {
			get { return this.psProperty; }
		}

		/// <summary>
		/// The value read, or the value to write.
		/// </summary>
		public object Value {
			get { return this.objValue; }
			set { this.objValue = value; }
		}
	}

	/// <summary>
	/// Presents the properties in its Properties collection to a PropertyGrid; their values are
	/// read and written through the GetValue and SetValue events.
	/// </summary>
	public class PropertyBag : ICustomTypeDescriptor {

		private List<PropertySpec> lstProperties = new List<PropertySpec>();

		/// <summary>
		/// The properties shown, in order.
		/// </summary>
		public List<PropertySpec> Properties {
			get { return this.lstProperties; }
		}

		/// <summary>
		/// Raised when a property's value is read.
		/// </summary>
		public event PropertySpecEventHandler GetValue;

		/// <summary>
		/// Raised when a property's value is written.
		/// </summary>
		public event PropertySpecEventHandler SetValue;

		/// <summary>
		/// Raises GetValue; handlers set e.Value.
		/// </summary>
		protected virtual void OnGetValue( PropertySpecEventArgs e ) {
			if (GetValue != null)
				GetValue( this, e );
		}

		/// <summary>
		/// Raises SetValue with the new value in e.Value.
		/// </summary>
		protected virtual void OnSetValue( PropertySpecEventArgs e ) {
			if (SetValue != null)
				SetValue( this, e );
		}

		#region ICustomTypeDescriptor Members

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties( Attribute[] aattrFilter ) {
			PropertyDescriptor[] apdProperties = new PropertyDescriptor[lstProperties.Count];
			for (int i = 0; i < lstProperties.Count; i++)
				apdProperties[i] = new PropertySpecDescriptor( this, lstProperties[i], aattrFilter );
			return new PropertyDescriptorCollection( apdProperties );
		}

		PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties() {
			return ((ICustomTypeDescriptor)this).GetProperties( new Attribute[0] );
		}

		AttributeCollection ICustomTypeDescriptor.GetAttributes() { return TypeDescriptor.GetAttributes( this, true ); }
		string ICustomTypeDescriptor.GetClassName() { return TypeDescriptor.GetClassName( this, true ); }
		string ICustomTypeDescriptor.GetComponentName() { return TypeDescriptor.GetComponentName( this, true ); }
		TypeConverter ICustomTypeDescriptor.GetConverter() { return TypeDescriptor.GetConverter( this, true ); }
		EventDescriptor ICustomTypeDescriptor.GetDefaultEvent() { return TypeDescriptor.GetDefaultEvent( this, true ); }
		PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty() { return null; }
		object ICustomTypeDescriptor.GetEditor( Type typeEditor ) { return TypeDescriptor.GetEditor( this, typeEditor, true ); }
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents() { return TypeDescriptor.GetEvents( this, true ); }
		EventDescriptorCollection ICustomTypeDescriptor.GetEvents( Attribute[] aattrFilter ) { return TypeDescriptor.GetEvents( this, aattrFilter, true ); }
		object ICustomTypeDescriptor.GetPropertyOwner( PropertyDescriptor pdProperty ) { return this; }

		#endregion

		/// <summary>
		/// Describes one spec to the grid and routes its value through the bag's events.
		/// </summary>
		private class PropertySpecDescriptor : PropertyDescriptor {

			private PropertyBag pbOwner;
			private PropertySpec psProperty;

			public PropertySpecDescriptor( PropertyBag pbOwner, PropertySpec psProperty, Attribute[] aattrFilter )
				: base( psProperty.Name, aattrFilter ) {
				this.pbOwner = pbOwner;
				this.psProperty = psProperty;
			}

			public override Type ComponentType { get { return this.pbOwner.GetType(); } }
			public override bool IsReadOnly { get { return false; } }
			public override Type PropertyType { get { return this.psProperty.PropertyType; } }
			public override bool CanResetValue( object objComponent ) { return false; }
			public override void ResetValue( object objComponent ) { }
			public override bool ShouldSerializeValue( object objComponent ) { return false; }

			public override object GetValue( object objComponent ) {
				PropertySpecEventArgs e = new PropertySpecEventArgs( this.psProperty, null );
				this.pbOwner.OnGetValue( e );
				return e.Value;
			}

			public override void SetValue( object objComponent, object objValue ) {
				this.pbOwner.OnSetValue( new PropertySpecEventArgs( this.psProperty, objValue ) );
			}
		}
	}
}
