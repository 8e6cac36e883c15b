// Stand-in for the DynamicDataDisplay chart library, which is not available here.
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class HorizontalAxisTitle : ContentControl
    {
    }
}
