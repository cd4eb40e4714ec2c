using System.IO;

namespace FenbeRio.Optimizely.ContentApi.Helper
{
    public static class Helper
    {
        public static byte[] ReadAsBytes(Stream stream)
        {
            using var memory = new MemoryStream();
            stream.CopyTo(memory);
            return memory.ToArray();
        }
    }
}
