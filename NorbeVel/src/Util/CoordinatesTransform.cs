using System;

namespace NorbeVel.Util
{
    public static class CoordinatesTransform
    {
        /// <summary>
        /// The offset of val from mid, scaled to -100..100 over the travel from mid to min or to
        /// max. An axis with no travel on that side gives 0.
        /// </summary>
        public static double JoyTransform(uint val, uint min, uint max, uint mid)
        {
            double travel = val >= mid ? (double)max - mid : (double)mid - min;
            if (travel <= 0)
            {
                return 0;
            }

            double offset = ((double)val - mid) / travel * 100.0;
            return Math.Max(-100.0, Math.Min(100.0, offset));
        }
    }
}
