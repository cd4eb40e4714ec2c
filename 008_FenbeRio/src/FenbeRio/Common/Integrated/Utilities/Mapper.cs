using System.Linq;

namespace FenbeRio.Common.Integrated.Utilities
{
    /// <summary>
    /// Copies the values of one entity onto another of the same type, property by property.
    /// </summary>
    public static class Mapper
    {
        public static T Map<T>(T source, T destination)
        {
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0))
            {
                property.SetValue(destination, property.GetValue(source));
            }

            return destination;
        }
    }
}
