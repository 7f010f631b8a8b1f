/*
 * Reads a named bool property of an object through reflection, inverted if asked. When no such
 * property exists, Value is always false. Only subclasses can read Value.
 */
using System;
using System.Reflection;

namespace GalroRo.Interior.Threading.Specialised
{
	public class PropertyMonitor
	{
	#region Private Vars /////////////////////////////////////////////////

		private object			m_objMonitor = null;
		private PropertyInfo	m_piMonitor = null;
		private bool			m_bMonInvert = false;

	#endregion


	#region Construction /////////////////////////////////////////////////

		public PropertyMonitor(object objSource, string strPropertyName, bool bInvert)
		{
			SetMonitorProperty(objSource, strPropertyName, bInvert);
		}

		#endregion


		#region Public Monitor ///////////////////////////////////////////////

		protected bool Value
		{
			get
			{
				bool bValue = false;

				if(m_objMonitor != null)
				{
					bValue = (bool)m_piMonitor.GetValue(m_objMonitor, null);
					// When inverted, a property reading true gives false.
					bValue = m_bMonInvert ? !bValue : bValue;
				}

				return bValue;
			}
		}

	#endregion


	#region Private Set Monitor Property //////////////////////////////////////////////////

		private void SetMonitorProperty(object objSource, string strPropertyName, bool bInvert)
		{
			// A null source fails here, because GetType is called on it.
			Type	typFetch = objSource.GetType();

			m_bMonInvert = bInvert;

			// This finds only a public property with that name whose type is bool; a property of
			// any other type gives null.
			m_piMonitor = typFetch.GetProperty(strPropertyName, typeof(bool));
			if(m_piMonitor != null)
			{
				m_objMonitor = objSource;
			}
			else
			{
				m_objMonitor = null;
			}
		}

		#endregion
	}
}
