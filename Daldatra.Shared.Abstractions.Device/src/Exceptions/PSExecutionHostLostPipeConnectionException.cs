/*
 * Defines a serializable exception type that differs only by its type, which lets handlers pick
 * out this failure in a catch clause.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class PSExecutionHostLostPipeConnectionException : Exception
	{
		public PSExecutionHostLostPipeConnectionException()
		{
		}

		public PSExecutionHostLostPipeConnectionException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the original cause attached.
		/// </summary>
		public PSExecutionHostLostPipeConnectionException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
