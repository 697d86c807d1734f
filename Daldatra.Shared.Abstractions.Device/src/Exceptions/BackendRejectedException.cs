/*
 * Defines a serializable exception type that adds no members beyond those of Exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class BackendRejectedException : Exception
	{
		public BackendRejectedException()
		{
		}

		public BackendRejectedException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the underlying failure reachable through InnerException.
		/// </summary>
		public BackendRejectedException(string message, Exception innerException) : base(message, innerException)
		{
		}

	}
}
