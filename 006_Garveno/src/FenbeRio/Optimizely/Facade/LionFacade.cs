/*
 * Declares two classes that have only parameterless constructors and no fields or other members.
 */
using EPiServer;
using FenbeRio.Optimizely.ContentApi.Models;

namespace FenbeRio.Optimizely.Facade
{
    class ILionFacade
    {
        public ILionFacade() { }
    }
    public class LionFacade
    {
        public LionFacade()
        {
        }
    }
}
