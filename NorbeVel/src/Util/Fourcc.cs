namespace NorbeVel.Util
{
    public static class Fourcc
    {
        /// <summary>
        /// Packs four characters into one word, a in the low byte, so that the bytes in
        /// BitConverter order read a, b, c, d.
        /// </summary>
        public static uint GetFourcc(char a, char b, char c, char d)
        {
            return (byte)a | ((uint)(byte)b << 8) | ((uint)(byte)c << 16) | ((uint)(byte)d << 24);
        }
    }
}
