using System.Windows.Controls;

namespace Atsc3Xpert
{
    /// <summary>
    /// Interaction logic for PlpViewControl.xaml
    /// </summary>
    public partial class PlpViewControl : UserControl
    {
        public PlpViewControl()
        {
            InitializeComponent();
        }
    }
}
