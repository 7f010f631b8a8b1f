using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace GalroRo.Interior.Logging
{
	/// <summary>
	/// Gathers the additional information requested for the message being written, for the
	/// message formatters to lay out.
	/// </summary>
	public class AdditionalInfoProcessor
	{
		/// <summary>
		/// One item of additional information.
		/// </summary>
		public class Context
		{
			internal Context( int intIndex, String strName, String strValue )
			{
				_intIndex = intIndex;
				_strName = strName;
				_strValue = strValue;
			}

			/// <summary>Position of the item among the items set, from 0</summary>
			public int Index { get { return _intIndex; } }

			/// <summary>Name of the item</summary>
			public String Name { get { return _strName; } }

			/// <summary>Value of the item</summary>
			public String Value { get { return _strValue; } }

			private readonly int _intIndex;
			private readonly String _strName;
			private readonly String _strValue;
		}

		/// <summary>
		/// Create a processor with no information requested
		/// </summary>
		public AdditionalInfoProcessor()
		{
		}

		/// <summary>
		/// Sets the information flags of the message now being written, and takes their values
		/// on the calling thread.
		/// </summary>
		public AdditionalInfo ExtraInfo
		{
			set
			{
				DateTime dtNow = DateTime.Now;

				_aiExtraInfo = value;
				_lstItems.Clear();
				_strTimeStamp = String.Empty;
				_astrCallStack = new String[0];

				if( _IsSet( AdditionalInfo.TimeStamp ) )
				{
					_strTimeStamp = String.Format( "{0:HH:mm:ss.fff}", dtNow );
					_AddItem( "Time", _strTimeStamp );
				}
				if( _IsSet( AdditionalInfo.UserName ) ) _AddItem( "User", Environment.UserName );
				if( _IsSet( AdditionalInfo.ComputerName ) ) _AddItem( "Computer", Environment.MachineName );
				if( _IsSet( AdditionalInfo.ProcessID ) ) _AddItem( "Process ID", Process.GetCurrentProcess().Id.ToString() );
				if( _IsSet( AdditionalInfo.ThreadID ) ) _AddItem( "Thread ID", Thread.CurrentThread.ManagedThreadId.ToString() );
				if( _IsSet( AdditionalInfo.ThreadName ) ) _AddItem( "Thread Name", Thread.CurrentThread.Name ?? String.Empty );
				if( NeedCallStack ) _astrCallStack = _ReadCallStack();
			}
		}

		/// <summary>Is the call stack requested</summary>
		public bool NeedCallStack
		{
			get { return _IsSet( AdditionalInfo.CallStack ); }
		}

		/// <summary>The stack of the logging caller, one frame per element</summary>
		public String[] CallStack
		{
			get { return _astrCallStack; }
		}

		/// <summary>The message's time as HH:mm:ss.fff, empty when not requested</summary>
		public String TimeStamp
		{
			get { return _strTimeStamp; }
		}

		/// <summary>Is there any item of information to write</summary>
		public bool NeedInfo
		{
			get { return _lstItems.Count > 0; }
		}

		/// <summary>The items of information requested, in flag order</summary>
		public IEnumerable<Context> ItemsSet
		{
			get { return _lstItems; }
		}

		private bool _IsSet( AdditionalInfo aiFlag )
		{
			return ( _aiExtraInfo & aiFlag ) != AdditionalInfo.None;
		}

		private void _AddItem( String strName, String strValue )
		{
			_lstItems.Add( new Context( _lstItems.Count, strName, strValue ) );
		}

		/// <summary>
		/// Reads the stack from the first frame outside the logging classes.
		/// </summary>
		private static String[] _ReadCallStack()
		{
			List<String> lstFrames = new List<String>();
			String strOwn = typeof( AdditionalInfoProcessor ).Namespace;

			foreach( StackFrame sfFrame in new StackTrace( 1, true ).GetFrames() )
			{
				System.Reflection.MethodBase mbMethod = sfFrame.GetMethod();
				Type tyDeclaring = mbMethod == null ? null : mbMethod.DeclaringType;

				if( lstFrames.Count == 0 && tyDeclaring != null && tyDeclaring.Namespace != null &&
					tyDeclaring.Namespace.StartsWith( strOwn ) )
				{
					continue;
				}
				if( mbMethod != null )
				{
					lstFrames.Add( ( tyDeclaring == null ? String.Empty : tyDeclaring.FullName + "." ) + mbMethod.Name );
				}
			}
			return lstFrames.ToArray();
		}

		private AdditionalInfo _aiExtraInfo = AdditionalInfo.None;
		private readonly List<Context> _lstItems = new List<Context>();
		private String _strTimeStamp = String.Empty;
		private String[] _astrCallStack = new String[0];
	}
}
