// Stand-in for MahApps.Metro's MetroWindow: a plain WPF window; its dialogs (DialogManager) show over
// its content.
using System.Windows;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
