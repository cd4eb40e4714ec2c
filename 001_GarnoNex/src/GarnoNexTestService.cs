/*
 * Implements IGarnoNexService with methods that each throw NotImplementedException, so every call,
 * Connect included, fails at once without touching a queue, storage or logger.
 */
using System;
using GarnoNex.Model;

namespace GarnoNex
{
    public class GarnoNexTestService : IGarnoNexService
    {
        public void Connect(string sourceXml, string targetXml, bool alsoCreateReceiver = false)
        {
            throw new NotImplementedException();
        }

        public string SendProject(SendProjectModel model)
        {
            throw new NotImplementedException();
        }

        public ProjectMessageModel ReadProjectMessage()
        {
            throw new NotImplementedException();
        }

        public void DeleteMessage(ProjectMessageModel message)
        {
            throw new NotImplementedException();
        }

        public ReadProjectModel ReadProject(string id)
        {
            throw new NotImplementedException();
        }


        public void CancelProject(string clayTabledProjectId)
        {
            throw new NotImplementedException();
        }
    }
}
