/*
 * Holds the PLP entries and a list of selected PLP ids for data binding. Every change runs
 * synchronously through the dispatcher passed to the second constructor, so collection-changed
 * events fire on that dispatcher's thread. AddPlp updates entries by Id, and AddPlpSelectionId
 * keeps the id list free of duplicates.
 */
using System;
using System.Linq;
using System.Windows.Threading;
using System.Collections.ObjectModel;

namespace Atsc3Xpert
{
    public partial class PlpListViewModel : ObservableCollection<PlpInfoViewModel>
    {
        private Dispatcher _dispatcher;
        private ObservableCollection<int> _plpSelectionList;

        public PlpListViewModel ()
        {
            // Fills the list with one sample entry; this constructor sets no dispatcher and no
            // selection list.
            PlpInfoViewModel vmP = new PlpInfoViewModel ();
            vmP.FecType = "16.777.216";
            this.Add(vmP);
        }

        public PlpListViewModel(Dispatcher dis)
        {
            _dispatcher = dis;
            _plpSelectionList = new ObservableCollection<int>();
        }

        public ObservableCollection<int> PlpSelectionList
        {
            get
            {
                return _plpSelectionList;
            }
        }

        public void ClearAll()
        {
            _dispatcher.Invoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate
            {
                this.Clear();
                return null;
            }, null);
        }
        /// <summary>
        /// Upserts by Id: an entry with the same Id is replaced in place through SetItem, which
        /// raises a Replace notification, and otherwise the new entry is appended. The loop stops
        /// at the first match, so only one entry is replaced.
        /// </summary>
        public void AddPlp(PlpInfoViewModel plp)
        {
            _dispatcher.Invoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate
            {
                bool found = false;
                foreach (PlpInfoViewModel x in Items)
                {
                    if (x.Id == plp.Id)
                    {
                        int idx = IndexOf(x);
                        SetItem(idx, plp);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Console.WriteLine("new PLP, id {0}, code rate {1}", plp.Id, plp.CodeRate);
                    Add(plp);
                }
                return null;
            }, null);
        }

        public void AddPlpSelectionId(int id)
        {
            // Invoke blocks the caller until the dispatcher thread has run the delegate.
            _dispatcher.Invoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate
            {
                // The Contains check keeps each id at most once, so adding 3 twice leaves a single
                // 3.
                if (!PlpSelectionList.Contains(id))
                {
                    PlpSelectionList.Add(id);
                }
                return null;
            }, null);
        }

        public void ClearPlpSelectionIds()
        {
            _dispatcher.Invoke(DispatcherPriority.Normal, (DispatcherOperationCallback)delegate
            {
                PlpSelectionList.Clear();
                return null;
            }, null);
        }
    }
}
