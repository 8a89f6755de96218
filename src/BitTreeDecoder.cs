/// <summary>
/// A binary tree of bit probabilities decoding a numBitLevels-bit symbol; node 1 is the root.
/// </summary>
internal struct BitTreeDecoder
{
    private readonly BitDecoder[] probs;
    private readonly int numBitLevels;

    public BitTreeDecoder(int numBitLevels)
    {
        this.numBitLevels = numBitLevels;
        probs = new BitDecoder[1 << numBitLevels];
    }

    public void InitProbabilities()
    {
        for (int i = 0; i < probs.Length; i++)
        {
            probs[i].Reset();
        }
    }

    /// <summary>
    /// Decodes the symbol highest bit first.
    /// </summary>
    public uint DecodeSymbol(RangeDecoder decoder)
    {
        uint node = 1u;
        for (int i = 0; i < numBitLevels; i++)
        {
            node = (node << 1) | probs[node].DecodeBit(decoder);
        }
        return node - (1u << numBitLevels);
    }

    /// <summary>
    /// Decodes the symbol lowest bit first, as the reverse tree.
    /// </summary>
    public uint Decode(RangeDecoder decoder)
    {
        return DecodeReverse(probs, 0u, decoder, numBitLevels);
    }

    /// <summary>
    /// Decodes lowest bit first through the tree whose root is probs[startIndex + 1].
    /// </summary>
    public static uint DecodeReverse(BitDecoder[] probs, uint startIndex, RangeDecoder decoder, int numBitLevels)
    {
        uint node = 1u;
        uint symbol = 0u;
        for (int i = 0; i < numBitLevels; i++)
        {
            uint bit = probs[startIndex + node].DecodeBit(decoder);
            node = (node << 1) | bit;
            symbol |= bit << i;
        }
        return symbol;
    }
}
