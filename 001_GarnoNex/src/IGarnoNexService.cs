/*
 * Operations GarnoNexService exposes; that implementation needs Connect before the others, and
 * GarnoNexTestService throws from each.
 */
namespace GarnoNex
{
	public interface IGarnoNexService
	{
		void CancelProject(string clayTabledProjectId);
		void Connect(string sourceXml, string targetXml, bool alsoCreateReceiver = false);
		void DeleteMessage(Model.ProjectMessageModel message);
		Model.ReadProjectModel ReadProject(string id);
		Model.ProjectMessageModel ReadProjectMessage();
		string SendProject(Model.SendProjectModel model);
	}
}
