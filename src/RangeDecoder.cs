using System.IO;

/// <summary>
/// The range decoder over the compressed input stream.
/// </summary>
internal class RangeDecoder
{
    internal uint Range;
    internal uint Code;
    private Stream stream;

    /// <summary>
    /// Reads the first 5 bytes of the compressed data; the first of them is always 0.
    /// </summary>
    public void Init(Stream inStream)
    {
        stream = inStream;
        Range = uint.MaxValue;
        Code = 0u;
        for (int i = 0; i < 5; i++)
        {
            Code = (Code << 8) | (byte)stream.ReadByte();
        }
    }

    /// <summary>
    /// Decodes count bits of equal probability, highest bit first.
    /// </summary>
    public uint DecodeDirectBits(int count)
    {
        uint result = 0u;
        for (int i = 0; i < count; i++)
        {
            Range >>= 1;
            uint bit = 0u;
            if (Code >= Range)
            {
                Code -= Range;
                bit = 1u;
            }
            result = (result << 1) | bit;
            Normalize();
        }
        return result;
    }

    /// <summary>
    /// Shifts in the next input byte once the range falls below 2^24.
    /// </summary>
    internal void Normalize()
    {
        if (Range < (1u << 24))
        {
            Range <<= 8;
            Code = (Code << 8) | (byte)stream.ReadByte();
        }
    }

    public void ReleaseStream()
    {
        stream = null;
    }
}
