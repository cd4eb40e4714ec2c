using System.Threading.Tasks;
using EPiServer.ServiceLocation;

namespace Garveno.Translate;

/// <summary>
/// The project editing calls of the job service, done by the editor service.
/// </summary>
public partial class LionJobService
{
    private static ILionEditorService Editor => ServiceLocator.Current.GetInstance<ILionEditorService>();

    public ResultModel CloneJob(int jobId, string jobName, string creator) => Editor.CloneJob(jobId, jobName, creator);
    public ResultModel CreateJob(string entity, string creator) => Editor.CreateJob(0, entity, creator);
    public void ArchiveJobs(ListArchiveParams data) => Editor.ArchiveJobs(data);
    public void ArchiveJob(ArchiveParam job) => Editor.ArchiveJob(job);
    public Task DeleteJobAsync(int jobId) => Editor.DeleteJobAsync(jobId);
    public Task DeleteJobsAsync(ListJobsDto data) => Editor.DeleteJobsAsync(data);
}
