using System;
using NorbeVel.Controls.ValueTypes;

namespace NorbeVel.Util
{
    /// <summary>
    /// Each joystick axis's current raw value and the smallest and largest seen since the last
    /// Reset.
    /// </summary>
    public class JoystickData
    {
        private readonly uint[] _current = new uint[3];
        private readonly uint[] _min = new uint[3];
        private readonly uint[] _max = new uint[3];

        public JoystickData()
        {
            Reset();
        }

        public void HandleData(Axis axis, uint value)
        {
            _current[(int)axis] = value;
            _min[(int)axis] = Math.Min(_min[(int)axis], value);
            _max[(int)axis] = Math.Max(_max[(int)axis], value);
        }

        public uint GetCurrent(Axis axis) => _current[(int)axis];

        public uint GetMin(Axis axis) => _min[(int)axis];

        public uint GetMax(Axis axis) => _max[(int)axis];

        /// <summary>
        /// Clears min and max, so the next value of each axis sets both.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < _min.Length; i++)
            {
                _min[i] = uint.MaxValue;
                _max[i] = uint.MinValue;
            }
        }
    }
}
