namespace NorbeVel.Util
{
    public static class DateTransform
    {
        /// <summary>
        /// The field of val that starts at bit from and ends at bit to + 1, as RegisterTextBlock
        /// asks for the fields that MainWindow.GetManDate packs: (0, 4) gives the seconds in bits
        /// 0-5, up to (26, 30) for the years since 2000 in bits 26-31.
        /// </summary>
        public static int GetDateBits(uint val, int from, int to)
        {
            int width = to - from + 2;
            return (int)((val >> from) & ((1UL << width) - 1));
        }
    }
}
