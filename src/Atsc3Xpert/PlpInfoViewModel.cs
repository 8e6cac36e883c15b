/*
 * A plain holder for one PLP row. On each status tick, the status timer fills its ID, FEC type and
 * code rate from a reported PLP and passes it to the PLP list.
 */
namespace Atsc3Xpert
{
    /// <summary>
    /// One row of the PLP list.
    /// </summary>
    public class PlpInfoViewModel
    {
        private int _id;
        private string _fecType;
        private string _codeRate;

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FecType
        {
            get { return _fecType; }
            set { _fecType = value; }
        }

        public string CodeRate
        {
            get { return _codeRate; }
            set { _codeRate = value; }
        }
    }
}
