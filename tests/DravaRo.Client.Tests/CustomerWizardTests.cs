/*
 * Fills the new customer wizard with screen commands, then checks what the form shows, where
 * submit leads and whether the form can still be used. The screen field holds the latest screen
 * text, and Set reads it to find controls by label. Each Set, and each assignment from Do, must
 * therefore update it before the next lookup. Fill goes through the required fields in form order
 * and can leave one out to test its validation.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DravaRo.Client.ViewModels;
using DravaRo.Client.Views;
using DravaRo.Host;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>Job 24: the new customer wizard from the main menu, filled in on the screen as a user does.</summary>
	public class CustomerWizardTests : AppTest
	{
		/// <summary>
		/// The last screen text returned; Set depends on it being current.
		/// </summary>
		private string screen;

		/// <summary>Types, picks or toggles the element under the label (a picker by its title).</summary>
		private void Set(string verb, string label, string value = "")
		{
			// Takes the first numbered line whose text is exactly the label, or a picker whose
			// title is the label.
			var element = screen.Split('\n').Select(l => Regex.Match(l.TrimEnd(), @"^\s*(\d+)\. (.*)$"))
				.First(m => m.Success && (m.Groups[2].Value == label || m.Groups[2].Value.StartsWith("picker " + label + ":")));
			// A picker is the control on its own labelled line; other labels have their input
			// numbered on the next line, so 1 is added. Example: '8. City' gives 9, '8. picker
			// State: ...' gives 8.
			var number = int.Parse(element.Groups[1].Value) + (element.Groups[2].Value.StartsWith("picker ") ? 0 : 1);
			screen = Do($"{verb} {number} {value}");
		}

		private void OpenWizard(string id = "10001", string pin = "1234")
		{
			LogIn(id, pin);
			screen = Do("tap New customer");
		}

		/// <summary>Every required field of the first user's form; the name is typed in two goes, and the duplicate check
		/// runs on the first change once all its fields are filled.</summary>
		private void Fill(string name, string skip = null)
		{
			// Drops the rows whose label equals skip, leaving that field empty for the validation
			// tests.
			foreach (var (verb, label, value) in new[]
			{
				("type", "Customer name", name.Split(' ')[0]), ("pick", "Customer type", "Body Shop"), ("pick", "Collision territory", "Chicago South"),
				("type", "Address", "1 Main St"), ("type", "City", "Chicago"), ("pick", "State", "Illinois"), ("type", "Zip", "60601"), ("pick", "Distributor", "Windy City"), ("toggle", "Collision repair", ""), ("toggle", "Regular visits", ""),
				("type", "First name", "Ana"), ("type", "Last name", "Lee"), ("type", "Business phone", "555-0100"),
				("pick", "Manufacturer", "DRAREBEX"), ("pick", "Brand", "DRAREBEX Aqua"), ("pick", "Line", "Aqua Basecoat"), ("type", "Customer name", name)
			}.Where(x => x.Item2 != skip))
				Set(verb, label, value);
		}

		[Fact]
		public void NewCustomerWithATerritorysDistributorIsApprovedAndOpensItsDetails()
		{
			OpenWizard();
			Fill("Lakeshore Paint Pros");
			// Once picked, the distributor's full name is shown in braces.
			Assert.Contains("{Windy City Refinish Jobbers}", screen);
			Set("type", "Number of technicians", "6");

			screen = Do("tap Submit");

			// An approved customer takes the user from the wizard to its details page.
			Assert.IsType<CustomerDetailsPage>(HostPlatform.TopPage);
			Assert.Contains("Lakeshore Paint Pros", screen);
			Assert.Contains("Windy City Refinish Jobbers", screen);
		}

		[Fact]
		public void PossibleDuplicateIsWarnedAboutAndWaitsForApproval()
		{
			OpenWizard();
			Fill("Lakeview Collision Center");
			// The duplicate warning is a dialog that must be dismissed before submitting.
			Assert.Contains("1 potential duplicate customers exist.", screen);
			Do("tap OK");

			screen = Do("tap Submit");

			Assert.Contains("The customer was submitted and waits for approval.", screen);
			// A possible duplicate is sent for approval, and the wizard stays on top.
			Assert.IsType<CustomerWizardPage>(HostPlatform.TopPage);
		}

		[Fact]
		public void SwitchesShowAndHideTheExtendedFieldsByTheServersRules()
		{
			OpenWizard();
			Assert.DoesNotContain("Number of technicians", screen);

			// With collision repair and open account on, these fields show; fleet refinish without
			// collision repair swaps monthly cars for yearly purchases.
			Set("toggle", "Collision repair");
			Set("toggle", "Open account");
			Assert.Contains("Number of technicians", screen);
			Assert.Contains("Monthly cars per shop", screen);
			Assert.Contains("VAT number", screen);
			Assert.DoesNotContain("Est. yearly purchases at distributor", screen);

			Set("toggle", "Fleet refinish");
			Set("toggle", "Collision repair");
			Assert.Contains("Est. yearly purchases at distributor", screen);
			Assert.DoesNotContain("Monthly cars per shop", screen);
		}

		[Theory]
		[InlineData("Zip", "Enter a postal code.", false)]
		[InlineData("Regular visits", "Select at least one action.", false)]
		[InlineData("VAT number", "The VAT number is not valid.", true)]
		[InlineData("offline", "The VAT number is not valid.", true)]
		public void MissingFieldOrInvalidVatIsRefusedWithItsMessage(string field, string message, bool alerted)
		{
			OpenWizard();
			Fill("Lakeshore Paint Pros", field);
			// The VAT cases turn on open account to show the VAT field and type a value that must
			// be refused; the offline case checks this refusal also happens when the device is
			// offline.
			if (field == "VAT number" || field == "offline")
			{
				Set("toggle", "Open account");
				Set("type", "VAT number", field == "offline" ? "DE123" : "12-AB");
			}
			if (field == "offline")
				Do("offline");

			screen = Do("tap Submit");

			Assert.Contains(message, screen);
			// VAT refusals come as a dialog; a missing field only shows its message in the form.
			Assert.Equal(alerted, HostPlatform.Dialogs.Any());
			Assert.IsType<CustomerWizardPage>(HostPlatform.TopPage);
			// Read on the UI thread through Run: after a refused submit the form must be enabled
			// again.
			Assert.True(HostPlatform.Run(() => ((CustomerWizardViewModel)HostPlatform.TopPage.BindingContext).IsFormEnabled));
		}

		[Fact]
		public void CommercialApplicationInUkAndIrelandNeedsACommercialTerritory()
		{
			OpenWizard("10002", "5678");
			// Clears the commercial territory picker, so the window products application has no
			// territory.
			Set("pick", "Commercial territory", "");
			Set("toggle", "Automotive window products");
			Assert.Contains("The selected applications need a commercial territory.", screen);

			Set("toggle", "Automotive window products");
			Assert.DoesNotContain("The selected applications need a commercial territory.", screen);
		}

		[Fact]
		public void LeftAndReopenedFormKeepsItsValuesAndIsNotBusy()
		{
			OpenWizard();
			Set("type", "Customer name", "Lakeshore Paint Pros");
			Do("back");

			// Opening the wizard again from the menu must show the value typed before and no busy
			// marker.
			screen = Do("tap New customer");

			Assert.Contains("entry: Lakeshore Paint Pros", screen);
			Assert.DoesNotContain("(working…)", screen);
		}
	}
}
