/*
 * Declares two empty facade classes with no members.
 */
using FenbeRio.Common.Model;

namespace FenbeRio.Optimizely.Facade
{
    internal class ILionFacade
    {
    }
    public class LionFacade
    {
    }
}
