/*
 * Resolves integer ids to strings stored in an embedded manifest resource and caches each result.
 * On first use, Decode opens the resource, reads how entry keys are stored, and derives a session
 * key from entropy, constants and a SequenceStateC loop. Each id is then mapped to a stream
 * position, and the entry there is unscrambled with a byte generator. It may also be mixed with
 * the assembly's public key token and decompressed. Once the cache holds 23 strings, the reader
 * and key material are released.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static partial class StringResources
{
    private static byte[] fixedKey;
    private static int seed;
    private static byte[] publicKeyToken;
    private static int entropy;
    private static Dictionary<int, string> cache;
    private static short keyLength;
    private static int state;
    private static LoadFlags flags;
    private static ResourceReader reader;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringResources()
    {
        int num = -1739496930;
        int num2 = 377577739 - num;
        // The capacity of 23 matches the count at which Decode closes the reader.
        cache = new Dictionary<int, string>(23);
        flags |= LoadFlags.Initialized;
        // entropy is consumed once when Decode first opens the resource and is reset to zero
        // there.
        entropy += -~-~~-(-~~(num + -1759178495 - num2));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string Lookup(int id)
    {
        Dictionary<int, string> obj = cache;
        string result;
        // The lock serializes cache reads and the whole decode, including the shared reader's
        // stream position, across threads.
        lock (obj)
        {
            string value;
            if (cache.TryGetValue(id, out value))
            {
                result = value;
            }
            else
            {
                result = Decode(id, true);
            }
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string Decode(int id, bool cacheResult)
    {
        int mask = 1674844982;
        int shift = -1191169255 - mask;
        string result = null;
        while (true)
        {
            int key;
            // A null reader means the resource is not open yet, or was closed after the cache
            // filled, so the key setup runs here before any entry is read.
            if (reader == null)
            {
                Assembly assembly = Assembly.GetExecutingAssembly();
                state |= (-919051863 ^ mask) + shift;
                StringBuilder nameBuilder = new StringBuilder();
                int pair = -654355681 - mask ^ shift;
                // Each int carries two characters, the low 16 bits first and then the high 16
                // bits, so six ints build a twelve-character resource name.
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                pair = mask + 1728310509 + shift;
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                pair = -654290140 - mask - shift;
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                pair = 385821907 ^ mask ^ shift;
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                pair = 1728703721 + mask + shift;
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                pair = (385494239 ^ mask) - shift;
                nameBuilder.Append((char)pair).Append((char)(pair >> 16));
                Stream stream = assembly.GetManifestResourceStream(nameBuilder.ToString());
                reader = new ResourceReader(stream);
                short fixedKeyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(245882179 - mask ^ shift))));
                // A zero fixed-key length means there is no shared key, and a default per-entry
                // key length follows. Otherwise one key of that length is read and used for every
                // entry.
                if (fixedKeyLength == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~((-922734859 ^ mask) + shift))));
                }
                else
                {
                    fixedKey = reader.ReadBytes(fixedKeyLength);
                }
                AssemblyName assemblyName = GetAssemblyName(assembly);
                publicKeyToken = GetPublicKeyToken(assemblyName);
                key = entropy;
                key ^= 1876602616 - mask ^ shift;
                entropy = 0;
                key ^= (mask ^ -1692250099) + shift;
                int step = mask + -245892000 ^ shift;
                int mixed = (-1191174524 - mask ^ shift) * key % ((-810603204 ^ mask) + shift);
                // Folds every value of the sequence into mixed and step. The finally block calls
                // Initialize on the enumerator even if the loop throws.
                IIterator<int> enumerator = ((IIterable<int>)new SequenceStates.SequenceStateC((mask ^ -922225875) + shift) { Limit = mixed }).GetEnumerator();
                try
                {
                    while (((IStateStore)enumerator).IsActive())
                    {
                        int value = enumerator.GetCurrent();
                        mixed ^= value - step;
                        step -= 3 + mixed >> 8;
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Initialize();
                    }
                }
                key ^= (mask ^ 920853027) - shift + -~-~-~~-(-~~(245892201 - mask ^ shift));
                int adjustment = mixed ^ (2100324262 - mask ^ shift);
                key ^= ~-~-(-~~-~((mask ^ -365254006) - shift));
                key += adjustment;
                state = state & 514327237 - mask + shift ^ (mask + -245894607 ^ shift);
                // seed keeps the derived key so later calls skip the setup and reuse it.
                seed = key;
                if (((int)flags & -~~-~-~-~(-1191169274 - mask - shift)) == 0)
                {
                    state = 1191213217 + mask + shift;
                }
            }
            else
            {
                key = seed;
            }

            // In this state no entry is read and a fixed three-character string is returned.
            if (state == (922265455 ^ mask ^ shift))
            {
                char[] fallback = new char[3];
                fallback[0] = (char)(245892011 - mask + shift);
                fallback[1] = '0';
                fallback[2] = (char)(mask + -245891835 - shift);
                return new string(fallback);
            }

            // The entry's stream offset is the id XORed with constants and the session key.
            int position = id ^ -178797132 - mask + shift ^ key;
            position ^= (159994707 ^ mask) - shift;
            reader.GetStream().Position = position;

            byte[] entryKey;
            if (fixedKey != null)
            {
                entryKey = fixedKey;
            }
            else
            {
                short entryKeyLength;
                if (keyLength == -1)
                {
                    // A per-entry key length of -1 means each entry stores its own key length,
                    // masked with its position.
                    entryKeyLength = (short)(reader.ReadInt16() ^ 245877206 - mask + shift ^ position);
                }
                else
                {
                    entryKeyLength = keyLength;
                }
                if (entryKeyLength == 0)
                {
                    entryKey = null;
                }
                else
                {
                    entryKey = reader.ReadBytes(entryKeyLength);
                    for (int i = 0; i != entryKey.Length; i++)
                    {
                        // Byte i of the entry key is XORed with byte (i mod 4) of seed; for
                        // example, i = 5 uses bits 8 to 15.
                        entryKey[i] ^= (byte)(seed >> ((3 & i) << 3));
                    }
                }
            }

            // The header holds flag bits and the data length, masked with the position and the
            // key.
            int header = reader.ReadInt32() ^ position ^ -~~-~-~-~-~(mask ^ 643864257 ^ shift) ^ key;
            if (header == -1191169257 - mask - shift)
            {
                // This header value marks a redirect: four bytes in mixed order give another id.
                // That id is served from the cache if present, otherwise the loop decodes it.
                byte[] redirect = reader.ReadBytes(4);
                id = -643864259 ^ mask ^ shift ^ key;
                id = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -id;
                if (cache.TryGetValue(id, out result))
                {
                    return result;
                }
                continue;
            }

            // The three flag bits select single-byte characters, compression and skipping the
            // cache. Masking them off leaves the byte count of the stored data.
            bool isAnsi = (header & -2030056217 + mask + shift) != 0;
            bool isCompressed = (header & 956314393 - mask - shift) != 0;
            bool skipCache = (header & (-1459096789 ^ mask) + shift) != 0;
            header &= -922733800 - mask - shift;
            byte[] salt = entryKey;
            byte[] data = reader.ReadBytes(header);
            byte saltByte = salt[1];
            int length = data.Length;
            // The starting chain byte depends on the data length and the second key byte, so the
            // first three key bytes must exist.
            byte previous = (byte)(11 + length ^ saltByte + 7);
            uint generator = (salt[0] | (uint)salt[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            for (int i = 0; i < length; i++)
            {
                if ((i & 1) == 0)
                {
                    // A linear congruential step runs every second byte. Its upper 16 bits give
                    // two stream bytes, the low byte first and then the high byte.
                    generator = generator * (uint)(mask + 1191383268 + shift) + (uint)(-1193368490 - mask ^ shift);
                    keyStream = (ushort)(generator >> 16);
                }
                byte streamByte = (byte)keyStream;
                keyStream >>= 8;
                byte encrypted = data[i];
                // Each output byte XORs the stored byte with the second key byte, the previous
                // stored byte plus 3, and the stream byte. previous then takes the stored byte,
                // chaining the entry.
                data[i] = (byte)(encrypted ^ saltByte ^ previous + 3 ^ streamByte);
                previous = encrypted;
            }

            if ((publicKeyToken != null) != !(state == (-919049323 ^ mask) + shift))
            {
                for (int i = 0; i < header; i = 1 + i)
                {
                    // Uses token byte (i mod 8) rotated left by three bits; for example, 0x81
                    // becomes 0x0C.
                    byte tokenByte = publicKeyToken[7 & i];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            int marker = state - 12;
            int size;
            byte[] content;
            if (!isCompressed)
            {
                size = header;
                content = data;
            }
            else
            {
                // Compressed data starts with its decompressed size in mixed order: byte 1 is the
                // top byte, then byte 0, byte 3, and byte 2 at the bottom.
                size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                content = new byte[size];
                Decompress(data, 4, content);
            }

            // Single-byte entries widen each byte to a char. All others are read as UTF-16
            // little-endian through Encoding.Unicode.
            if (isAnsi && marker == (-1190610225 - mask ^ shift))
            {
                char[] chars = new char[size];
                for (int i = 0; i < size; i = 1 + i)
                {
                    chars[i] = (char)content[i];
                }
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(content, 0, content.Length);
            }

            marker += (mask ^ 922223444) - shift + (marker & 3) << 5;
            // When marker does not match, the decoded text is replaced by a number built from
            // header, id and marker, formatted with a one-character format string.
            if (marker != (mask + -245337021 ^ shift))
            {
                int number = header + id ^ (-919197277 ^ mask) + shift ^ marker & -245890630 + mask - shift;
                StringBuilder formatBuilder = new StringBuilder();
                int formatChar = 245892011 - mask + shift;
                formatBuilder.Append((char)(byte)formatChar);
                result = number.ToString(formatBuilder.ToString());
            }

            if (!skipCache & cacheResult)
            {
                // Interning lets repeated lookups share one instance. Entries flagged to skip the
                // cache are decoded again on each request.
                result = string.Intern(result);
                cache[id] = result;
                if (cache.Count == 23)
                {
                    // With 23 strings cached, the stream and key bytes are released, and a later
                    // miss reopens the resource.
                    reader.Close();
                    reader = null;
                    fixedKey = null;
                    publicKeyToken = null;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Falls back to parsing FullName when GetName throws.
    /// </summary>
    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
    {
        byte[] token = assemblyName.GetPublicKeyToken();
        // An empty token is reported as null, the same as having no token.
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }

    /// <summary>
    /// Expands LZ-style data. A control byte read before every eight items holds one bit per item,
    /// lowest bit first. A set bit means a two-byte back-reference: the top six bits of the first
    /// byte plus 3 give the count (3 to 66), and the low ten bits give the distance (up to 1023). A
    /// clear bit copies one literal byte.
    /// </summary>
    private static void Decompress(byte[] input, int offset, byte[] output)
    {
        int written = 0;
        int bit = 128;
        int control = 0;
        int length = output.Length;
        while (written < length)
        {
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                control = input[offset++];
            }
            if ((control & bit) != 0)
            {
                int count = (input[offset] >> 2) + 3;
                int distance = (input[offset] << 8 | input[offset + 1]) & 1023;
                offset += 2;
                int from = written - distance;
                // A reference before the start of the output ends decoding, leaving the remaining
                // output bytes zero.
                if (from < 0)
                {
                    return;
                }
                while ((count = count - 1) >= 0 && written < length)
                {
                    // Copying forward one byte at a time lets a reference overlap its own output,
                    // so distance 1 with count 5 repeats the last byte five times.
                    output[written++] = output[from++];
                }
            }
            else
            {
                output[written++] = input[offset++];
            }
        }
    }

    private sealed partial class ResourceReader
    {
        private Stream stream;
        /// <summary>
        /// Four-byte scratch space for reading integer values from the stream.
        /// </summary>
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }
    }
}
