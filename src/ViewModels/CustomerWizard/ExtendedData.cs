/*
 * Fills the segment and action switches and the seven extended fields from a wizard data response,
 * then decides which fields are visible. Populate maps each server component to the property of
 * this class whose name equals the component's name, copies its value and visibility, and keeps
 * the components that carry rule groups. GenerateDataDependencyList snapshots the selected switch
 * ids and EvaluateExtendedComponents reruns every kept rule against that snapshot, so after a
 * switch changes both must run, in that order, for visibility to follow.
 */
using System.Collections.Generic;
using System.Linq;
using MvvmHelpers;
using DravaRo.Client.Helpers.DependencyRules;
using DravaRo.Client.Models.Responses.CustomerWizard;
using DravaRo.Client.UI;
using DravaRo.Client.Validations;

namespace DravaRo.Client.ViewModels.CustomerWizard
{
    /// <summary>
    /// View Model to manage data/payload for the wizards' segment and action switches and extended
    /// fields. A field is shown when the server sends it visible, or, when it carries dependency
    /// rules, while the selected switches meet them.
    /// </summary>
    public class ExtendedData : ObservableObject
    {
        /// <summary>
        /// Components from the last Populate whose rules decide their field's visibility; emptied
        /// at each Populate.
        /// </summary>
        private readonly List<CustomerExtendedDataValue> ruledComponents = new List<CustomerExtendedDataValue>();
        /// <summary>
        /// Maps a component id to the field it fills, so each rule result lands on the right field.
        /// </summary>
        private readonly Dictionary<long, ValidatableObject<string>> componentFields = new Dictionary<long, ValidatableObject<string>>();
        /// <summary>
        /// The snapshot EvaluateExtendedComponents reads; only GenerateDataDependencyList rebuilds
        /// it, so a switch change goes unseen until that runs.
        /// </summary>
        private Dictionary<string, List<string>> dataDependencyList = new Dictionary<string, List<string>>();

        public ObservableRangeCollection<SwitchItem> SegmentSwitches { get; } = new ObservableRangeCollection<SwitchItem>();

        public ObservableRangeCollection<SwitchItem> ActionSwitches { get; } = new ObservableRangeCollection<SwitchItem>();

        /// <summary>
        /// Fields start hidden; a field that no component of a later response names keeps its
        /// earlier value and visibility.
        /// </summary>
        public ValidatableObject<string> NumberOfTechnicians { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> ValueAddedTaxID { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> MonthlyCarsPerShop { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> ShopValue { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> DistributorEstimatedYearlySales { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> EstimatedYearlyPurchasesAtDistributor { get; } = new ValidatableObject<string> { IsVisible = false };

        public ValidatableObject<string> ShopValueToDRAREBEX { get; } = new ValidatableObject<string> { IsVisible = false };

        public void Populate(CustomerWizardDataResponse response)
        {
            Populate(response.Segments, response.Actions, response.ExtendedDataComponents);
        }

        public void Populate(CustomerWinLossWizardDataResponse response)
        {
            Populate(response.Segments, response.Actions, response.ExtendedDataComponents);
        }

        /// <summary>
        /// The selected switch ids, as text, under "Segments" and "Actions": the data the
        /// dependency rules are evaluated against.
        /// </summary>
        public void GenerateDataDependencyList()
        {
            dataDependencyList = new Dictionary<string, List<string>>
            {
                { "Segments", SegmentSwitches.Where(x => x.Selected).Select(x => x.ID.ToString()).ToList() },
                { "Actions", ActionSwitches.Where(x => x.Selected).Select(x => x.ID.ToString()).ToList() }
            };
        }

        public void EvaluateExtendedComponents()
        {
            foreach (var component in ruledComponents)
            {
                // The rule result replaces the server's VisibleForCustomer flag for this field.
                var evaluator = new DataDependencyRuleEvaluator { RuleSetGroups = component.DataDependencyRule.RuleSetGroups };
                componentFields[component.ComponentId].IsVisible = evaluator.Evaluate(dataDependencyList, RuleTypes.Visibility);
            }
        }

        public bool Validate()
        {
            var fields = new[] { NumberOfTechnicians, ValueAddedTaxID, MonthlyCarsPerShop, ShopValue, DistributorEstimatedYearlySales, EstimatedYearlyPurchasesAtDistributor, ShopValueToDRAREBEX };
            // ToList makes every field validate, hidden ones too, so each shows its messages
            // before All checks the results.
            return fields.Select(x => x.Validate()).ToList().All(x => x);
        }

        private void Populate(IEnumerable<Action> segments, IEnumerable<Action> actions, ExtendedDataComponents components)
        {
            SegmentSwitches.ReplaceRange(segments.Select(ToSwitch));
            ActionSwitches.ReplaceRange(actions.Select(ToSwitch));

            ruledComponents.Clear();
            componentFields.Clear();
            foreach (var value in components.CustomerExtendedDataValue)
            {
                // A value whose id has no entry in CustExtendedDataComponent gets a null name and
                // is skipped.
                var name = components.CustExtendedDataComponent.FirstOrDefault(x => x.ComponentId == value.ComponentId)?.ComponentName;
                // Components the wizards don't ask for, such as the shop types, are left out.
                var field = name == null ? null : GetType().GetProperty(name)?.GetValue(this) as ValidatableObject<string>;
                // A name matches only a public property of this class of type
                // ValidatableObject<string>; for example "ShopValue" fills ShopValue.
                if (field == null)
                {
                    continue;
                }

                componentFields[value.ComponentId] = field;
                field.Value = value.Value;
                // Only a flag of exactly 1 shows the field; rules, if any, overwrite this below.
                field.IsVisible = value.VisibleForCustomer == 1;
                // A rule counts only with at least one rule set group; a null rule or null groups
                // count as none.
                if (value.DataDependencyRule?.RuleSetGroups?.Any() == true)
                {
                    ruledComponents.Add(value);
                }
            }

            // Runs after all switches and fields are set, so the first evaluation uses the
            // response's own selections.
            GenerateDataDependencyList();
            EvaluateExtendedComponents();
        }

        private static SwitchItem ToSwitch(Action item)
        {
            // A missing Selected means off and a missing Enabled means on; every switch starts
            // visible.
            return new SwitchItem
            {
                ID = item.Id,
                Name = item.Name,
                Selected = item.Selected ?? false,
                Enabled = item.Enabled ?? true,
                IsVisible = true
            };
        }
    }
}
