/*
 * Defines a serializable exception type that carries only a message and an optional inner
 * exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class CurrentUserException : Exception
	{
		public CurrentUserException()
		{
		}

		public CurrentUserException(string message) : base(message)
		{
		}

		/// <summary>
		/// Wraps a lower-level cause.
		/// </summary>
		public CurrentUserException(string message, Exception innerException) : base(message, innerException)
		{
		}

	}
}
