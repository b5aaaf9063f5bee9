using System.Windows;

namespace NorbeVel
{
    public partial class App : Application
    {
    }
}
