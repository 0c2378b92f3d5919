/*
 * Copies what is left of a stream into a MemoryStream and returns its contents as a new array,
 * without disposing the source stream.
 */
using System.IO;

namespace DorveLor.Core
{
    public static class StreamExtensions
    {
        /// <summary>
        /// The stream's remaining bytes.
        /// </summary>
        public static byte[] ToByteArray(this Stream stream)
        {
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
