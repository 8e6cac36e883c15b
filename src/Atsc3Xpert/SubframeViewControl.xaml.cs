using System.Windows.Controls;

namespace Atsc3Xpert
{
    /// <summary>
    /// Interaction logic for SubframeViewControl.xaml
    /// </summary>
    public partial class SubframeViewControl : UserControl
    {
        public SubframeViewControl()
        {
            InitializeComponent();
        }
    }
}
