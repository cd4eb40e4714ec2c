using System.Threading.Tasks;

namespace Garveno.Translate;

/// <summary>
/// The project editing calls of the job service, done by the editor service.
/// </summary>
public partial class LionJobService
{
    public ResultModel CloneJob(int jobId, string jobName, string creator) => _lionEditorService.CloneJob(jobId, jobName, creator);
    public ResultModel CreateJob(string entity, string creator) => _lionEditorService.CreateJob(0, entity, creator);
    public void ArchiveJobs(ListArchiveParams data) => _lionEditorService.ArchiveJobs(data);
    public void ArchiveJob(ArchiveParam job) => _lionEditorService.ArchiveJob(job);
    public Task DeleteJobAsync(int jobId) => _lionEditorService.DeleteJobAsync(jobId);
    public Task DeleteJobsAsync(ListJobsDto data) => _lionEditorService.DeleteJobsAsync(data);
}
