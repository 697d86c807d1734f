/*
 * Defines a serializable exception type that adds nothing to Exception except a distinct type to
 * filter on in a catch.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class PSExecutionHostNotReadyException : Exception
	{
		/// <summary>
		/// Message falls back to the default from Exception.
		/// </summary>
		public PSExecutionHostNotReadyException()
		{
		}

		public PSExecutionHostNotReadyException(string message) : base(message)
		{
		}

		public PSExecutionHostNotReadyException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
