/*
 * Defines a serializable exception type; each constructor passes its arguments unchanged to
 * Exception.
 */
using System;

namespace Daldatra.Shared.Abstractions.Device.Exceptions
{
	[Serializable]
	public class DeviceOfflineException : Exception
	{
		/// <summary>
		/// Uses the default message from Exception.
		/// </summary>
		public DeviceOfflineException()
		{
		}

		public DeviceOfflineException(string message) : base(message)
		{
		}

		public DeviceOfflineException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
