/*
 * Deep-copies an object by binary-serializing it into memory and deserializing it as T. Every type
 * in the object graph must therefore be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Garveno.Translate.Helpers
{
    public static class ObjectExtension
    {
        public static T CopyObject<T>(this object objSource)
        {
            using (var stream = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(stream, objSource);
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }
    }
}
