using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace NorbeVel.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Every logical descendant of type T, depth first; a user control's own content is not searched.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildren<T>(this DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                if (!(child is DependencyObject dependencyChild))
                {
                    continue;
                }

                if (dependencyChild is T match)
                {
                    yield return match;
                }

                if (dependencyChild is UserControl)
                {
                    continue;
                }

                foreach (T descendant in dependencyChild.FindLogicalChildren<T>())
                {
                    yield return descendant;
                }
            }
        }

        public static void SetText(this Label label, string text)
        {
            label.Content = text;
        }

        /// <summary>
        /// The same 32 bits read as a signed int.
        /// </summary>
        public static int AsInt(this uint value)
        {
            return unchecked((int)value);
        }
    }
}
