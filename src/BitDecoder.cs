/// <summary>
/// One adaptive bit probability: the chance of a 0 bit in 1/2048ths, starting at one half.
/// </summary>
internal struct BitDecoder
{
    private uint probability;

    public void Reset()
    {
        probability = 1024u;
    }

    /// <summary>
    /// Splits the range at the probability and moves it 1/32 of the way towards the decoded bit.
    /// </summary>
    public uint DecodeBit(RangeDecoder decoder)
    {
        uint bound = (decoder.Range >> 11) * probability;
        uint bit;
        if (decoder.Code < bound)
        {
            decoder.Range = bound;
            probability += (2048u - probability) >> 5;
            bit = 0u;
        }
        else
        {
            decoder.Range -= bound;
            decoder.Code -= bound;
            probability -= probability >> 5;
            bit = 1u;
        }
        decoder.Normalize();
        return bit;
    }
}
