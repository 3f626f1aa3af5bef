using System;
using System.IO;

[Flags]
internal enum LoadFlags
{
    None = 0,
    Initialized = 1
}

/// <summary>
/// The reader half of StringResources: it reads its string table's stream. No string table ships
/// with this build, so there is no stream and every lookup fails.
/// </summary>
internal static partial class StringResources
{
    private sealed partial class ResourceReader
    {
        public Stream GetStream() => stream;

        public short ReadInt16()
        {
            stream.Read(buffer, 0, 2);
            return BitConverter.ToInt16(buffer, 0);
        }

        public int ReadInt32()
        {
            stream.Read(buffer, 0, 4);
            return BitConverter.ToInt32(buffer, 0);
        }

        public byte[] ReadBytes(int count)
        {
            var bytes = new byte[count];
            stream.Read(bytes, 0, count);
            return bytes;
        }

        public void Close() => stream.Close();
    }
}
