// Stand-in for the DynamicDataDisplay chart library, which is not available here: the viewport
// keeps its restrictions.
using System.Collections.ObjectModel;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class Viewport2D
    {
        private Collection<ViewportRestrictionBase> _restrictions = new Collection<ViewportRestrictionBase>();

        public Collection<ViewportRestrictionBase> Restrictions
        {
            get { return _restrictions; }
        }
    }
}
