/*
 * Code-behind of the progress view shown while removal runs.
 */
using System.Windows.Controls;

namespace Uninstall.View
{
    public partial class UninstallingView : UserControl
    {
        public UninstallingView()
        {
            InitializeComponent();
        }
    }
}
