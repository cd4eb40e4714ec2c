/*
 * Declares one exception handler for each job stage: send, import and publish.
 */
using System;

namespace Garveno.Translate;

public interface ILionHandleErrorService
{
    void HandleSendJobError(int jobId, Exception e);
    void HandleImportJobError(int jobId, Exception e);
    void HandlePublishJobError(int jobId, Exception e);
}
