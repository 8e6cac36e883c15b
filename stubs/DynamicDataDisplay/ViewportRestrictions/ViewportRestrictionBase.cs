// Stand-in for the DynamicDataDisplay chart library, which is not available here: a restriction
// the viewport applies to each proposed visible rectangle.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public abstract class ViewportRestrictionBase
    {
        public abstract Rect Apply(Rect previousDataRect, Rect proposedDataRect, Viewport2D viewport);
    }
}
