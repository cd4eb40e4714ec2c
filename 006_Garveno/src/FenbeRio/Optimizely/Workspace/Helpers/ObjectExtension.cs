/*
 * Deep-copies an object by a Newtonsoft.Json round trip, so only serialized members carry over.
 */
using Newtonsoft.Json;
namespace FenbeRio.Optimizely.Workspace.Helpers
{
    public static class ObjectExtension
    {
        public static T CopyObject<T>(this object objSource)
        {
            var serialized = JsonConvert.SerializeObject(objSource);
            return JsonConvert.DeserializeObject<T>(serialized);
        }
    }
}
