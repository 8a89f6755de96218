/*
 * Tests the LZMA decoder on a prepared file and on bad input; Decode splits off the 5 property
 * bytes and the 8-byte size, then decodes the rest of the stream.
 */
using System;
using System.IO;
using Xunit;

public class LzmaDecoderTests
{
    private static byte[] Decode(byte[] lzma, long? size = null)
    {
        var input = new MemoryStream(lzma);
        var properties = new byte[5];
        input.Read(properties, 0, 5);
        var sizeBytes = new byte[8];
        input.Read(sizeBytes, 0, 8);
        var output = new MemoryStream();
        var decoder = new LzmaDecoder();
        decoder.SetProperties(properties);
        // A size passed in replaces the header's, so one file can be decoded both to its end
        // marker and to an exact length.
        decoder.Decode(input, output, size ?? BitConverter.ToInt64(sizeBytes, 0));
        return output.ToArray();
    }

    [Fact]
    public void DecodesFileMadeByXz()
    {
        byte[] original = File.ReadAllBytes("Data/sample.txt");
        byte[] lzma = File.ReadAllBytes("Data/sample.txt.lzma");

        // The header gives -1, so decoding stops at the end marker.
        Assert.Equal(original, Decode(lzma));
        // Decoding to the exact length must give the same bytes as decoding until the end marker.
        Assert.Equal(original, Decode(lzma, original.Length));
    }

    [Fact]
    public void RejectsShortPropertiesAndCorruptStream()
    {
        // Four bytes are one short of the five property bytes the helper reads.
        Assert.Throws<ArgumentException>(() => new LzmaDecoder().SetProperties(new byte[4]));

        // 0xFF code bytes make the first isMatch bit 1, which only a corrupt stream holds.
        byte[] corrupt = { 0x5D, 0, 0, 1, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0xFF, 0xFF, 0xFF, 0xFF };
        Assert.Throws<InvalidDataException>(() => Decode(corrupt));
    }
}
