/*
 * View model for the matched-by-filter display. It holds the matching tags as an observable
 * collection, along with the column header texts and a count caption. All of them are set once in
 * the constructor and read-only afterwards.
 */
namespace Velnoza.QuickLoop.UI.FilterFunction
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    internal class MatchedByFilterViewModel
    {
        /// <summary>
        /// The ObservableCollection constructor copies the tags, so later changes to the source
        /// sequence do not reach the view. A null sequence throws here. The strings are stored as
        /// given.
        /// </summary>
        public MatchedByFilterViewModel(IEnumerable<TagViewModel> tags, string serverColumn, string tagColumn, string samplePeriodColumn, string filtercolumn, string numberOfFilterTagsText)
        {
            this.Tags = new ObservableCollection<TagViewModel>(tags);
            this.ServerColumn = serverColumn;
            this.TagColumn = tagColumn;
            this.SamplePeriodColumn = samplePeriodColumn;
            this.FilterColumn = filtercolumn;
            this.NumberOfFilterTagsText = numberOfFilterTagsText;
        }

        public ObservableCollection<TagViewModel> Tags
        {
            get;
            private set;
        }

        public string ServerColumn
        {
            get;
            private set;
        }

        public string TagColumn
        {
            get;
            private set;
        }

        public string SamplePeriodColumn
        {
            get;
            private set;
        }

        public string FilterColumn
        {
            get;
            private set;
        }

        public string NumberOfFilterTagsText
        {
            get;
            private set;
        }
    }
}
