// Stand-in for the DynamicDataDisplay chart library, which is not available here: the XAML
// namespace that DynamicChart.xaml uses.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://research.microsoft.com/DynamicDataDisplay/1.0", "Microsoft.Research.DynamicDataDisplay")]
