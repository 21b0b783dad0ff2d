namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// Immutable pairing of an index with a string value.
    /// </summary>
    internal class AtomParameter
    {
        private readonly int paramIndex;
        private readonly string paramvalue;

        public AtomParameter(int index, string value)
        {
            paramvalue = value;
            paramIndex = index;
        }

        public int Index
        {
            //For instance, if this object is { 2, "WashPump" } then Index = 2 and Value = "WashPump".
            get { return paramIndex; }
        }

        public string Value
        {
            get { return paramvalue; }
        }
    }
}
