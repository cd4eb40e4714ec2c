using EPiServer.Logging;

namespace FenbeRio.Common.Integrated.Core
{
    /// <summary>
    /// Base of the add-on's services: gives each a logger named after its own type.
    /// </summary>
    public abstract class BaseService
    {
        protected readonly ILogger _log;

        protected BaseService()
        {
            _log = LogManager.GetLogger(GetType());
        }
    }
}
