/*
 * Defines an exception type whose constructors pass their arguments straight to Exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	public class ConfigurationFileException : Exception
	{
		/// <summary>
		/// Leaves Message at the default text that Exception supplies.
		/// </summary>
		public ConfigurationFileException()
		{
		}

		public ConfigurationFileException(string message) : base(message)
		{
		}

		public ConfigurationFileException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
