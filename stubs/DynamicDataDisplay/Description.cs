// Stand-in for the DynamicDataDisplay chart library, which is not available here: a graph's
// legend description.
namespace Microsoft.Research.DynamicDataDisplay
{
    public class Description
    {
    }
}
