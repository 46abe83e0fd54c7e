/*
 * Drives a three-level cascade of pickers for paint lines: manufacturer, then brand, then line.
 * Populate stores the wizard response and fills only the manufacturer list. Choosing a
 * manufacturer rebuilds the brands from the stored response and clears the lines, and choosing a
 * brand rebuilds the lines. Populate must run before any selection, because both rebuild methods
 * read the stored response.
 */
using MvvmHelpers;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules.Generic;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
	/// <summary>
	/// View Model to manage data/payload for Customer Wizard Paint Lines Section.
	/// </summary>
	public class PaintLines : ObservableObject
	{
		/// <summary>
		/// Set by Populate and read by UpdateBrands and UpdateLines to filter brands and lines. It
		/// stays null until Populate runs.
		/// </summary>
		CustomerWizardDataResponse data;

		private ValidatablePicker manufacturersPicker;
		/// <summary>
		/// Gets or sets the manufacturers picker.
		/// </summary>
		/// <value>
		/// The manufacturers picker.
		/// </value>
		public ValidatablePicker ManufacturersPicker
		{
			get { return manufacturersPicker; }
            set { SetProperty(ref manufacturersPicker, value); }
		}

		private ValidatablePicker brandsPicker;
		/// <summary>
		/// Gets or sets the brands picker.
		/// </summary>
		/// <value>
		/// The brands picker.
		/// </value>
		public ValidatablePicker BrandsPicker
		{
			get { return brandsPicker; }
			set {  SetProperty(ref brandsPicker, value); }
		}

		private ValidatablePicker linesPicker;
		/// <summary>
		/// Gets or sets the lines picker.
		/// </summary>
		/// <value>
		/// The lines picker.
		/// </value>
		public ValidatablePicker LinesPicker
		{
			get { return linesPicker; }
			set { SetProperty(ref linesPicker, value); }
        }

		/// <summary>
		/// Initializes a new instance of the <see cref="PaintLines"/> class.
		/// </summary>
		public PaintLines()
		{
			ManufacturersPicker = new ValidatablePicker
			{
				Items = new ObservableRangeCollection<DropdownItem>(),
				Label = LocalResourcesManager.Instance.GetString("Manufacturer"),
				IsVisible = true
			};

			// These visibility expressions are evaluated once, here. After that, UpdateBrands and
			// UpdateLines set visibility directly.
			BrandsPicker = new ValidatablePicker
			{
				Items = new ObservableRangeCollection<DropdownItem>(),
				Label = LocalResourcesManager.Instance.GetString("Brand"),
				IsVisible = ManufacturersPicker.SelectedItem != null
			};

			LinesPicker = new ValidatablePicker
			{
				Items = new ObservableRangeCollection<DropdownItem>(),
				Label = LocalResourcesManager.Instance.GetString("Line"),
				IsVisible = BrandsPicker.SelectedItem != null
			};
			
            // A selection cleared to null is ignored, so the brand list keeps its previous
            // content.
            ManufacturersPicker.PropertyChanged += (sender, e) =>
            {
                var picker = sender as ValidatablePicker;
                if (e.PropertyName == nameof(ManufacturersPicker.SelectedItem) && picker.SelectedItem != null)
                {
					UpdateBrands();
                }
            };
			BrandsPicker.PropertyChanged += (sender, e) =>
			{
				var picker = sender as ValidatablePicker;
				// nameof yields "SelectedItem", so this matches the brand picker's own selection
				// change. It then raises LinesPicker's change so bindings refresh.
				if (e.PropertyName == nameof(ManufacturersPicker.SelectedItem) && picker.SelectedItem != null)
				{
					UpdateLines();
					OnPropertyChanged(nameof(LinesPicker));
				}
			};
		}

		private void UpdateBrands()
		{
			// Lines from the previously chosen brand no longer apply, so they are cleared and
			// hidden until a new brand is picked.
			BrandsPicker.Items.Clear();
			LinesPicker.Items.Clear();

			LinesPicker.IsVisible = false;

			foreach (var brand in data.PaintLines.Brands)
			{
				// Brands are kept by matching manufacturer ID. For example, manufacturer 3 keeps
				// only brands whose ManufactureId is 3.
				if (ManufacturersPicker.SelectedItem.ID == brand.ManufactureId)
				{
					BrandsPicker.Items.Add(new DropdownItem
					{
						ID = brand.Id,
						Name = brand.Name
					});
				}
			}

			// Brands are shown only when the chosen manufacturer has any. With none, the picker
			// is hidden.
			if (BrandsPicker.Items.Count > 0)
			{
				BrandsPicker.IsVisible = true;
				// brandsPicker is the backing field of BrandsPicker, so this validates the same
				// picker just refilled.
				brandsPicker.Validate();
			}
			else
			{
				BrandsPicker.IsVisible = false;
			}
		}
		
		private void UpdateLines()
        {
			LinesPicker.Items.Clear();

			foreach (var line in data.PaintLines.Lines)
			{
				if (BrandsPicker.SelectedItem.ID == line.BrandId)
				{
					LinesPicker.Items.Add(new DropdownItem
					{
						ID = line.Id,
						Name = line.Name
					});

				}
			}

			// Unlike UpdateBrands, there is no else branch. With no matching lines, the picker
			// keeps its current visibility and an empty list.
			if (LinesPicker.Items.Count > 0)
			{
				LinesPicker.IsVisible = true;
				linesPicker.Validate();
			}

		}		

		public void Populate(CustomerWizardDataResponse response)
		{
			data = response;
			foreach(var action in response.PaintLines.Manufacturers)
			{
				ManufacturersPicker.Items.Add(new DropdownItem()
				{
					ID = action.Id,
					Name = action.Name
				});
			}

			// Each call appends both items and rules, so calling Populate twice duplicates
			// manufacturers and validation rules.
			AddValidations();
		}

        private void AddValidations()
        {
			ManufacturersPicker.Validations.Add(new IsElementSelectedFromCollectionRule
			{
				ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectAManufacturer")
			});
			BrandsPicker.Validations.Add(new IsElementSelectedFromCollectionRule
			{
                ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectABrand")
			});
            LinesPicker.Validations.Add(new IsElementSelectedFromCollectionRule
			{
				ValidationMessage = LocalResourcesManager.Instance.GetString("PleaseSelectALine")
            });
        }

		public bool Validate()
        {
          // && short-circuits: if the manufacturer check fails, the brand and line pickers are not
          // validated, so their messages are not refreshed.
          return   ManufacturersPicker.Validate() && BrandsPicker.Validate() && LinesPicker.Validate();
        }

    }
}
