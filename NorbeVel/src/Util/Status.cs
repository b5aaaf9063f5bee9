using System;
using System.Collections.Generic;
using System.Linq;
using NorbeVel.Resources;

namespace NorbeVel.Util
{
    /// <summary>
    /// "OK" where no failure is set, else the names of the states whose bits the value holds; a
    /// state's bit is the bit of its value.
    /// </summary>
    internal static class StateNames
    {
        public static string GetStatus<TState>(uint val) where TState : struct, Enum
        {
            List<string> failed = Enum.GetValues(typeof(TState)).Cast<TState>()
                .Where(state => state.ToString() != "Count" && (val & (1U << Convert.ToInt32(state))) != 0)
                .Select(state => state.ToString())
                .ToList();
            return failed.Count == 0 ? "OK" : string.Join(", ", failed);
        }
    }

    public static class PostStatus
    {
        /// <summary>
        /// Only the single components (Constants.MaskPostState) count; each state's bit is its
        /// mask in Constants, which is the bit of its value.
        /// </summary>
        public static string GetStatus(uint val)
        {
            return StateNames.GetStatus<PostStates>(val & Constants.MaskPostState);
        }
    }

    public static class SupervisorStatus
    {
        public static string GetStatus(uint val)
        {
            return StateNames.GetStatus<SupervisorStates>(val);
        }
    }

    public static class InterlockStatus
    {
        public static string GetStatus(uint val)
        {
            return StateNames.GetStatus<InterlockStates>(val);
        }
    }

    public static class ResetStatus
    {
        public static string GetStatus(uint val)
        {
            return StateNames.GetStatus<ResetStates>(val);
        }
    }
}
