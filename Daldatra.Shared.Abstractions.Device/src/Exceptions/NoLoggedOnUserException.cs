/*
 * Defines a serializable exception type with no state of its own, holding only the message and
 * inner exception from Exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class NoLoggedOnUserException : Exception
	{
		public NoLoggedOnUserException()
		{
		}

		public NoLoggedOnUserException(string message) : base(message)
		{
		}

		/// <summary>
		/// Chains the exception that caused this one.
		/// </summary>
		public NoLoggedOnUserException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
