/*
 * Exception derived from ApplicationException that has only a parameterless constructor.
 */
using System;

namespace Bratetia
{
	public class SilentException: ApplicationException 
	{
		public SilentException() : base() {}
	}
}
