/*
 * Holds a bindable list of switch items for a multiple-selection view, raising change notification
 * when the list is replaced.
 */
using MvvmHelpers;
using DravaRo.Client.UI;
using DravaRo.Client.ViewModels;
namespace DravaRo.Client.Views.Modal
{
    public class MultipleSelectionViewVM : ViewModelBase
    {
        private ObservableRangeCollection<SwitchItem> _dataList;
        public ObservableRangeCollection<SwitchItem> DataList
        {
            get { return _dataList; }
            set { SetProperty(ref _dataList, value); }
        }

        /// <summary>
        /// Passes no navigation to the base class.
        /// </summary>
        public MultipleSelectionViewVM()
            : base(null)
        {
        }
    }
}
