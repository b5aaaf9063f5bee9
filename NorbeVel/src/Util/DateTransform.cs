namespace NorbeVel.Util
{
    public static class DateTransform
    {
        /// <summary>
        /// The field of val that starts at bit from and ends at bit to + 1, as GetDateText asks for
        /// the fields that MainWindow.GetManDate packs: (0, 4) gives the seconds in bits 0-5, up to
        /// (26, 30) for the years since 2000 in bits 26-31.
        /// </summary>
        public static int GetDateBits(uint val, int from, int to)
        {
            int width = to - from + 2;
            return (int)((val >> from) & ((1UL << width) - 1));
        }

        /// <summary>
        /// The date and time that MainWindow.GetManDate packs, as day.month.year | hour:minute.
        /// </summary>
        public static string GetDateText(uint val)
        {
            int min = GetDateBits(val, 6, 10);
            int hour = GetDateBits(val, 12, 15);
            int day = GetDateBits(val, 17, 20);
            int month = GetDateBits(val, 22, 24);
            int year = GetDateBits(val, 26, 30);
            // Fields are printed unpadded, so 9:05 shows as "9:5".
            return $"{day}.{month}.{year} | {hour}:{min}";
        }
    }
}
