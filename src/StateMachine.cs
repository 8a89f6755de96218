/// <summary>
/// The LZMA coder state: 0 to 6 after a literal, 7 to 11 after a match or repeat.
/// </summary>
internal static class StateMachine
{
    /// <summary>
    /// Picks the distance-slot coder from a match length that includes the minimum 2: len - 2, at
    /// most 3.
    /// </summary>
    public static uint GetLenToPosState(uint len)
    {
        len -= 2u;
        return len < 4u ? len : 3u;
    }

    internal struct StateCode
    {
        public uint stateValue;

        public void ResetState()
        {
            stateValue = 0u;
        }

        /// <summary>
        /// The transition after a literal.
        /// </summary>
        public void UpdateLiteral()
        {
            if (stateValue < 4u)
            {
                stateValue = 0u;
            }
            else if (stateValue < 10u)
            {
                stateValue -= 3u;
            }
            else
            {
                stateValue -= 6u;
            }
        }

        public bool IsLiteralState()
        {
            return stateValue < 7u;
        }

        /// <summary>
        /// The transition after a one-byte copy from rep0.
        /// </summary>
        public void UpdateShortRep()
        {
            stateValue = stateValue < 7u ? 9u : 11u;
        }

        /// <summary>
        /// The transition after a match with a repeated distance.
        /// </summary>
        public void UpdateRep()
        {
            stateValue = stateValue < 7u ? 8u : 11u;
        }

        /// <summary>
        /// The transition after a match with a new distance.
        /// </summary>
        public void UpdateMatch()
        {
            stateValue = stateValue < 7u ? 7u : 10u;
        }
    }
}
