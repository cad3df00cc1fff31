namespace LannoVex
{
    internal class TableInstanceExtension
    {
        // ReSharper disable once InconsistentNaming
        public int CurrentIndex { get; set; }

        // ReSharper disable once InconsistentNaming
        public string ExplicitSortColumn { get; set; }

        // ReSharper disable once UnusedAutoPropertyAccessor.Global
        public bool SetExplicitDescending { get; set; }


        /// <summary>
        /// Anlegen einer Sortierungssioitzion (Snapshot)
        /// </summary>
        public void CreateSortSnapshot()
        {
            // A fresh copy is taken, so later sort changes on this instance do not alter the
            // snapshot.
            SnapshotForOnOpenPage =
                new TableInstanceExtension
                    {CurrentIndex = CurrentIndex, ExplicitSortColumn = ExplicitSortColumn, SetExplicitDescending = SetExplicitDescending};
        }

        /// <summary>
        /// Snapshot wieder einspielen
        /// </summary>
        public void TryToRestoreSortingSnapshot()
        {
            // Nothing is restored without a snapshot or while the current index is still negative,
            // such as the initial -999.
            if (SnapshotForOnOpenPage == null || CurrentIndex < 0) return;

            // All three sort settings are restored together so index, column and direction stay
            // consistent.
            CurrentIndex = SnapshotForOnOpenPage.CurrentIndex;
            SetExplicitDescending = SnapshotForOnOpenPage.SetExplicitDescending;
            ExplicitSortColumn = SnapshotForOnOpenPage.ExplicitSortColumn;
        }


        /// <summary>
        /// Snapshot auf OnOpenPage
        /// </summary>
        public TableInstanceExtension SnapshotForOnOpenPage { get; set; }
    }
}
