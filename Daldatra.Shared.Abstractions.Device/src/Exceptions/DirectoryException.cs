/*
 * Defines an exception type that callers can catch apart from other Exception subclasses.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	public class DirectoryException : Exception
	{
		public DirectoryException()
		{
		}

		public DirectoryException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the original cause.
		/// </summary>
		public DirectoryException(string message, Exception innerException) : base(message, innerException)
		{
		}

	}
}
