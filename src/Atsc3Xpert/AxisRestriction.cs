/*
 * Replaces only the vertical part of each proposed viewport, so the visible Y range stays fixed at
 * StartPointYAxis to EndPointYAxis while X panning and zooming pass through.
 */
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;
using System.Windows;
using System.Windows.Controls;

namespace Atsc3Xpert
{
    public class AxisRestriction : ViewportRestrictionBase
    {
        public override Rect Apply(Rect previousDataRect, Rect proposedDataRect, Viewport2D viewport)
        {
            proposedDataRect.Y = StartPointYAxis;
            // Height is the span of the two bounds; for example, -5 and 49 give 54.
            proposedDataRect.Height = EndPointYAxis - StartPointYAxis;
            return proposedDataRect;
        }

        public double StartPointYAxis { get; set; }

        public double EndPointYAxis { get; set; }
    }
}
