/*
 * Checks validation rules and validatable wrappers directly, without the app host. Single rules
 * are tested on blank text, empty picker choices and win/loss dates. `ValidatableObject` must
 * collect a message for each failing rule, and `ValidatablePicker` must validate the item chosen
 * by index.
 */
using System;
using DravaRo.Client.UI;
using DravaRo.Client.Validations;
using DravaRo.Client.Validations.Rules;
using DravaRo.Client.Validations.Rules.Generic;
using Xunit;

namespace DravaRo.Client.Tests
{
    public class ValidationRulesTests
    {
        /// <summary>
        /// A non-empty dropdown item used as the valid choice.
        /// </summary>
        private static readonly DropdownItem Territory = new DropdownItem { ID = 42, Name = "North" };

        /// <summary>
        /// Null, empty and whitespace-only text all count as blank.
        /// </summary>
        [Theory]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("  ", false)]
        [InlineData("Main Street 1", true)]
        public void RequiredTextMustNotBeBlank(string value, bool expected)
        {
            Assert.Equal(expected, new IsNotNullOrEmptyRule<string>().Check(value));
        }

        [Fact]
        public void PickerRulesRefuseNoChoiceAndTheBlankItem()
        {
            // Both picker rules behave the same way: no item and the shared empty item fail, and a
            // real item passes.
            foreach (var rule in new IValidationRule<DropdownItem>[] { new IsDropdownItemSelected<DropdownItem>(), new IsElementSelectedFromCollectionRule() })
            {
                Assert.False(rule.Check(null));
                Assert.False(rule.Check(DropdownItem.EmptyItem));
                Assert.True(rule.Check(Territory));
            }
        }

        [Fact]
        public void WinLossDateMustBeGivenAndComeMoreThanADayAfterTheLastOne()
        {
            var last = new DateTime(2024, 3, 10);

            Assert.False(new NullableDateIsNotEmpty().Check(null));
            Assert.True(new NullableDateIsNotEmpty().Check(last));
            // With no compare date any date passes. One day after the compare date fails and two
            // days after passes.
            Assert.True(new MoreThanOneDayHasPassed { Compare = null }.Check(last));
            Assert.False(new MoreThanOneDayHasPassed { Compare = last }.Check(last.AddDays(1)));
            Assert.True(new MoreThanOneDayHasPassed { Compare = last }.Check(last.AddDays(2)));
        }

        [Fact]
        public void ValidateListsTheMessageOfEachFailingRule()
        {
            var name = new ValidatableObject<string>();
            name.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Enter a name" });
            name.Validations.Add(new IsNotNullOrEmptyRule<string> { ValidationMessage = "Name is required" });

            // Both rules fail on the null value, and their messages appear in the order the rules
            // were added.
            Assert.False(name.Validate());
            Assert.Equal(new[] { "Enter a name", "Name is required" }, name.Errors);

            name.Value = "Body Shop";

            // Once the value is valid, the flag is set and the error list is emptied.
            Assert.True(name.Validate());
            Assert.True(name.IsValid);
            Assert.Empty(name.Errors);
        }

        [Fact]
        public void PickerValidatesTheChoiceMadeByIndex()
        {
            var picker = new ValidatablePicker();
            picker.Items.Add(DropdownItem.EmptyItem);
            picker.Items.Add(Territory);
            picker.Validations.Add(new IsElementSelectedFromCollectionRule { ValidationMessage = "Territory is required" });

            // Index 0 selects the empty item and fails the rule; index 1 selects the territory,
            // which becomes `SelectedItem` as the same object.
            picker.SelectedIndex = 0;
            Assert.False(picker.Validate());

            picker.SelectedIndex = 1;
            Assert.True(picker.Validate());
            Assert.Same(Territory, picker.SelectedItem);
        }
    }
}
