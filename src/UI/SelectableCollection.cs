using System.Collections.Generic;
using MvvmHelpers;

namespace DravaRo.Client.UI
{
    /// <summary>
    /// The options of a multiple choice, under a title; MultiSelectPage switches them on and off.
    /// </summary>
    public class SelectableCollection
    {
        public SelectableCollection(string title)
        {
            Title = title;
        }

        public string Title { get; }

        public List<SelectableItem> Items { get; set; } = new List<SelectableItem>();
    }

    public class SelectableItem : ObservableObject
    {
        private bool isSelected;

        public int Id { get; set; }

        public string Text { get; set; }

        public bool IsSelected
        {
            get => isSelected;
            set => SetProperty(ref isSelected, value);
        }
    }
}
