using System;

namespace GalroRo.Interior.Logging
{
	/// <summary>
	/// Provides a set of extension methods to make using the <see cref="MessageBuilder"/> class
	/// to create log messages more convenient.
	/// </summary>
	public static class MessageBuilderExtensions
	{
		/// <summary>
		/// Writes the exception to the current line as a string, using the ToString()
		/// method to provide the actual details.
		/// </summary>
		/// <param name="lmTarget">The message builder receiving the output.</param>
		/// <param name="expError">The exception providing the output.</param>
		public static void WriteException(this MessageBuilder lmTarget, Exception expError)
		{
			// Exception.ToString includes the type, message, inner exceptions and stack trace; a
			// null expError throws NullReferenceException here.
			lmTarget.WriteLine( expError.ToString() );
		}
	}
}
