/*
 * Two parameterless exception types that carry nothing beyond their type, for a stopped service
 * and a changed required state.
 */
using System;

namespace GalroRo.Interior.ThreadingOld
{
	public class ServiceStoppedException : ApplicationException
	{
		public ServiceStoppedException()
		{
		}
	}

	public class RequiredStateChangedException : ApplicationException
	{
		public RequiredStateChangedException()
		{
		}
	}
}
