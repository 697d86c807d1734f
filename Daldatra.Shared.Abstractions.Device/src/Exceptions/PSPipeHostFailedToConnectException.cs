/*
 * Defines a serializable exception type whose three constructors mirror the standard constructors
 * of Exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class PSPipeHostFailedToConnectException : Exception
	{
		public PSPipeHostFailedToConnectException()
		{
		}

		public PSPipeHostFailedToConnectException(string message) : base(message)
		{
		}

		/// <summary>
		/// Carries the underlying failure as InnerException.
		/// </summary>
		public PSPipeHostFailedToConnectException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
