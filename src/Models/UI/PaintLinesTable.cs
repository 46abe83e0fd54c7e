/*
 * Builds and maintains an editable table of a customer's paint brands, each with a percentage
 * share and a list of lines, and validates it. The two-argument constructor copies the customer's
 * current brands and lines into Brands. AddContent then rebuilds a Xamarin.Forms grid with
 * bindings and change handlers over those same objects. Tapping "+" or a brand's add label opens
 * SelectBrandAndLine with this table, and the item chosen there comes back through AddNewLine.
 * Switch and percentage changes rerun Validate, which refills ValidationMessages and broadcasts
 * through MessagingCenter. Starting rows come from CustomerPaintLines, while the pickable catalog
 * comes from PaintLines.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MvvmHelpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Views.Modal;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

// ReSharper disable InconsistentNaming
// ReSharper disable InconsistentIndentation
// ReSharper disable ClassNeverInstantiated.Global
// ReSharper disable StyleCop.SA1300

namespace DravaRo.Client.Models.UI
{
    /// <summary>
    /// Holds brand rows as observable objects so the grid built by AddContent can bind to them
    /// directly.
    /// </summary>
    public class PaintLinesTable : ObservableObject
    {
        #region Fields

        /// <summary>
        /// Brand rows in table order, each owning its own Lines collection; Total sums their
        /// percentages.
        /// </summary>
        private ObservableRangeCollection<PaintLinesBrand> _brands = new ObservableRangeCollection<PaintLinesBrand>();

        /// <summary>
        /// Read only by AddNewBrand, which disables manufacturer rows whose id appears here; it is
        /// filled only through the Manufacturers setter.
        /// </summary>
        private ObservableRangeCollection<PaintLinesBrand> _manufacturers =
            new ObservableRangeCollection<PaintLinesBrand>();

        /// <summary>
        /// Rebuilt on every Validate call; an empty list means the last validation passed.
        /// </summary>
        private List<string> _validationMessages = new List<string>();

        /// <summary>
        /// Set once by the two-argument constructor and stays null after the parameterless one.
        /// </summary>
        public readonly PaintLines CustomerPaintLines;

        /// <summary>
        /// Supplies the full catalog (PaintLines) plus WinLossType and FutureCustomerStatusId for
        /// Validate.
        /// </summary>
        private CustomerWinLossWizardDataResponse _customerData;

        #endregion

        #region Constructor


        /// <summary>
        /// Leaves customer data, CustomerPaintLines and Navigation unset; members that read them
        /// need the two-argument constructor.
        /// </summary>
        public PaintLinesTable()
        {
        }

        /// <summary>
        /// The fields must be assigned before ProcessCustomerPaintLines runs, because it reads
        /// CustomerPaintLines.
        /// </summary>
        public PaintLinesTable(INavigation navigation, CustomerWinLossWizardDataResponse data)
        {
            _customerData = data;
            Navigation = navigation;
            CustomerPaintLines = data.CustomerPaintLines;
            ProcessCustomerPaintLines();
        }

        /// <summary>
        /// Appends to Brands without clearing it, so calling it a second time adds every customer
        /// brand again.
        /// </summary>
        internal void ProcessCustomerPaintLines()
        {
            foreach (var brand in CustomerPaintLines.Brands)
            {
                // First throws InvalidOperationException when no manufacturer has the brand's
                // ManufactureId, so each brand needs a matching manufacturer.
                var manufacturer = CustomerPaintLines.Manufacturers.First(m => m.Id == brand.ManufactureId);

                // Names combine brand and manufacturer, e.g. brand "Alpha" from "Beta" becomes
                // "Alpha (Beta)"; the brand starts switched on with the customer's percentage.
                Brands.Add(new PaintLinesBrand
                {
                    ID = (int) brand.Id,
                    Name = $"{brand.Name} ({manufacturer.Name})",
                    Percentage = (int) brand.Percentage,
                    Enabled = new SwitchItem
                    {
                        Enabled = true,
                        IsVisible = true,
                        Selected = true
                    },
                    ManufactureId = (int) brand.ManufactureId,
                    Lines = new ObservableRangeCollection<PaintLinesLine>()
                });

                // Each line is attached by looking the brand up again by ID; if IDs repeat, the
                // earliest matching row receives the lines.
                foreach (var line in CustomerPaintLines.Lines.Where(l => l.BrandId == brand.Id))
                    Brands.First(b => b.ID == brand.Id).Lines.Add(new PaintLinesLine
                    {
                        Name = line.Name,
                        ID = (int) line.Id,
                        Enabled = new SwitchItem
                        {
                            Enabled = true,
                            IsVisible = true,
                            Selected = true
                        }
                    });
            }
        }

        /// <summary>
        /// Has the Tapped handler signature so it can be wired directly to the "+" header cell; it
        /// builds a flat list where each manufacturer heading is followed by its brands.
        /// </summary>
        public void AddNewBrand(object sender, EventArgs args)
        {
            var table = new ObservableCollection<PaintLinesTableItem>();

            // Lists the whole catalog from PaintLines, not only the customer's current brands.
            foreach (var manufacturer in _customerData.PaintLines.Manufacturers)
            {
                table.Add(new PaintLinesTableItem
                {
                    ID = (int) manufacturer.Id,
                    Name = $"{manufacturer.Name}:",
                    Enabled = !Manufacturers.Any(x => x.ID == manufacturer.Id),
                    ParentID = (int) manufacturer.Id,
                    Type = ModalLineSelectorType.Manufacturer
                });

                foreach (var brand in _customerData.PaintLines.Brands.Where(b => b.ManufactureId == manufacturer.Id))
                {
                    // Null when the brand is not yet in the table.
                    var lines = Brands.FirstOrDefault(b => b.ID == brand.Id)?.Lines;

                    var lineCount =
                        _customerData.PaintLines.Lines.Count(l => l.BrandId == brand.Id);

                    // Example: brand absent gives enabled; in the table with 2 of its 3 catalog
                    // lines gives enabled; with all 3 gives disabled. A brand with zero catalog
                    // lines and zero table lines is also disabled.
                    var enabled = lines == null || !lines.Any();

                    if (lines != null)
                        enabled = lines.Count != lineCount;

                    table.Add(new PaintLinesTableItem
                    {
                        ID = (int) brand.Id,
                        Name = brand.Name,
                        Enabled = enabled,
                        ParentID = (int) manufacturer.Id,
                        Type = ModalLineSelectorType.Brand
                    });
                }
            }

            // The page receives this table so it can call AddNewLine; PushAsync is not awaited, so
            // the method returns before the page is shown.
            var view = new SelectBrandAndLine(this, table);
            view.vm.Title = LocalResourcesManager.Instance.GetString("PleaseSelectABrand");
            view.vm.Brands = Brands;
            view.vm.Lines.AddRange(_customerData.PaintLines.Lines.ToList());
            Navigation.PushAsync(view);
        }

        /// <summary>
        /// Applies a choice from SelectBrandAndLine, adding or reselecting the brand and, for a
        /// line choice, adding the line under it.
        /// </summary>
        internal void AddNewLine(PaintLinesTableItem selectedItem)
        {
            // A null choice changes nothing and sends no message.
            if (selectedItem == null) return;

            Line line = null;
            Brand brand = null;
            Responses.CustomerWizard.Action manufacturer = null;

            switch (selectedItem.Type)
            {
                // Manufacturer headings add nothing and send no update message.
                case ModalLineSelectorType.Manufacturer:
                    return;
                case ModalLineSelectorType.Brand:
                    // First throws when the id is missing from the catalog, so the item must come
                    // from the same PaintLines data.
                    brand = _customerData.PaintLines.Brands.First(x => x.Id == selectedItem.ID);
                    manufacturer = _customerData.PaintLines.Manufacturers.First(x => x.Id == brand.ManufactureId);
                    break;
                case ModalLineSelectorType.Line:
                    // A line choice resolves upward to its brand and manufacturer so the brand row
                    // can be created if absent.
                    line = _customerData.PaintLines.Lines.First(x => x.Id == selectedItem.ID);
                    brand = _customerData.PaintLines.Brands.First(x => x.Id == line.BrandId);
                    manufacturer = _customerData.PaintLines.Manufacturers.First(x => x.Id == brand.ManufactureId);
                    break;
            }

            // An existing brand is only switched back on; a new one starts with the default
            // percentage and no lines.
            var existingBrand = Brands.FirstOrDefault(b => b.ID == brand.Id);
            if (existingBrand == null)
                Brands.Add(new PaintLinesBrand
                {
                    Name = $"{brand.Name} ({manufacturer.Name})",
                    ID = (int) brand.Id,
                    Enabled = new SwitchItem {Selected = true, Enabled = true},
                    ManufactureId = (int) brand.ManufactureId,
                    Lines = new ObservableRangeCollection<PaintLinesLine>()
                });
            else
                existingBrand.Enabled.Selected = true;


            // When the chosen item is a brand and not a line, line is still null here, so no line
            // is added.
            if (line != null)
                Brands.First(b => b.ID == brand.Id).Lines.Add(new PaintLinesLine
                {
                    Name = line.Name,
                    ID = (int) line.Id,
                    Enabled = new SwitchItem
                    {
                        Enabled = true,
                        IsVisible = true,
                        Selected = true
                    }
                });

            // Sent after the change so subscribers can rebuild the grid and show the new row.
            MessagingCenter.Send(this, "PaintLinesTableNeedsUpdate");
        }

        /// <summary>
        /// Runs every check rather than stopping at the first failure, so several messages can be
        /// shown together.
        /// </summary>
        internal bool Validate()
        {
            ValidationMessages.Clear();

            // Sums all brands, including deselected ones, whose percentage the brand switch
            // handler resets to 0. Example: 60 + 40 passes, 60 + 30 fails.
            if (Total != 100)
                ValidationMessages.Add(LocalResourcesManager.Instance.GetString("TheBrandPercentageTotalMustEqual"));

            if (!Brands.Any(b => b.Enabled.Selected))
                ValidationMessages.Add(LocalResourcesManager.Instance.GetString("PleaseSelectABrand"));

            // One message lists every selected brand that has no selected line, e.g. the header
            // then "\t- Alpha (Beta)".
            if (Brands.Any())
                if (Brands.Any(
                    b => b.Enabled.Selected && !b.Lines.Any(l => l.Enabled.Selected)))
                {
                    var message = $"{LocalResourcesManager.Instance.GetString("PleaseSelectABrandLine")}\n";

                    foreach (var x in Brands.Where(b => b.Enabled.Selected))
                        if (!x.Lines.Any(l => l.Enabled.Selected))
                            message += $"\t- {x.Name}\n";

                    ValidationMessages.Add(message);
                }

            // Selected brands must be within 5 to 100 inclusive: 3 and 101 are listed, 5 and 100
            // are not. Deselected brands are ignored.
            if (Brands.Any())
                if (Brands.Any(
                    b => (b.Percentage > 100 || b.Percentage < 5) && b.Enabled.Selected))
                {
                    var message = $"{LocalResourcesManager.Instance.GetString("PercentMustBeNumberAnd")}\n";

                    foreach (var x in Brands.Where(b =>
                        (b.Percentage > 100 || b.Percentage < 5) && b.Enabled.Selected))
                        message += $"\t- {x.Name}\n";

                    ValidationMessages.Add(message);
                }

            // Only WinLossType 1 and 2 add checks here; any other value skips this section.
            switch (_customerData.WinLossType)
            {
                case 1:
                    // Requires at least one selected brand with ManufactureId 247 that also has a
                    // selected line.
                    if (!Brands.Any(b =>
                        b.ManufactureId == 247 &&
                        b.Enabled.Selected && b.Lines.Any(l => l.Enabled.Selected)))
                        ValidationMessages.Add(LocalResourcesManager.Instance.GetString("OneDRAREBEXLineMustBeSelected"));
                    break;

                case 2:
                    // For type 2, status 479 repeats the manufacturer-247 check and status 473
                    // requires a selected brand with a selected line from any other manufacturer;
                    // other statuses add nothing.
                    switch (_customerData.FutureCustomerStatusId)
                    {
                        case 479:
                            if (!Brands.Any(b =>
                                b.ManufactureId == 247 &&
                                b.Enabled.Selected && b.Lines.Any(l => l.Enabled.Selected)))
                                ValidationMessages.Add(
                                    LocalResourcesManager.Instance.GetString("OneDRAREBEXLineMustBeSelected"));
                            break;
                        case 473:
                            if (!Brands.Any(b =>
                                b.ManufactureId != 247 &&
                                b.Enabled.Selected && b.Lines.Any(l => l.Enabled.Selected)))
                                ValidationMessages.Add(
                                    LocalResourcesManager.Instance.GetString("OneNonDRAREBEXLineMustBeSelected"));
                            break;
                    }

                    break;
            }

            // Sent on every call, whether validation passes or fails, before the result is
            // returned.
            MessagingCenter.Send(this, "PaintLinesTableValidationChanged");

            // Passes only when none of the checks above added a message.
            if (ValidationMessages.Any())
                return false;

            return true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The grid binds to the individual brand objects, so replacing this collection shows up
        /// only after AddContent runs again.
        /// </summary>
        public ObservableRangeCollection<PaintLinesBrand> Brands
        {
            get => _brands;
            set => SetProperty(ref _brands, value);
        }

        public ObservableRangeCollection<PaintLinesBrand> Manufacturers
        {
            get => _manufacturers;
            set => SetProperty(ref _manufacturers, value);
        }

        /// <summary>
        /// Computed on each read; the brand handler in AddContent raises "Total" so the bound total
        /// label refreshes.
        /// </summary>
        public int Total => Brands.Sum(b => b.Percentage);

        /// <summary>
        /// Validate changes this list in place with Clear and Add, so the setter's notification
        /// does not fire then; listeners rely on the MessagingCenter message instead.
        /// </summary>
        public List<string> ValidationMessages
        {
            get => _validationMessages;
            set => SetProperty(ref _validationMessages, value);
        }

        /// <summary>
        /// Used to push the brand and line selector page.
        /// </summary>
        public INavigation Navigation { get; internal set; }

        #endregion

        #region Methods

        /// <summary>
        /// Clears the grid and rebuilds it from Brands in three columns: percentage, name, and
        /// switch or add control.
        /// </summary>
        internal void AddContent(ref Grid grid)
        {
            grid.Children.Clear();
            grid.RowSpacing = 0.0;


            // Tracks the next free grid row as headers, brands, lines and separators are placed.
            var row = 0;

            // Paint Lines Header
            grid.Children.Add(new StackLayout
            {
                BackgroundColor = Color.LightBlue,
                HeightRequest = 44,
                Children =
                {
                    new Label
                    {
                        Text = LocalResourcesManager.Instance.GetString("CustomerWizardPaintLines"),
                        FontAttributes = FontAttributes.Bold,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        Margin = new Thickness(10f, 0f, 0f, 0f),
                        VerticalTextAlignment = TextAlignment.Center
                    }
                }
            }, 0, row);
            // Spans the title band across all three columns.
            Grid.SetColumnSpan(grid.Children[grid.Children.Count - 1], 3);

            row++;

            // Headers

            grid.Children.Add(new Label
            {
                Text = $"{LocalResourcesManager.Instance.GetString("Pct")}",
                BackgroundColor = Color.LightGray,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 44.0
            }, 0, row);
            grid.Children.Add(new Label
            {
                Text = LocalResourcesManager.Instance.GetString("BrandManfAndLines"),
                BackgroundColor = Color.LightGray,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HeightRequest = 44.0
            }, 1, row);

            // The "+" cell in the switch column opens the full brand picker.
            var addCell = new Label
            {
                Text = "+",
                BackgroundColor = Color.LightGray,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HeightRequest = 44.0
            };

            var addTap = new TapGestureRecognizer();
            addTap.Tapped += AddNewBrand;
            addCell.GestureRecognizers.Add(addTap);

            grid.Children.Add(addCell, 2, row);


            // With no brands only the two header rows are built, and neither the total nor
            // Validate runs.
            if (!Brands.Any())
                return;
            row++;

            foreach (var brand in Brands)
            {
                // A brand without Enabled or Name ends the whole build at that point, so later
                // brands, the total row and Validate are skipped.
                if (brand.Enabled == null || brand.Name == null)
                    return;

                // Not filtered by property name, so it runs on any change of the brand's
                // SwitchItem. Turning a brand off zeroes its percentage and turns off and locks
                // its lines; turning it on unlocks the lines but leaves them off.
                brand.Enabled.PropertyChanged += (sender, e) =>
                {
                    if (!brand.Enabled.Selected)
                    {
                        brand.Percentage = 0;
                        brand.Lines.ForEach(x =>
                        {
                            x.Enabled.Selected = false;
                            x.Enabled.Enabled = false;
                        });
                    }
                    else
                    {
                        brand.Lines.ForEach(x => { x.Enabled.Enabled = true; });
                    }

                    Validate();
                };
                // Raising Total here keeps the bound total label in step with percentage edits.
                brand.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == "Percentage")
                        OnPropertyChanged("Total");
                    Validate();
                };

                var entry = new Entry
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Keyboard = Keyboard.Numeric
                };
                // Percent Box
                entry.SetBinding(Entry.TextProperty, new Binding("Percentage", BindingMode.Default, null, null, null, brand));
                // The percentage box can be edited only while the brand switch is on.
                entry.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("Selected", BindingMode.Default, null, null, null, brand.Enabled));


                var brandLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold
                };
                // Brand Label
                brandLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.Default, null, null, null, brand));

                var brandSwitch = new Switch
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Brand Switch
                brandSwitch.SetBinding(Switch.IsToggledProperty,
                    new Binding("Selected", BindingMode.Default, null, null, null, brand.Enabled));
                // The switch is locked whenever the brand's SwitchItem has Enabled false.
                brandSwitch.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("Enabled", BindingMode.Default, null, null, null, brand.Enabled));

                grid.Children.Add(entry, 0, row);

                grid.Children.Add(brandLabel, 1, row);

                grid.Children.Add(brandSwitch, 2, row);

                row++;

                // Line rows leave the percentage column empty and use only the name and switch
                // columns.
                foreach (var line in brand.Lines)
                {
                    var lineLabel = new Label
                    {
                        VerticalTextAlignment = TextAlignment.Center,
                        VerticalOptions = LayoutOptions.CenterAndExpand,
                        HorizontalTextAlignment = TextAlignment.Center
                    };
                    lineLabel.SetBinding(Label.TextProperty, new Binding("Name", BindingMode.Default, null, null, null, line));

                    var lineSwitch = new Switch
                    {
                        VerticalOptions = LayoutOptions.CenterAndExpand
                    };
                    // Reacts only to Selected. Turning off a brand's last selected line also turns
                    // the brand off, which goes through the brand handler above.
                    line.Enabled.PropertyChanged += (sender, e) =>
                    {
                        if (e.PropertyName != "Selected") return;

                        if (!brand.Lines.Any(l => l.Enabled.Selected)) brand.Enabled.Selected = false;

                        Validate();
                    };
                    // Binds through the line with the path "Enabled.Selected", whereas the brand
                    // switch binds to its SwitchItem directly.
                    lineSwitch.SetBinding(Switch.IsToggledProperty,
                        new Binding("Enabled.Selected", BindingMode.Default, null, null, null, line));
                    lineSwitch.SetBinding(VisualElement.IsEnabledProperty,
                        new Binding("Enabled.Enabled", BindingMode.Default, null, null, null, line));

                    grid.Children.Add(lineLabel, 1, row);

                    grid.Children.Add(lineSwitch, 2, row);

                    row++;
                }

                // The separator and the add label share one row; EndAndExpand pushes the separator
                // to the row's bottom edge.
                var separator = new BoxView
                {
                    BackgroundColor = Color.DarkGray,
                    HeightRequest = 2,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
                var saveLabel = new Label
                {
                    Text = LocalResourcesManager.Instance.GetString("SaveAddAnother"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.Blue,
                    Margin = new Thickness(0, 0, 0, 10)
                };
                var saveTap = new TapGestureRecognizer();
                saveTap.Tapped += (sender, e) =>
                {
                    // Taps on a deselected brand's add label are ignored.
                    if (!brand.Enabled.Selected)
                        return;

                    var table = new ObservableCollection<PaintLinesTableItem>();
                    // The brand itself is listed first; choosing it in AddNewLine only reselects
                    // the brand.
                    table.Add(new PaintLinesTableItem
                    {
                        ID = brand.ID,
                        Name = brand.Name,
                        Enabled = true,
                        ParentID = brand.ID,
                        Type = ModalLineSelectorType.Brand
                    });
                    // Catalog lines already in the brand are disabled. Example: catalog lines A
                    // and B with A already added shows A disabled and B enabled.
                    foreach (var line in _customerData.PaintLines.Lines.Where(b => b.BrandId == brand.ID))
                        table.Add(new PaintLinesTableItem
                        {
                            ID = (int) line.Id,
                            Name = line.Name,
                            Enabled = !Brands.First(x => x.ID == brand.ID).Lines
                                .Any(l => l.ID == line.Id),
                            ParentID = brand.ID,
                            Type = ModalLineSelectorType.Line
                        });
                    // Same picker as AddNewBrand but limited to this brand, with a line-selection
                    // title.
                    SelectBrandAndLine view = new SelectBrandAndLine(this, table);
                    view.vm.Title = LocalResourcesManager.Instance.GetString("PleaseSelectALine");
                    view.vm.Brands = Brands;
                    view.vm.Lines.AddRange(_customerData.PaintLines.Lines.ToList());
                    Navigation.PushAsync(view);
                };
                saveLabel.GestureRecognizers.Add(saveTap);
                grid.Children.Add(separator, 0, row);
                Grid.SetColumnSpan(grid.Children[grid.Children.Count - 1], 3);
                grid.Children.Add(saveLabel, 0, row);
                Grid.SetColumnSpan(grid.Children[grid.Children.Count - 1], 3);

                row++;
            }

            var totalLabel = new Label
            {
                BackgroundColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // Binds to this table, so it updates when "Total" is raised.
            totalLabel.SetBinding(Label.TextProperty, new Binding("Total", BindingMode.Default, null, null, null, this));

            var totalTextLabel = new Label
            {
                Text = LocalResourcesManager.Instance.GetString("TOTAL"),
                BackgroundColor = Color.LightGray,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center
            };


            // Row starts at 2 and each brand adds at least two rows, so this holds once a brand is
            // placed; e.g. one brand with two lines puts the total on row 6.
            if (row > 3)
            {
                grid.Children.Add(totalLabel, 0, row);

                grid.Children.Add(totalTextLabel, 1, row);
                Grid.SetColumnSpan(grid.Children[grid.Children.Count - 1], 2);
            }

            // Validates the freshly built table so the messages match what the grid shows.
            Validate();
        }

        #endregion
    }
}
