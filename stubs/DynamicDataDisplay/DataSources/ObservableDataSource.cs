// Stand-in for the DynamicDataDisplay chart library, which is not available here: a data source
// keeps its points and their mapping; with nothing drawn, suspending updates holds nothing back.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class ObservableDataSource<T>
    {
        private ObservableCollection<T> _collection = new ObservableCollection<T>();
        private Func<T, Point> _xyMapping;

        public ObservableCollection<T> Collection
        {
            get { return _collection; }
        }

        public void SetXYMapping(Func<T, Point> mapping)
        {
            _xyMapping = mapping;
        }

        public void SuspendUpdate()
        {
        }

        public void ResumeUpdate()
        {
        }

        public void AppendMany(IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                _collection.Add(item);
            }
        }
    }
}
