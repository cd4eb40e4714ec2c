using System.IO;

namespace FenbeRio.Optimizely.ContentApi.Helper
{
    public static class Helper
    {
        /// <summary>
        /// "Name" gives "name"; an empty text stays as it is.
        /// </summary>
        public static string ToLowerFirstChar(string text)
        {
            return string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
        }

        public static byte[] ReadAsBytes(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
