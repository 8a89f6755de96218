/*
 * Decodes a raw LZMA stream. SetProperties reads the five-byte header and sizes the window,
 * literal tables and length tables; Decode then resets all adaptive probabilities and runs the
 * range-coded loop. The loop ends once outSize bytes have been produced or the end-marker distance
 * appears. Each step emits a literal, a one-byte repeat, a repeat of one of four recent distances,
 * or a new match whose distance is built from a position slot plus extra bits. The recent
 * distances and the state live in Decode's locals; probabilities live in fields. SetProperties
 * must run before Decode, since posStateMask and the literal coders come from it.
 */
using System;
using System.IO;

public class LzmaDecoder
{
    private readonly OutWindow outWindow;
    private readonly LengthDecoder repLenDecoder;
    /// <summary>
    /// Dictionary size raised to at least 1. Decode rejects any match distance at or above this
    /// value.
    /// </summary>
    private uint dictionarySizeCheck;
    private uint dictionarySize;
    /// <summary>
    /// Four 6-bit trees; the decoded match length picks one of them through GetLenToPosState.
    /// </summary>
    private readonly BitTreeDecoder[] posSlotDecoders;
    /// <summary>
    /// Probabilities shared by the reverse bit trees that supply the extra distance bits for
    /// position slots 4 through 13.
    /// </summary>
    private readonly BitDecoder[] posDecoders;
    private BitTreeDecoder posAlignDecoder;
    private readonly BitDecoder[] isRepG1Decoders;
    private readonly BitDecoder[] isRepG2Decoders;
    private readonly BitDecoder[] isRep0LongDecoders;
    private readonly BitDecoder[] isRepG0Decoders;
    /// <summary>
    /// Indexed by (state &lt;&lt; 4) + posState, which gives 12 states × 16 position states = 192
    /// entries.
    /// </summary>
    private readonly BitDecoder[] isMatchDecoders;
    private readonly BitDecoder[] isRepDecoders;
    private uint posStateMask;
    private readonly RangeDecoder rangeDecoder;
    private readonly LiteralDecoder literalDecoder;
    private readonly LengthDecoder lenDecoder;

    public LzmaDecoder()
    {
        outWindow = new OutWindow();
        rangeDecoder = new RangeDecoder();
        isMatchDecoders = new BitDecoder[192];
        isRepDecoders = new BitDecoder[12];
        isRepG0Decoders = new BitDecoder[12];
        isRepG1Decoders = new BitDecoder[12];
        isRepG2Decoders = new BitDecoder[12];
        isRep0LongDecoders = new BitDecoder[192];
        posSlotDecoders = new BitTreeDecoder[4];
        posDecoders = new BitDecoder[114];
        posAlignDecoder = new BitTreeDecoder(4);
        lenDecoder = new LengthDecoder();
        repLenDecoder = new LengthDecoder();
        literalDecoder = new LiteralDecoder();
        // Starting at uint.MaxValue means the first SetDictionarySize call with any other size
        // allocates the window.
        dictionarySize = uint.MaxValue;
        for (int i = 0; i < 4; i++)
        {
            posSlotDecoders[i] = new BitTreeDecoder(6);
        }
    }

    private void SetDictionarySize(uint size)
    {
        if (dictionarySize != size)
        {
            dictionarySize = size;
            dictionarySizeCheck = Math.Max(dictionarySize, 1u);
            // The window is made at least 4096 bytes even when the header declares a smaller
            // dictionary.
            outWindow.Create(Math.Max(dictionarySizeCheck, 4096u));
        }
    }

    public void Decode(Stream inStream, Stream outStream, long outSize)
    {
        InitDecoder(inStream, outStream);
        StateMachine.StateCode state = default(StateMachine.StateCode);
        state.ResetState();
        uint rep0 = 0u;
        uint rep1 = 0u;
        uint rep2 = 0u;
        uint rep3 = 0u;
        ulong nowPos = 0ul;
        ulong totalSize = (ulong)outSize;
        if (nowPos < totalSize)
        {
            // The first byte must be a literal because there is no history to copy from. A match
            // bit here throws. The literal is decoded with position 0 and previous byte 0.
            if (isMatchDecoders[state.stateValue << 4].DecodeBit(rangeDecoder) != 0u)
            {
                throw new InvalidDataException();
            }
            state.UpdateLiteral();
            outWindow.PutByte(literalDecoder.DecodeNormal(rangeDecoder, 0u, 0));
            nowPos++;
        }
        while (nowPos < totalSize)
        {
            // posState is the low position bits of the output count. For example, with posBits 2
            // the mask is 3, so nowPos 10 gives posState 2.
            uint posState = (uint)nowPos & posStateMask;
            if (isMatchDecoders[(state.stateValue << 4) + posState].DecodeBit(rangeDecoder) == 0u)
            {
                byte literal;
                byte prevByte = outWindow.GetByteAt(0u);
                // Right after a match, the literal is decoded in matched mode, guided by the byte
                // at distance rep0.
                if (!state.IsLiteralState())
                {
                    literal = literalDecoder.DecodeMatched(rangeDecoder, (uint)nowPos, prevByte, outWindow.GetByteAt(rep0));
                }
                else
                {
                    literal = literalDecoder.DecodeNormal(rangeDecoder, (uint)nowPos, prevByte);
                }
                outWindow.PutByte(literal);
                state.UpdateLiteral();
                nowPos++;
                continue;
            }

            uint len;
            if (isRepDecoders[state.stateValue].DecodeBit(rangeDecoder) == 1u)
            {
                if (isRepG0Decoders[state.stateValue].DecodeBit(rangeDecoder) == 0u)
                {
                    // A zero bit here means a short rep: exactly one byte is copied from distance
                    // rep0 and no length is decoded.
                    if (isRep0LongDecoders[(state.stateValue << 4) + posState].DecodeBit(rangeDecoder) == 0u)
                    {
                        state.UpdateShortRep();
                        outWindow.PutByte(outWindow.GetByteAt(rep0));
                        nowPos++;
                        continue;
                    }
                }
                else
                {
                    // The chosen distance moves to the front and the entries ahead of it shift
                    // back one place. Picking rep2, for example, gives rep0 = old rep2, rep1 = old
                    // rep0, rep2 = old rep1, and rep3 stays unchanged.
                    uint distance;
                    if (isRepG1Decoders[state.stateValue].DecodeBit(rangeDecoder) == 0u)
                    {
                        distance = rep1;
                    }
                    else
                    {
                        if (isRepG2Decoders[state.stateValue].DecodeBit(rangeDecoder) == 0u)
                        {
                            distance = rep2;
                        }
                        else
                        {
                            distance = rep3;
                            rep3 = rep2;
                        }
                        rep2 = rep1;
                    }
                    rep1 = rep0;
                    rep0 = distance;
                }
                // The length decoder yields 0..271; adding 2 maps this to 2..273.
                len = repLenDecoder.Decode(rangeDecoder, posState) + 2u;
                state.UpdateRep();
            }
            else
            {
                // A new match pushes the distance history back one place and drops the old rep3.
                rep3 = rep2;
                rep2 = rep1;
                rep1 = rep0;
                len = 2u + lenDecoder.Decode(rangeDecoder, posState);
                state.UpdateMatch();
                uint posSlot = posSlotDecoders[StateMachine.GetLenToPosState(len)].DecodeSymbol(rangeDecoder);
                if (posSlot >= 4u)
                {
                    // For slots 4 and up, the base distance is (2 or 3) << numDirectBits. For
                    // example, slot 9 gives 3 direct bits and base 3 << 3 = 24, and the reverse
                    // tree starts at offset 24 - 9 - 1 = 14 in posDecoders.
                    int numDirectBits = (int)(posSlot >> 1) - 1;
                    rep0 = (2u | (posSlot & 1u)) << numDirectBits;
                    if (posSlot < 14u)
                    {
                        rep0 += BitTreeDecoder.DecodeReverse(posDecoders, rep0 - posSlot - 1u, rangeDecoder, numDirectBits);
                    }
                    else
                    {
                        // High slots read plain bits plus four align bits. For example, slot 20
                        // gives 9 extra bits and base 1024: 5 direct bits shifted left by 4, then
                        // 4 bits from the align tree.
                        rep0 += rangeDecoder.DecodeDirectBits(numDirectBits - 4) << 4;
                        rep0 += posAlignDecoder.Decode(rangeDecoder);
                    }
                }
                else
                {
                    // Slots 0 through 3 are the distance itself.
                    rep0 = posSlot;
                }
            }
            // A distance must lie inside both the data written so far and the dictionary.
            // uint.MaxValue is the end marker and stops decoding; any other out-of-range distance
            // throws.
            if (rep0 >= outWindow.TotalPos + nowPos || rep0 >= dictionarySizeCheck)
            {
                if (rep0 == uint.MaxValue)
                {
                    break;
                }
                throw new InvalidDataException();
            }
            outWindow.CopyMatch(rep0, len);
            nowPos += len;
        }
        // Bytes still in the window are written out before the streams are released.
        outWindow.FlushWindow();
        outWindow.ReleaseOutStream();
        rangeDecoder.ReleaseStream();
    }

    private void SetPosBitsProperties(int posBits)
    {
        if (posBits > 4)
        {
            throw new ArgumentException();
        }
        uint numPosStates = 1u << posBits;
        // Makes sure both length decoders have low and mid trees for every position state.
        lenDecoder.Grow(numPosStates);
        repLenDecoder.Grow(numPosStates);
        posStateMask = numPosStates - 1u;
    }

    private void InitDecoder(Stream inStream, Stream outStream)
    {
        rangeDecoder.Init(inStream);
        outWindow.InitStream(outStream, false);
        uint i = 0u;
        for (; i < 12u; i++)
        {
            for (uint j = 0u; j <= posStateMask; j++)
            {
                // The same (state << 4) + posState layout that Decode uses. Only position states
                // up to posStateMask are reset.
                uint index = (i << 4) + j;
                isMatchDecoders[index].Reset();
                isRep0LongDecoders[index].Reset();
            }
            isRepDecoders[i].Reset();
            isRepG0Decoders[i].Reset();
            isRepG1Decoders[i].Reset();
            isRepG2Decoders[i].Reset();
        }
        literalDecoder.Reset();
        for (i = 0u; i < 4u; i++)
        {
            posSlotDecoders[i].InitProbabilities();
        }
        for (i = 0u; i < 114u; i++)
        {
            posDecoders[i].Reset();
        }
        lenDecoder.Init();
        repLenDecoder.Init();
        posAlignDecoder.InitProbabilities();
    }

    public void SetProperties(byte[] properties)
    {
        if (properties.Length < 5)
        {
            throw new ArgumentException();
        }
        // The first byte packs (posBits * 5 + literalPosBits) * 9 + literalContextBits. For
        // example, 0x5D = 93 gives 93 % 9 = 3 context bits, and 93 / 9 = 10 gives 0 position bits
        // for literals and posBits 2.
        int literalContextBits = properties[0] % 9;
        int remainder = properties[0] / 9;
        int literalPosBits = remainder % 5;
        int posBits = remainder / 5;
        if (posBits > 4)
        {
            throw new ArgumentException();
        }
        uint size = 0u;
        for (int i = 0; i < 4; i++)
        {
            // Bytes 1 to 4 hold the dictionary size in little-endian order.
            size += (uint)properties[1 + i] << (i * 8);
        }
        SetDictionarySize(size);
        SetLiteralProperties(literalPosBits, literalContextBits);
        SetPosBitsProperties(posBits);
    }

    private void SetLiteralProperties(int literalPosBits, int literalContextBits)
    {
        if (literalPosBits > 8)
        {
            throw new ArgumentException();
        }
        if (literalContextBits > 8)
        {
            throw new ArgumentException();
        }
        literalDecoder.Configure(literalPosBits, literalContextBits);
    }

    private class LiteralDecoder
    {
        private int numPrevBits;
        private uint posMask;
        private LiteralCoder[] coders;
        private int numPosBits;

        private uint GetState(uint pos, byte prevByte)
        {
            // Picks a coder from the low position bits and the top bits of the previous byte. For
            // example, with 3 context bits, 0 position bits and previous byte 0xA5, the index is
            // 0xA5 >> 5 = 5.
            return ((pos & posMask) << numPrevBits) + (uint)(prevByte >> (8 - numPrevBits));
        }

        public void Reset()
        {
            for (uint total = 1u << (numPrevBits + numPosBits), i = 0u; i < total; i++)
            {
                coders[i].ResetProbs();
            }
        }

        public byte DecodeNormal(RangeDecoder decoder, uint pos, byte prevByte)
        {
            return coders[GetState(pos, prevByte)].DecodeSimple(decoder);
        }

        public byte DecodeMatched(RangeDecoder decoder, uint pos, byte prevByte, byte matchByte)
        {
            return coders[GetState(pos, prevByte)].DecodeWithMatchByte(decoder, matchByte);
        }

        public void Configure(int posBits, int prevBits)
        {
            // Unchanged settings keep the existing coders and their tables rather than
            // reallocating.
            if (coders != null && numPrevBits == prevBits && numPosBits == posBits)
            {
                return;
            }
            numPosBits = posBits;
            posMask = (1u << posBits) - 1u;
            numPrevBits = prevBits;
            uint total = 1u << (numPrevBits + numPosBits);
            coders = new LiteralCoder[total];
            for (uint i = 0u; i < total; i++)
            {
                coders[i].Allocate();
            }
        }

        /// <summary>
        /// Each coder owns 768 probabilities: 1..255 form the plain 8-level bit tree, and 256..511
        /// and 512..767 are used in matched mode when the match byte's current bit is 0 or 1.
        /// </summary>
        private struct LiteralCoder
        {
            private BitDecoder[] probs;

            public byte DecodeWithMatchByte(RangeDecoder decoder, byte matchByte)
            {
                uint symbol = 1u;
                do
                {
                    uint matchBit = (uint)(matchByte >> 7) & 1u;
                    matchByte <<= 1;
                    // While the decoded bits agree with the match byte, the probabilities are
                    // drawn from the block selected by the match bit.
                    uint bit = probs[((1u + matchBit) << 8) + symbol].DecodeBit(decoder);
                    symbol = (symbol << 1) | bit;
                    if (matchBit != bit)
                    {
                        // After the first disagreement, the rest of the byte is decoded from the
                        // plain tree.
                        while (symbol < 256u)
                        {
                            symbol = (symbol << 1) | probs[symbol].DecodeBit(decoder);
                        }
                        break;
                    }
                }
                while (symbol < 256u);
                return (byte)symbol;
            }

            public void ResetProbs()
            {
                for (int i = 0; i < 768; i++)
                {
                    probs[i].Reset();
                }
            }

            public byte DecodeSimple(RangeDecoder decoder)
            {
                uint symbol = 1u;
                do
                {
                    // symbol starts at 1 and gains one bit per step, ending in 256..511 after
                    // eight bits. The cast drops the leading 1.
                    symbol = (symbol << 1) | probs[symbol].DecodeBit(decoder);
                }
                while (symbol < 256u);
                return (byte)symbol;
            }

            public void Allocate()
            {
                probs = new BitDecoder[768];
            }
        }
    }

    private class LengthDecoder
    {
        private uint numPosStates;
        private readonly BitTreeDecoder[] lowCoder;
        private BitDecoder choice2;
        private BitTreeDecoder highCoder;
        private readonly BitTreeDecoder[] midCoder;
        private BitDecoder choice;

        public LengthDecoder()
        {
            lowCoder = new BitTreeDecoder[16];
            midCoder = new BitTreeDecoder[16];
            highCoder = new BitTreeDecoder(8);
        }

        public uint Decode(RangeDecoder decoder, uint posState)
        {
            // Choice 0 gives a 3-bit low length 0..7. Otherwise choice2 selects mid lengths 8..15
            // or an 8-bit high tree for 16..271.
            if (choice.DecodeBit(decoder) == 0u)
            {
                return lowCoder[posState].DecodeSymbol(decoder);
            }
            uint symbol = 8u;
            if (choice2.DecodeBit(decoder) == 0u)
            {
                symbol += midCoder[posState].DecodeSymbol(decoder);
            }
            else
            {
                symbol += 8u;
                symbol += highCoder.DecodeSymbol(decoder);
            }
            return symbol;
        }

        public void Init()
        {
            choice.Reset();
            for (uint i = 0u; i < numPosStates; i++)
            {
                lowCoder[i].InitProbabilities();
                midCoder[i].InitProbabilities();
            }
            choice2.Reset();
            highCoder.InitProbabilities();
        }

        public void Grow(uint count)
        {
            // Only indices from the current numPosStates upward are allocated, so existing trees
            // are kept. numPosStates then becomes count, which bounds the loop in Init.
            for (uint i = numPosStates; i < count; i++)
            {
                lowCoder[i] = new BitTreeDecoder(3);
                midCoder[i] = new BitTreeDecoder(3);
            }
            numPosStates = count;
        }
    }
}
