/*
 * Turns the new-customer wizard's view model into one request object holding demographics,
 * territories, address, switched-on segments and actions, extended figures, one contact, one paint
 * brand and line, and an optional distributor link. The constructor reads the view model once and
 * replaces each list's initializer value with freshly built content. The two private helpers turn
 * optional text fields into null or into the field's value or parsed number. The small classes
 * below are the nested shapes carried by the request, with fixed defaults in their public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.Validations;

namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class CustomerWizardRequestModel
    {
        /// <summary>
        /// The constructor leaves these three fields at their initial values.
        /// </summary>
        public long CustomerId = -1;
        public bool CustomerWizard = true;
        public string CustomerWizardType = "NewCustomer";

        public List<Territory> Territories { get; set; } = new List<Territory>();
        public List<CustomerAddress> CustomerAddresses { get; set; } = new List<CustomerAddress>();
        public List<CustomerAtion> CustomerApplications { get; set; } = new List<CustomerAtion>();
        public List<CustomerAtion> CustomerActions { get; set; } = new List<CustomerAtion>();
        public List<CustomerContact> CustomerContacts { get; set; } = new List<CustomerContact>();
        public List<PaintBrand> CustomerPaintBrands { get; set; } = new List<PaintBrand>();
        public List<CustomerPaintLine> CustomerPaintLines { get; set; } = new List<CustomerPaintLine>();
        public List<Relationship> Relationships { get; set; } = new List<Relationship>();

        /// <summary>
        /// Reads SelectedItem on the customer type, state, brand, manufacturer and line pickers
        /// without null checks, so each of those needs a selection before this runs or a
        /// NullReferenceException follows.
        /// </summary>
        public CustomerWizardRequestModel(ViewModels.CustomerWizardViewModel wizardData)
        {
            var wizardResponse = wizardData.CustomerWizardData;

			CustomerCountryId = wizardData.Demographics.CountryID;
			CustomerName = wizardData.Demographics.CustomerName.Value;
			CustomerStatusId = wizardData.CustomerWizardData.CustomerStatusId;
			CustomerTypeId = wizardData.Demographics.CustomerType.SelectedItem.ID;
			CustomerType = wizardData.Demographics.CustomerType.SelectedItem.Name;

			// A territory is added only when its picker is visible, has a selection and that
			// selection's ID is positive, and each picker pairs its ID with its own fixed
			// SalesArea code. For example, collision ID 12 selected with the other two pickers
			// hidden yields one Territory with SalesKey 12 and SalesArea(1).
			Territories = new List<Territory>();

			if (wizardData.Demographics.CollisionTerritory.IsVisible == true && wizardData.Demographics.CollisionTerritory.SelectedItem != null && wizardData.Demographics.CollisionTerritory.SelectedItem.ID > 0)
			{
				Territories.Add(new Territory { SalesKey = wizardData.Demographics.CollisionTerritory.SelectedItem.ID, SalesArea = new SalesArea(1) });
			}

			if (wizardData.Demographics.CommercialTerritory.IsVisible == true && wizardData.Demographics.CommercialTerritory.SelectedItem != null && wizardData.Demographics.CommercialTerritory.SelectedItem.ID > 0)
			{
				Territories.Add(new Territory { SalesKey = wizardData.Demographics.CommercialTerritory.SelectedItem.ID, SalesArea = new SalesArea(2) });
			}

			if (wizardData.Demographics.SecondaryTerritory.IsVisible == true && wizardData.Demographics.SecondaryTerritory.SelectedItem != null && wizardData.Demographics.SecondaryTerritory.SelectedItem.ID > 0)
			{
				Territories.Add(new Territory { SalesKey = wizardData.Demographics.SecondaryTerritory.SelectedItem.ID, SalesArea = new SalesArea(6) });
			}

			// Exactly one address is sent, and its CountryId copies CustomerCountryId, so that
			// assignment has to stay above this block.
			CustomerAddresses = new List<CustomerAddress>()
			{
				new CustomerAddress()
				{
					Line1 = wizardData.Addresses.Address.Value,
					City = wizardData.Addresses.City.Value,
					State = wizardData.Addresses.State.SelectedItem.Name,
					StateId = wizardData.Addresses.State.SelectedItem.ID,
					PostalCode = wizardData.Addresses.PostalCode.Value,
					CountryId = CustomerCountryId,
				}
			};

			// Only switches that are on become entries, each with Assigned 1; switched-off ones
			// are left out.
			CustomerApplications = new List<CustomerAtion>();

			foreach (var segmentSwitch in wizardData.ExtendedData.SegmentSwitches)
			{
				if (segmentSwitch.Selected)
				{
					CustomerApplications.Add(new CustomerAtion()
					{
						CustomerDataId = segmentSwitch.ID,
						Assigned = 1
					});
				}
			}

			CustomerActions = new List<CustomerAtion>();

			foreach (var actionSwitch in wizardData.ExtendedData.ActionSwitches)
			{
				if (actionSwitch.Selected)
				{
					CustomerActions.Add(new CustomerAtion()
					{
						CustomerDataId = actionSwitch.ID,
						Assigned = 1
					});
				}
			}

            NumberOfTechnicians = AssignNullableStringToLong(wizardData.ExtendedData.NumberOfTechnicians);

            ExtendedData = new ExtendedData
            {
                ValueAddedTaxId = AssignNullableString(wizardData.ExtendedData.ValueAddedTaxID),
				MonthlyCarsPerShop = AssignNullableStringToLong(wizardData.ExtendedData.MonthlyCarsPerShop),
                ShopValue = AssignNullableStringToLong(wizardData.ExtendedData.ShopValue),
                DistributorSales = AssignNullableStringToLong(wizardData.ExtendedData.DistributorEstimatedYearlySales),
                EstimatedYearlyJobberPurchases = AssignNullableStringToLong(wizardData.ExtendedData.EstimatedYearlyPurchasesAtDistributor),
            };

            // One contact is always sent with the business phone as method type 1, even if that
            // value is empty; the email is appended as type 7 only when it has non-whitespace
            // text.
            CustomerContacts = new List<CustomerContact>()
			{
				new CustomerContact()
				{
					FirstName = wizardData.Contacts.FirstName.Value,
					LastName = wizardData.Contacts.LastName.Value,
					CommunicationMethods = new List<CommunicationMethod>()
					{
						new CommunicationMethod(1, wizardData.Contacts.BusinessPhone.Value)
					},
				}
			};

			if (string.IsNullOrWhiteSpace(wizardData.Contacts.Email.Value) == false)
			{
				CustomerContacts.First().CommunicationMethods.Add(new CommunicationMethod(7, wizardData.Contacts.Email.Value));
			}

			// The same PaintBrand instance goes into CustomerPaintBrands and into the paint line
			// below, so both refer to one object.
			var brand = new PaintBrand()
			{
				PaintBrandId = wizardData.PaintLines.BrandsPicker.SelectedItem.ID,
				PaintManufacturer = new PaintManufacturer(wizardData.PaintLines.ManufacturersPicker.SelectedItem.ID),
			};

			CustomerPaintBrands = new List<PaintBrand>()
			{
				brand
			};

			// DateActivated is stamped with the device's local DateTime.Now at the moment the
			// request is built.
			CustomerPaintLines = new List<CustomerPaintLine>()
			{
				new CustomerPaintLine()
				{
					PaintLineId = wizardData.PaintLines.LinesPicker.SelectedItem.ID,
					DateActivated = DateTime.Now,
					PaintBrand = brand,
				}
			};

			// The distributor picker is read only when a distributor is required; otherwise
			// Relationships keeps its empty initializer list.
			if (wizardResponse.DistributorRequired == true)
			{
				Relationships = new List<Relationship>()
				{
					new Relationship(wizardData.Distributor.DistributorPicker.SelectedItem.ID)
				};
			}
		}

        /// <summary>
        /// Gives the value as is, empty text included, when the field is visible, and null when it
        /// is hidden whatever it holds.
        /// </summary>
        private string AssignNullableString(ValidatableObject<string> data)
        {
            return data.IsVisible == true ? data.Value : null;
        }
        /// <summary>
        /// Null when the field is hidden, null or empty; otherwise long.Parse runs, so "25" gives
        /// 25, while " " or "2.5" throws FormatException and a number beyond the long range throws
        /// OverflowException.
        /// </summary>
        private long? AssignNullableStringToLong(ValidatableObject<string> data)
        {
            return data.IsVisible == true && data.Value != null && data.Value != "" ? long.Parse(data.Value) : (long?)null;
        }

        public string CustomerName { get; set; }
        public string CustomerStatusId { get; set; }
        public long CustomerTypeId { get; set; }
        public string CustomerType { get; set; }
        public long CustomerCountryId { get; set; }
        public long? NumberOfTechnicians { get; set; }
        public ExtendedData ExtendedData { get; set; }
    }




	public class CustomerAtion
	{
		public long CustomerDataId { get; set; }
		public long Assigned { get; set; }
	}

	/// <summary>
	/// Only the text, state and country properties are filled by the wizard; TypeId 1, Action
	/// Created and the -1 ids keep their defaults.
	/// </summary>
	public class CustomerAddress
	{
		public long CustomerId = -1;
		public long TypeId = 1;
		public long Action = (long)EntityAction.Created;
		public long WizardId = -1;

		public string Line1 { get; set; }
		public string City { get; set; }
		public string State { get; set; }
		public long StateId { get; set; }
		public string PostalCode { get; set; }
		public long CountryId { get; set; }
	}

	public class CustomerContact
	{
		public long JobTitleId = 1;
		public bool PrimaryContact = true;
		public long Action = (long)EntityAction.Created;
		public long WizardId = -1;

		public string FirstName { get; set; }
		public string LastName { get; set; }

		public List<CommunicationMethod> CommunicationMethods { get; set; }
	}

	/// <summary>
	/// Wraps the numeric type in a CommunicationMethodType object, so callers pass a plain number
	/// such as 1 or 7 with the raw text.
	/// </summary>
	public class CommunicationMethod
	{
		public long CustomerId = -1;
		public long Action = (long)EntityAction.Created;
		public long WizardId = -1;

		public CommunicationMethod(int comID, string value)
		{
            this.CommunicationMethodType = new CommunicationMethodType() { CommunicationMethodTypeId = comID };
			MethodDescriptionUnformatted = value;
		}

		public CommunicationMethodType CommunicationMethodType { get; set; }
		public string MethodDescriptionUnformatted { get; set; }
	}

	public class CommunicationMethodType
	{
		public long CommunicationMethodTypeId { get; set; }
	}

	/// <summary>
	/// The constructor never sets PaintBrandPercentage, so the single chosen brand is sent at 100.
	/// </summary>
	public class PaintBrand
	{
		public long Id = -1;
		public long PaintBrandId { get; set; }
		public long PaintBrandPercentage = 100;
		public long Action = (long)EntityAction.Created;
		public long WizardId = -1;
		public long WizardBatchId = -1;
		public PaintManufacturer PaintManufacturer { get; set; }
	}

	public class PaintManufacturer
	{
		public PaintManufacturer(long id)
		{
			PaintManufacturerId = id;
		}

		public long PaintManufacturerId { get; set; }
	}

}
