/*
 * Reads a stream's bytes into a new array, either synchronously or asynchronously. Any other
 * stream is read from its current position into a temporary MemoryStream.
 */
using System.IO;
using System.Threading.Tasks;

namespace Daltatra.CaravanCore.Extensions
{
    public static class StreamExtensions
    {
        public static byte[] ToArray(this Stream stream)
        {
            // MemoryStream.ToArray returns all of its contents, whatever the current position.
            if (stream is MemoryStream ms)
            {
                return ms.ToArray();
            }

            using (var tmp = new MemoryStream())
            {
                stream.CopyTo(tmp);
                return tmp.ToArray();
            }
        }

        public static async Task<byte[]> ToArrayAsync(this Stream stream)
        {
            if (stream is MemoryStream ms)
            {
                return ms.ToArray();
            }

            using (var tmp = new MemoryStream())
            {
                await stream.CopyToAsync(tmp).ConfigureAwait(false);
                return tmp.ToArray();
            }
        }
    }
}
