/*
 * Logging contract through which the service and receiver write info and error messages.
 */
using System;

namespace GarnoNex
{
    public interface IMyLogger
    {
		void LogError(string message);
		void LogError(string message, Exception exception);
		void LogInfo(string message);
		void LogDebug(string message);
    }
}
