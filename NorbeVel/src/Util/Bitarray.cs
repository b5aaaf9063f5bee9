namespace NorbeVel.Util
{
    /// <summary>
    /// The bits of one register word.
    /// </summary>
    public class Bitarray
    {
        public uint Value { get; set; }

        public bool this[int bit] => (Value & (1U << bit)) != 0;
    }
}
