using System.IO;

/// <summary>
/// The sliding dictionary: a circular buffer of the last bytes decoded, written through to the
/// output stream each time it fills.
/// </summary>
internal class OutWindow
{
    private byte[] buffer;
    private uint windowSize;
    private uint pos;
    private uint streamPos;
    private bool isFull;
    private Stream stream;

    /// <summary>
    /// Bytes already in the window from an earlier call; 0 when the stream is not solid.
    /// </summary>
    public uint TotalPos;

    public void Create(uint size)
    {
        if (windowSize != size)
        {
            buffer = new byte[size];
            windowSize = size;
        }
        pos = 0u;
        streamPos = 0u;
        isFull = false;
    }

    public void InitStream(Stream outStream, bool solid)
    {
        stream = outStream;
        if (solid)
        {
            TotalPos = isFull ? windowSize : pos;
        }
        else
        {
            pos = 0u;
            streamPos = 0u;
            isFull = false;
            TotalPos = 0u;
        }
    }

    public void PutByte(byte value)
    {
        buffer[pos++] = value;
        if (pos >= windowSize)
        {
            FlushWindow();
        }
    }

    /// <summary>
    /// Distance 0 is the last byte written.
    /// </summary>
    public byte GetByteAt(uint distance)
    {
        uint index = pos - distance - 1u;
        if (index >= windowSize)
        {
            index += windowSize;
        }
        return buffer[index];
    }

    /// <summary>
    /// Copies length bytes from distance back, one at a time so a copy may overlap its own output.
    /// </summary>
    public void CopyMatch(uint distance, uint length)
    {
        for (; length > 0u; length--)
        {
            PutByte(GetByteAt(distance));
        }
    }

    /// <summary>
    /// Writes the bytes not yet written to the stream, and wraps the window once it is full.
    /// </summary>
    public void FlushWindow()
    {
        stream.Write(buffer, (int)streamPos, (int)(pos - streamPos));
        if (pos >= windowSize)
        {
            pos = 0u;
            isFull = true;
        }
        streamPos = pos;
    }

    public void ReleaseOutStream()
    {
        stream = null;
    }
}
