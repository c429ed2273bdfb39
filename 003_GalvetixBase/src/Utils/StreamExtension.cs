/*
 * Turns a stream into a byte array, returning an empty array for null. A MemoryStream is copied
 * whole, and any other stream is read in chunks into a temporary MemoryStream.
 */
using System.IO;

namespace Galvetix.Base.Utils
{
    public class StreamUtils
    {
    }

    public static class StreamExtension
    {
        public static byte[] ToByteArray(this Stream stream)
        {
            if (stream != null)
            {
                // ToArray returns the entire buffer whatever the current Position is, whereas
                // ReadFully starts from the current position.
                if (stream is MemoryStream)
                    return ((MemoryStream)stream).ToArray();
                else
                    return stream.ReadFully();
            }
            else
                return new byte[0];
        }

        private static byte[] ReadFully(this Stream input)
        {
            var buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                // The loop runs until Read returns 0, which marks the end of the stream.
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }
    }
}
