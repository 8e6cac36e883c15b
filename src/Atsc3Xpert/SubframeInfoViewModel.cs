namespace Atsc3Xpert
{
    /// <summary>
    /// One row of the subframe list.
    /// </summary>
    public class SubframeInfoViewModel
    {
        private int _idx;

        public int Idx
        {
            get { return _idx; }
            set { _idx = value; }
        }
    }
}
