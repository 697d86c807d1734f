/*
 * Defines a serializable exception type whose constructors all forward to Exception, so a catch of
 * Exception also catches it.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class PSExecutionHostAlreadyExecutingScriptException : Exception
	{
		public PSExecutionHostAlreadyExecutingScriptException()
		{
		}

		public PSExecutionHostAlreadyExecutingScriptException(string message) : base(message)
		{
		}

		/// <summary>
		/// Keeps the triggering exception as InnerException.
		/// </summary>
		public PSExecutionHostAlreadyExecutingScriptException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
