/*
 * Wraps a GarnoNexService for one workspace. The constructor creates the service with the shared
 * logger and connects it only when SourceXML and TargetXML are both set. After that, callers read
 * and delete project messages one at a time. The static heartbeat method uses the same two
 * workspace values without needing an instance.
 */
using System;
using FenbeRio.Optimizely.Workspace.Helpers;
using GarnoNex;
using GarnoNex.Model;

namespace Garveno.Translate.Helpers
{
    public class GarnoNexHelper : IDisposable
    {
        private GarnoNexService _garnoNexService;

        public GarnoNexHelper(Workspace workspace)
        {
            _garnoNexService = new GarnoNexService(LogHelper.GetLogger());

            // If either value is missing, Connect is never called, and the read and delete methods
            // act on an unconnected service.
            if (!string.IsNullOrEmpty(workspace.SourceXML) && !string.IsNullOrEmpty(workspace.TargetXML))
            {
                _garnoNexService.Connect(workspace.SourceXML, workspace.TargetXML, true);
            }
        }

        public ProjectMessageModel ReadNextMessage()
        {
            return _garnoNexService.ReadProjectMessage();
        }

        public void DeleteMesssage(ProjectMessageModel message)
        {
            _garnoNexService.DeleteMessage(message);
        }

        public void Dispose()
        {
            // Dispose only drops the reference, so any later ReadNextMessage or DeleteMesssage
            // call throws NullReferenceException.
            _garnoNexService = null;
        }

        public static void SendHeartBeat(Workspace workspace, com.garnonex.model.Event.HeartBeat heartBeat)
        {
            GarnoNexService.SendHeartbeat(workspace.SourceXML, workspace.TargetXML, heartBeat);
        }
    }
}
