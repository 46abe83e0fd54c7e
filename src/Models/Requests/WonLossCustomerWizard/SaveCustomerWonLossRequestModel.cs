/*
 * Turns the win/loss wizard's view model into a save request combining one win or loss record with
 * the current segments, actions, extended figures, paint brands, paint lines and relationships.
 * The constructor compares what the user edited against the customer's previously loaded data
 * (winLossWizardViewModel.data) and tags each brand, line and relationship with an EntityAction,
 * so unchanged, changed, new and removed entries differ in the request. The classes below are the
 * shapes sent for those entries; fields with -1 or Created defaults stay so unless the constructor
 * overrides them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Validations;

namespace DravaRo.Client.Models.Requests.WonLossCustomerWizard
{
    public class SaveCustomerWonLossRequestModel
    {
		public bool CustomerWizard = true;
        public string CustomerWizardType = "WinLoss";

        public List<Relationship> Relationships { get; set; } = new List<Relationship>();

        public SaveCustomerWonLossRequestModel(WinLossWizardViewModel winLossWizardViewModel)
        {
            CustomerId = winLossWizardViewModel.CustomerID;
            CustomerCountryId = winLossWizardViewModel.CustomerCountryID;

            var customerBrands = winLossWizardViewModel.data.CustomerPaintLines.Brands;
            var customerLines = winLossWizardViewModel.data.CustomerPaintLines.Lines;

            CustomerWizardWinLossType = (int)winLossWizardViewModel.data.WinLossType.Value;
            // The status is found in the loaded status list by the record status picker's ID;
            // First throws InvalidOperationException when no status has that ID. The same lookup
            // runs again for the English name and inside the win/loss record.
            CustomerStatusId = winLossWizardViewModel.data.CustomerStatuses.First(s => s.Id == winLossWizardViewModel.RecordStatusPicker.Value.ID).Id.ToString();
            CustomerStatus = winLossWizardViewModel.data.CustomerStatuses.First(s => s.Id == winLossWizardViewModel.RecordStatusPicker.Value.ID).EnglishName;

            // Exactly one win/loss record is sent, built from the pickers' current values, so each
            // picker used here needs a value. A SelectedSegmentID of 1 picks the collision segment
            // type id; any other value picks the commercial one.
            CustomerWinsAndLosses = new List<CustomerWinAndLoss>()
            {
                new CustomerWinAndLoss()
                {
                    WinLossType = (int)winLossWizardViewModel.data.WinLossType.Value,
                    ManufacturerId = (int)winLossWizardViewModel.ManufacturersPicker.Value.ID,
                    ManufacturerDescription = winLossWizardViewModel.ManufacturersPicker.Value.Name,
                    BrandId = (int)winLossWizardViewModel.BrandsPicker.Value.ID,
                    BrandDescription = winLossWizardViewModel.BrandsPicker.Value.Name,
                    PaintLineId = (int)winLossWizardViewModel.LinesPicker.Value.ID,
                    PaintLineDescription = winLossWizardViewModel.LinesPicker.Value.Name,
                    TerritoryManager = new TerritoryManager()
                    {
                        UserId = (int)winLossWizardViewModel.TerritoryManagerPicker.Value.ID
                    },
                    WinLossReasons = new List<WinLossReason>()
                    {
                        new WinLossReason()
                        {
                            ReasonId = (int)winLossWizardViewModel.ReasonPicker.Value.ID,
                            ReasonDescription = winLossWizardViewModel.ReasonPicker.Value.Name
                        }
                    },
                    WinLossDate = winLossWizardViewModel.WonLossDate.Value.Value,
                    WinLossStatusId = (int)winLossWizardViewModel.RecordStatusPicker.Value.ID,
                    WinLossSegmentTypeId  = winLossWizardViewModel.SelectedSegmentID == 1 ? winLossWizardViewModel.data.CollisionSegmentTypeId.Value : winLossWizardViewModel.data.CommercialSegmentTypeId.Value,
                    CustomerStatus = winLossWizardViewModel.data.CustomerStatuses.First(s => s.Id == winLossWizardViewModel.RecordStatusPicker.Value.ID).EnglishName
                }
            };

            // The free-text reason is attached only while its field is visible, so text typed and
            // then hidden is not sent.
            if (winLossWizardViewModel.OtherReason.IsVisible)
            {
                CustomerWinsAndLosses.First().OtherReasonComment = winLossWizardViewModel.OtherReason.Value;
            }

            // Only switched-on segments and actions are listed, so the Assigned ternary always
            // yields 1 here; IDs are sent as strings.
            CustomerApplications = new List<CustomerAction>();

            foreach (var segmentSwitch in winLossWizardViewModel.ExtendedData.SegmentSwitches)
            {
                if (segmentSwitch.Selected)
                {
                    CustomerApplications.Add(new CustomerAction()
                    {
                        CustomerDataId = segmentSwitch.ID.ToString(),
                        Assigned = segmentSwitch.Selected ? 1 : 0
                    });
                }
            }

            CustomerActions = new List<CustomerAction>();

            foreach (var actionSwitch in winLossWizardViewModel.ExtendedData.ActionSwitches)
            {
                if (actionSwitch.Selected)
                {
                    CustomerActions.Add(new CustomerAction()
                    {
                        CustomerDataId = actionSwitch.ID.ToString(),
                        Assigned = actionSwitch.Selected ? 1 : 0
                    });
                }
            }

            // Hidden or empty fields become null and visible text is parsed as an int; see
            // AssignNullableStringToInt.
            NumberOfTechnicians = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.NumberOfTechnicians);

            ExtendedData = new ExtendedData
            {
                ValueAddedTaxId = AssignNullableString(winLossWizardViewModel.ExtendedData.ValueAddedTaxID),
                MonthlyCarsPerShop = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.MonthlyCarsPerShop),
                ShopValue = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.ShopValue),
                DistributorSales = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.DistributorEstimatedYearlySales),
                EstimatedYearlyJobberPurchases = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.EstimatedYearlyPurchasesAtDistributor),
                ShopValueToDrarebex = AssignNullableStringToInt(winLossWizardViewModel.ExtendedData.ShopValueToDRAREBEX)
            };

            // Each table row becomes one PaintBrand: a brand already in the loaded brands gets a
            // null Id and NoAction when its percentage is unchanged or Modified when it differs,
            // and any other brand gets Id -1 and Created. For example, a loaded brand at 60 still
            // at 60 gives NoAction, and set to 40 it gives Modified.
            CustomerPaintBrands = new List<PaintBrand>();
            CustomerPaintLines = new List<CustomerPaintLine>();


            foreach (var tableBrand in winLossWizardViewModel.PaintLinesTable.Brands)
            {
                var paintBrand = new PaintBrand();

                if (customerBrands.Any(b=>b.Id ==tableBrand.ID))
				{
                    paintBrand.Id = null;
                    
					if (customerBrands.First(b => b.Id == tableBrand.ID).Percentage == tableBrand.Percentage)
					{
						paintBrand.Action = (int) EntityAction.NoAction; //if nothing changed
					}
					else
					{
						paintBrand.Action = (int) EntityAction.Modified; //if the percentage has changed
					}
				}
                else
				{
					paintBrand.Id = -1;
					paintBrand.Action = (int) EntityAction.Created;
				}

                paintBrand.PaintBrandId = tableBrand.ID;
                paintBrand.PaintBrandPercentage = tableBrand.Percentage;
                paintBrand.PaintManufacturer = new PaintManufacturer()
                {
                    PaintManufacturerId = tableBrand.ManufactureId
                };

                // This check comes after the existing/new decision so it overrides it; an
                // unchecked brand that was never loaded is still sent, as Deleted with Id -1.
                if (!tableBrand.Enabled.Selected)
                {
                    paintBrand.Action = (int)EntityAction.Deleted;
                }

                CustomerPaintBrands.Add(paintBrand);

				// A line found in the loaded lines keeps its CustomerPaintLineId as Id and takes
				// NoAction or Modified from its brand's percentage comparison, not from the line
				// itself, then Deleted if unchecked. A line not found is sent as Created with Id
				// -1 when checked and skipped entirely when unchecked.
				foreach (var tableLine in tableBrand.Lines)
				{	
					var customerPaintLine = new CustomerPaintLine();

                    var line = customerLines.FirstOrDefault(l => l.Id == tableLine.ID);

                    if (line != null)
					{
						customerPaintLine.Id = (int)line.CustomerPaintLineId;

                        if (customerBrands.First(b => b.Id == tableBrand.ID).Percentage == tableBrand.Percentage)
						{
							customerPaintLine.Action = (int)EntityAction.NoAction; //if nothing changed
						}
						else
						{
							customerPaintLine.Action = (int)EntityAction.Modified; //if the percentage has changed
						}

						if (!tableLine.Enabled.Selected)
						{
							customerPaintLine.Action = (int)EntityAction.Deleted;
						}
						
					}
                    else
					{
                        if (!tableLine.Enabled.Selected)
                        {
                            continue;
                        }
						customerPaintLine.Id = -1;
						customerPaintLine.Action = (int)EntityAction.Created;
					}

                    customerPaintLine.PaintLineId = tableLine.ID;
					// Lines share the PaintBrand instance built for their row rather than a copy.
					customerPaintLine.PaintBrand = paintBrand;

					CustomerPaintLines.Add(customerPaintLine);
				}
			}

            // Every relationship in the view model is resent, matched by id to the loaded
            // relationship to get the related customer's id; selected ones are kept with NoAction
            // and deselected ones are marked Deleted. The match has to exist and carry a
            // CustomerId value, since both are dereferenced without checks.
            foreach (var relationship in winLossWizardViewModel.Relationships)
            {
                var customerRelationship = winLossWizardViewModel.data.Relationships.FirstOrDefault(r => r.CustomerRelationshipId == relationship.ID);

                Relationships.Add(new Relationship()
                {
                    CustomerRelationshipId = (int)relationship.ID,
                    RelationshipCustomer = new RelationshipCustomer()
                    {
                        CustomerId = (int)customerRelationship.RelationshipCustomer.CustomerId.Value
                    },
                    Action = relationship.Selected ? (int)EntityAction.NoAction : (int)EntityAction.Deleted,
                });

            }

            // A distributor is added as a new relationship with Id -1 and Created only when the
            // picker has a value whose ID is not -1.
            if(winLossWizardViewModel.DistributorPicker.Value != null && winLossWizardViewModel.DistributorPicker.Value.ID != -1)
			{
				Relationships.Add(new Relationship()
				{
					CustomerRelationshipId = -1,
					RelationshipCustomer = new RelationshipCustomer()
					{
						CustomerId = (int)winLossWizardViewModel.DistributorPicker.Value.ID
					},
                    Action = (int)EntityAction.Created
				});
			}


        }

        /// <summary>
        /// Gives the visible value as entered, empty text included, or null when the field is
        /// hidden.
        /// </summary>
        private string AssignNullableString(ValidatableObject<string> data)
        {
            return data.IsVisible == true ? data.Value : null;
        }

        /// <summary>
        /// Null when hidden, null or empty; otherwise int.Parse runs, so "120" gives 120, "abc"
        /// throws FormatException and "3000000000" throws OverflowException because it exceeds
        /// int's range.
        /// </summary>
        private int? AssignNullableStringToInt(ValidatableObject<string> data)
        {
            return data.IsVisible == true && data.Value != null && data.Value != "" ? int.Parse(data.Value) : (int?)null;
        }

        public int CustomerId { get; set; }
        public int CustomerWizardWinLossType { get; set; }
        public string CustomerStatusId { get; set; }
        public string CustomerStatus { get; set; }
        public int CustomerCountryId { get; set; }
        public List<CustomerWinAndLoss> CustomerWinsAndLosses { get; set; }
        public List<CustomerAction> CustomerApplications { get; set; }
        public List<CustomerAction> CustomerActions { get; set; }
        public int? NumberOfTechnicians { get; set; }
        public ExtendedData ExtendedData { get; set; }
        public List<PaintBrand> CustomerPaintBrands { get; set; }
        public List<CustomerPaintLine> CustomerPaintLines { get; set; }
    }

    public class CustomerAction
    {
        public string CustomerDataId { get; set; }
        public int Assigned { get; set; }
    }

    /// <summary>
    /// Id is nullable because the constructor sets null for brands already on the customer and -1
    /// for new ones.
    /// </summary>
    public class PaintBrand
    {
        public int? Id { get; set; }
        public int Action = (int) EntityAction.Created;
        public int PaintBrandId { get; set; }
        public int PaintBrandPercentage { get; set; }
        public PaintManufacturer PaintManufacturer { get; set; }
        public int WizardId = -1;
        public int WizardBatchId = -1;
    }

    public class PaintManufacturer
    {
        public int PaintManufacturerId { get; set; }
    }

    /// <summary>
    /// Id starts at -1 and is replaced by the loaded CustomerPaintLineId for existing lines; Action
    /// has no initializer, so it is 0 until the constructor sets it.
    /// </summary>
    public class CustomerPaintLine
    {
        public int Id = -1;
        public int PaintLineId { get; set; }
        public int WizardId = -1;
        public int WizardBatchId = -1;
        public int? ActivationReasonId { get; set; }
        public string DateActivated { get; set; }
        public PaintBrand PaintBrand { get; set; }
        public int Action { get; set; }
        public int? InActivationReasonId { get; set; }
    }

    /// <summary>
    /// CustomerWinLossId -1, Action Created and WizardId -1 keep their defaults, since the
    /// constructor does not set them.
    /// </summary>
    public class CustomerWinAndLoss
    {
        public int CustomerWinLossId = -1;
        public int WinLossType { get; set; }
        public int Action = (int) EntityAction.Created;
        public int WizardId = -1;
        public string CustomerStatus { get; set; }
        public int WinLossStatusId { get; set; }
        public DateTime WinLossDate { get; set; }
        public int ManufacturerId { get; set; }
        public string ManufacturerDescription { get; set; }
        public int BrandId { get; set; }
        public string BrandDescription { get; set; }
        public int PaintLineId { get; set; }
        public string PaintLineDescription { get; set; }
        public TerritoryManager TerritoryManager { get; set; }
        public List<WinLossReason> WinLossReasons { get; set; }
        public string OtherReasonComment { get; set; }
        public int WinLossSegmentTypeId { get; set; }
    }

    public class TerritoryManager
    {
        public int UserId { get; set; }
    }

    public class WinLossReason
    {
        public int ReasonRecordId = -1;
        public int ReasonId { get; set; }
        public string ReasonDescription { get; set; }
    }

    public class ExtendedData
    {
        public string ValueAddedTaxId { get; set; }
        public int? MonthlyCarsPerShop { get; set; }
        public int? ShopValue { get; set; }
        public int? DistributorSales { get; set; }
        public int? EstimatedYearlyJobberPurchases { get; set; }
        public int? ShopValueToDrarebex { get; set; }
    }

    /// <summary>
    /// Action has no default; the constructor above sets NoAction or Deleted for loaded
    /// relationships and Created for a new distributor.
    /// </summary>
    public class Relationship
    {
        public int CustomerRelationshipId { get; set; }
        public RelationshipCustomer RelationshipCustomer { get; set; }
        public int Action { get; set; }
        public int WizardId = -1;
    }

    public class RelationshipCustomer
    {
        public int CustomerId { get; set; }
    }
}
