/*
 * Pairs a sort key with a sort direction, defaulting to ascending and to an empty key when none is
 * given. The key is fixed after construction, while the direction can still be changed.
 */
using System;

namespace SELVEREN.Common.DataCollections
{
    public class SortableColumn  
    {
        public SortableColumn()
        {
            SortKey = String.Empty;
            SortType = SortType.Ascending;
        }

        public SortableColumn(string sortKey) 
        { 
            SortKey = sortKey;
            SortType = SortType.Ascending;
        }

        public SortableColumn(string sortKey, SortType sortType) 
        {
            SortKey = sortKey;
            SortType = sortType;
        }

        #region Properties

        public string SortKey { get; private set; }
        public SortType SortType { get; set; }

        #endregion
    }
}
