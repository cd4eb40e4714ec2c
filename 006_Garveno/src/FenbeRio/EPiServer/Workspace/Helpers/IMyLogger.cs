/*
 * Extends the GarnoNex logger interface with error, info and debug methods, where errors may carry
 * an exception.
 */
using System;

namespace FenbeRio.EPiServer.Workspace.Helpers;

public interface IMyLogger : GarnoNex.IMyLogger
{
    void LogError(string message);
    void LogError(string message, Exception exception);
    void LogInfo(string message);
    void LogDebug(string message);
}
