/*
 * Backs a brand-and-line selection page by holding the table being edited, the known brands and
 * lines, and the rows the list shows. When a brand row is chosen, ShowLinesSelector builds a new
 * row list headed by that brand and followed by its lines. It then pushes another
 * SelectBrandAndLine page that gets the same Table and the same Brands collection. A line row
 * starts disabled when any brand's Lines already contains its ID.
 */
using System.Collections.ObjectModel;
using System.Linq;
using MvvmHelpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.Models.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using Xamarin.Forms;

namespace DravaRo.Client.Views.Modal
{
    public class SelectBrandAndLineViewModel : ViewModelBase
    {
        public PaintLinesTable Table { get; internal set; }

        private ObservableRangeCollection<PaintLinesBrand> _brands = new ObservableRangeCollection<PaintLinesBrand>();
        public ObservableRangeCollection<PaintLinesBrand> Brands
        {
            get { return _brands; }
            set { SetProperty(ref _brands, value); }
        }

        private ObservableRangeCollection<Line> _lines = new ObservableRangeCollection<Line>();
        public ObservableRangeCollection<Line> Lines
        {
            get { return _lines; }
            set { SetProperty(ref _lines, value); }
        }

        private ObservableCollection<PaintLinesTableItem> _items = new ObservableCollection<PaintLinesTableItem>();
        public ObservableCollection<PaintLinesTableItem> Items
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public SelectBrandAndLineViewModel(INavigation navigation, ObservableCollection<PaintLinesTableItem> itemsList) : base(navigation)
        {
            this.Items = itemsList;
        }

        internal void ShowLinesSelector(PaintLinesTableItem brandTableItem)
        {
            var lineItems = new ObservableCollection<PaintLinesTableItem>
            {
                brandTableItem
            };

            // Only lines with a matching BrandId are taken; for example, with brandTableItem.ID 4,
            // every added row gets ParentID 4 and only lines whose BrandId is 4 appear.
            foreach (var line in Lines.Where(b => b.BrandId == brandTableItem.ID))
            {
                // A null entry returns from the method at once, so no page is pushed.
                if (line == null)
                {
                    return;
                }
                lineItems.Add(new PaintLinesTableItem
                {
                    ID = (int)line.Id,
                    Name = line.Name,
                    Enabled = !Brands.SelectMany(x => x.Lines).Any(l => l.ID == line.Id),
                    ParentID = brandTableItem.ID,
                    Type = ModalLineSelectorType.Line,
                });
            }

            // The new page receives the same Table, and Brands is assigned the same collection
            // rather than a new one, so both pages work on shared brand state.
            var paintlineBrandAndLine = new SelectBrandAndLine(Table, lineItems);
            paintlineBrandAndLine.vm.Title = LocalResourcesManager.Instance.GetString ("PleaseSelectALine");

            paintlineBrandAndLine.vm.Brands = Brands;
            Navigation.PushAsync(paintlineBrandAndLine);
        }

        internal void ShowLinesSelector()
        {
        }
    }
}
