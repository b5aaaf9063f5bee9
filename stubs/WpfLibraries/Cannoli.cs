// Stand-in for Cannoli's folder browser service, which the NuGet here does not serve: the Windows
// Forms FolderBrowserDialog.
using System.Windows;
using System.Windows.Forms;

namespace Cannoli.Services
{
    public class FolderBrowserService
    {
        public string SelectedPath { get; private set; } = string.Empty;

        public bool ShowDialog(Window window, IWin32Window owner)
        {
            using (var dialog = new FolderBrowserDialog())
            {
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
