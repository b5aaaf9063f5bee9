// Stand-in for the Dragablz library, which the NuGet here does not serve: its tab control as a
// plain WPF TabControl.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]

namespace Dragablz
{
    public class TabablzControl : TabControl
    {
    }
}
