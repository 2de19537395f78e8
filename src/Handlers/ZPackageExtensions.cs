namespace ObroVio.Handlers
{
    /// <summary>
    /// Extension methods to process data packages.
    /// </summary>
    public static class ZPackageExtensions
    {
        /// <summary>
        /// Reads an array of bytes from current reader, and write them to given container.
        /// </summary>
        public static void ReadPackageTo(this ZPackage sourcePackage, ref ZPackage targetPackage)
        {
            // The data is an Int32 length followed by that many bytes. A length of zero or less
            // leaves the target empty.
            var arrayLength = sourcePackage.m_reader.ReadInt32();
            if (arrayLength <= 0)
            {
                // Flushing first keeps buffered writer data from landing after the truncation.
                targetPackage.m_writer.Flush();
                targetPackage.m_stream.SetLength(0);

                return;
            }

            var remaining = sourcePackage.m_stream.Length - sourcePackage.m_stream.Position;
            // The length is capped at the bytes left in the source, so an oversized prefix reads
            // what is there instead of throwing. For example, a prefix of 1000 with 10 bytes left
            // reads 10.
            var bufferLength = (int)System.Math.Max(0L, System.Math.Min(arrayLength, remaining));

            var buffer = new byte[bufferLength];
            var bytesRead = sourcePackage.m_reader.Read(buffer, 0, bufferLength);
            if (bytesRead != bufferLength)
            {
                // Read can return fewer bytes than asked for. Trimming keeps the target exactly as
                // long as the data actually read.
                System.Array.Resize(ref buffer, bytesRead);
            }

            targetPackage.m_writer.Flush();
            // The target's contents are replaced, not appended to. Its position goes back to the
            // start so the parameters can be read.
            targetPackage.m_stream.SetLength(buffer.Length);
            targetPackage.m_stream.Position = 0;
            targetPackage.m_stream.Write(buffer, 0, buffer.Length);
            targetPackage.m_stream.Position = 0;
        }
    }
}
