using System;

namespace GalroRo.Interior.Logging
{
	#region MessageType Flags
	/// <summary>
	/// Flags of message types for use in filtering verbose messages
	/// </summary>
	[Flags]
	public enum MessageType : uint
	{
		/// <summary>
		/// Critical message flag
		/// </summary>
		Critical = 0x0001,
		/// <summary>
		/// Error message flag
		/// </summary>
		Error = 0x0002,
		/// <summary>
		/// Warning message flag
		/// </summary>
		Warning = 0x0004,
		/// <summary>
		/// Information message flag
		/// </summary>
		Information = 0x0008,
		/// <summary>
		/// Activity message flag
		/// </summary>
		Activity = 0x0010,
		/// <summary>
		/// Verbose message flag
		/// </summary>
		Verbose = 0x0020,
		/// <summary>
		/// DebugTrace message flag
		/// </summary>
		DebugTrace = 0x0040,
		/// <summary>
		/// No filter applied.  All message types are displayed
		/// </summary>
		None = 0,
		/// <summary>
		/// All our messages are passed through to the output device
		/// </summary>
		All = Critical | Error | Warning | Information | Activity | Verbose | DebugTrace
	} 
	#endregion

	#region AdditionalInfo Flags
	/// <summary>
	/// Flags delaring what additional information will be displayed when make logging entries
	/// </summary>
	[Flags]
	public enum AdditionalInfo : uint
	{
		/// <summary>
		/// Display date and time of message
		/// </summary>
		TimeStamp = 0x01,
		/// <summary>
		/// Display user name of user running application
		/// </summary>
		UserName = 0x02,
		/// <summary>
		/// Display name of computer on which application is running
		/// </summary>
		ComputerName = 0x04,
		/// <summary>
		/// Display Process ID of the running application
		/// </summary>
		ProcessID = 0x08,
		/// <summary>
		/// Display thread ID of the running application
		/// </summary>
		ThreadID = 0x10,
		/// <summary>
		/// Display the thread name
		/// </summary>
		ThreadName = 0x20,
		/// <summary>
		/// Display the call stack
		/// </summary>
		CallStack = 0x40,
		/// <summary>
		/// Marks information the sink generates itself; not part of All
		/// </summary>
		Native = 0x80,
		/// <summary>
		/// No additional information will be displayed
		/// </summary>
		None = 0x00,
		/// <summary>
		/// All additional information will be displayed
		/// </summary>
		All = TimeStamp | UserName | ComputerName | ProcessID | ThreadID | ThreadName | CallStack
	} 
	#endregion
}
