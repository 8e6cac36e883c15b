/*
 * Keeps an observable, index-keyed list of subframe view models plus a separate list of selected
 * subframe ids, for binding from a WPF view. Every mutating method hands its work to the stored
 * Dispatcher through a synchronous Invoke, so callers on any thread block until the change has run
 * on the dispatcher's thread and raised its change notifications there. Subframes are matched by
 * Idx: a known Idx is replaced in place, an unknown one is appended.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;

namespace Atsc3Xpert
{
    public partial class SubframeListViewModel : ObservableCollection<SubframeInfoViewModel>
    {
        private Dispatcher _dispatcher;
        private ObservableCollection<int> _subframesSelectionList;

        /// <summary>
        /// Adds one default item and sets neither the dispatcher nor the selection list; the
        /// dispatching methods and SubframeSelectionList depend on the Dispatcher constructor.
        /// </summary>
        public SubframeListViewModel()
        {
            SubframeInfoViewModel x = new SubframeInfoViewModel();

            this.Add(x);
        }

        /// <summary>
        /// Starts empty; the given dispatcher owns every later change to this collection and to the
        /// selection list.
        /// </summary>
        public SubframeListViewModel(Dispatcher dis)
        {
            _dispatcher = dis;

            _subframesSelectionList = new ObservableCollection<int>();
        }
        
        public ObservableCollection<int> SubframeSelectionList
        {
            get { return _subframesSelectionList; }

        }

        public void ClearAll()
        {
            _dispatcher.Invoke(DispatcherPriority.Normal, 
                                new DispatcherOperationCallback(
                                    delegate
                                    {
                                        Clear();

                                        return null;
                                    }
                                ), null
                            );
        }

        /// <summary>
        /// Updates or inserts by Idx: with items of Idx 0 and 1, a subframe of Idx 1 replaces
        /// position 1 and raises a Replace notification, while Idx 2 is appended at the end.
        /// </summary>
        public void AddSubframe(SubframeInfoViewModel subframe)
        {
            _dispatcher.Invoke(DispatcherPriority.Normal, 
                                new DispatcherOperationCallback(
                                    delegate
                                    {
                                        bool found = false;
                                        foreach (SubframeInfoViewModel info in Items)
                                        {
                                            if (info.Idx == subframe.Idx)
                                            {
                                                int ii = IndexOf(info);

                                                // The loop is left right after this, because SetItem
                                                // changes the list that Items is still enumerating.
                                                SetItem(ii, subframe);
                                                found = true;
                                                break;
                                            }

                                        }

                                        if (!found)
                                        {
                                            Console.WriteLine("new Subframe, id {0}", subframe.Idx);
                                            Add(subframe);
                                        }
                                        return null;
                                    }
                                ), null
                            );
        }

        /// <summary>
        /// Ignores ids already present, so each id appears at most once in the selection list.
        /// </summary>
        public void AddSubframeSelectionId(int id)
        {
            _dispatcher.Invoke(DispatcherPriority.Normal,
                                new DispatcherOperationCallback(
                                    delegate
                                    {
                                        if (!SubframeSelectionList.Contains(id))
                                        {
                                            SubframeSelectionList.Add(id);
                                        }
                                        return null;
                                    }
                                ), null
                            );
        }

        /// <summary>
        /// Touches only the selection ids; the subframe items stay as they are.
        /// </summary>
        public void ClearSubframeSelectionIds()
        {
            _dispatcher.Invoke(DispatcherPriority.Normal,
                                new DispatcherOperationCallback(
                                    delegate
                                    {
                                        SubframeSelectionList.Clear();
                                        return null;
                                    }
                                ), null
                            );
        }
    }
}
