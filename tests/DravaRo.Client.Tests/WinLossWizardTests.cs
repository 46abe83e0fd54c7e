/*
 * Drives the win/loss wizard through text commands sent with Do, whose returned screen text and
 * the wizard's view model are then asserted. No parses the numbered screen listing for the first
 * line holding a text, and Pick, Share and the toggles address elements through that number, so
 * they follow the listing's layout rather than fixed positions. Open reaches the wizard from a
 * customer's details, after which tests fill pickers and the paint-lines table, submit, and check
 * which page appears or which validation messages the table reports. Expected messages come from
 * S, so they match the current localization.
 */
using System.Linq;
using System.Text.RegularExpressions;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.ViewModels;
using DravaRo.Host;
using Xunit;

namespace DravaRo.Client.Tests
{
	public class WinLossWizardTests : AppTest
	{
		static string S(string key) => LocalResourcesManager.Instance.GetString(key);

		/// <summary>The number of the first element on the screen whose line holds the text.</summary>
		static int No(string text) => int.Parse(Regex.Match(Do("show").Split('\n').First(l => l.Contains(text)), @"^\s*(\d+)\.").Groups[1].Value);

		/// <summary>
		/// The colon after the label ties the match to the picker's own line before the item is
		/// sent to it.
		/// </summary>
		static void Pick(string picker, string item) => Do($"pick {No("picker " + picker + ":")} {item}");

		/// <summary>Types a brand's share into the entry before its name in the paint-lines table.</summary>
		static void Share(string brand, int percentage) => Do($"type {No(brand + " (") - 1} {percentage}");

		/// <summary>Logs in and opens the wizard from the customer's details, as the toolbar's "+" does.</summary>
		static WinLossWizardViewModel Open(string customer)
		{
			LogIn();
			Do("tap Customer name");
			// Element 2 is typed into once the search is opened, and the matching customer is then
			// tapped by its text.
			Do("type 2 " + customer);
			Do("tap " + customer);
			Do("tap add.png");
			// The as cast gives null when the top page is not the wizard, so a failed navigation
			// surfaces as a null reference in the test.
			return HostPlatform.TopPage.BindingContext as WinLossWizardViewModel;
		}

		[Fact]
		public void ALossIsRecordedAndThePageCloses()
		{
			// Lakeview opens a loss form, while Lincoln Park in other tests opens a win form.
			var vm = Open("Lakeview");
			Assert.False(vm.IsWinForm);
			Pick("Lost to", "Valtura");
			Pick("Brand", "Valtura HS");
			Pick("Line", "HS Base");
			Do("tap +");
			Do("tap DRAREBEX Classic");
			Do("tap Classic Solid");
			// The four shares add up to 100 (40 + 20 + 30 + 10).
			Share("DRAREBEX Aqua", 40);
			Share("Northcoat Pro", 20);
			Share("Valtura HS", 30);
			Share("DRAREBEX Classic", 10);
			Pick("Territory manager", "Maria Lopez");
			Pick("Reason", "Price");
			Pick("Record status", "Competitive");
			Pick("Distributor", "North Branch");
			// The switch is the element right after its "(3001)" label.
			Do($"toggle {No("(3001)") + 1}");

			// Submit returns the next screen, and a recorded loss lands back on customer details.
			var details = Do("tap Submit");

			Assert.StartsWith("== Customer details ==", details);
			Assert.Contains("picker: Competitive", details);
			Assert.Contains("Distributors · North Branch Paint & Body", details);
			Assert.Contains("Paint lines · Aqua Basecoat, Aqua Clear, Pro Base, HS Base, Classic Solid", details);
		}

		[Fact]
		public void BothSegmentsAskWhichOneFirst()
		{
			LogIn();
			Do("tap Customer name");
			Do("type 2 Uptown");
			Do("tap Uptown");

			// A customer with both segments is asked to pick one before the wizard opens.
			Assert.Contains("-- choose: " + S("WinLossSegmentSelection"), Do("tap add.png"));
			Do("tap Commercial");

			var vm = (WinLossWizardViewModel)HostPlatform.TopPage.BindingContext;
			Assert.Equal(2, vm.SelectedSegmentID);
			Assert.Equal("Fleet/LIC", vm.SegmentText);
		}

		[Fact]
		public void AWinFromOneCompetitorPreselectsItsBrandAndLineAndAsksForADrarebexLine()
		{
			var vm = Open("Lincoln Park");

			Assert.True(vm.IsWinForm);
			// The ?. turns an empty picker into a null name, so the comparison fails rather than
			// throwing.
			Assert.Equal(new[] { "Valtura", "Valtura HS", "HS Base" }, new[] { vm.ManufacturersPicker, vm.BrandsPicker, vm.LinesPicker }.Select(p => p.SelectedItem?.Name));
			Assert.Equal(new[] { S("OneDRAREBEXLineMustBeSelected") }, vm.PaintLinesTable.ValidationMessages);
		}

		[Fact]
		public void SubmitWaitsForAnAction()
		{
			var vm = Open("Lincoln Park");
			Do("tap +");
			Do("tap DRAREBEX Aqua");
			Do("tap Aqua Basecoat");
			Share("DRAREBEX Aqua", 50);
			Share("Valtura HS", 50);
			Pick("Territory manager", "Dana Reyes");
			Pick("Reason", "Color match");
			// Each toggle flips the switch listed right after the Conversion label.
			Do($"toggle {No("Conversion") + 1}");

			// With the switch flipped once, submit stays on the wizard and reports that an action
			// is required.
			var page = Do("tap Submit");
			Assert.StartsWith("== Win/Loss ==", page);
			Assert.Contains(S("ActionRequired"), page);

			Do($"toggle {No("Conversion") + 1}");
			Assert.Contains("Customer status · Active", Do("tap Submit"));
		}

		[Fact]
		public void TheTableFollowsTheLostToLine()
		{
			var vm = Open("Lakeview");
			// The same list is read after each pick, so its contents change in place as the
			// lost-to line changes.
			var brands = vm.PaintLinesTable.Brands;
			Pick("Lost to", "Valtura");
			Pick("Brand", "Valtura HS");
			Pick("Line", "HS Base");
			Assert.Contains(brands, b => b.ID == 2491 && b.Enabled.Selected && !b.Enabled.Enabled);

			Pick("Brand", "Valtura Fleet");
			Pick("Line", "Fleet Topcoat");
			Assert.Equal(new[] { 2471, 2481, 2492 }, brands.Select(b => b.ID));

			Pick("Lost to", "Northcoat");
			Pick("Brand", "Northcoat Pro");
			Pick("Line", "Pro Clear");
			Assert.Equal(new[] { 2471, 2481 }, brands.Select(b => b.ID));
			Assert.Equal(new[] { "Pro Base", "Pro Clear" }, brands[1].Lines.Select(l => l.Name));
			Assert.False(brands[1].Enabled.Enabled);
		}

		[Fact]
		public void PaintLinesTableRules()
		{
			var table = Open("Lakeview").PaintLinesTable;
			var pro = table.Brands.Single(b => b.ID == 2481);
			// Each call copies the messages into a new array through HostPlatform.Run, so each
			// assertion compares a snapshot.
			string[] Messages() => HostPlatform.Run(() => table.ValidationMessages.ToArray());
			Assert.Empty(Messages());

			Share("Northcoat Pro", 3);
			// A share of 3 breaks the 100 total and flags that brand's percentage.
			Assert.Equal(new[] { S("TheBrandPercentageTotalMustEqual"), S("PercentMustBeNumberAnd") + "\n\t- Northcoat Pro (Northcoat)\n" }, Messages());

			// Its last line off turns the brand off: no share, lines locked, and a loss leaves no competitor line.
			Do($"toggle {No("Pro Base") + 1}");
			Assert.Equal((false, 0, false), (pro.Enabled.Selected, pro.Percentage, pro.Lines[0].Enabled.Enabled));
			Assert.Equal(new[] { S("TheBrandPercentageTotalMustEqual"), S("OneNonDRAREBEXLineMustBeSelected") }, Messages());

			// Back on, its lines unlock but stay off.
			Do($"toggle {No("Northcoat Pro (") + 1}");
			Assert.True(pro.Lines[0].Enabled.Enabled);
			Assert.Equal(new[] { S("TheBrandPercentageTotalMustEqual"), S("PleaseSelectABrandLine") + "\n\t- Northcoat Pro (Northcoat)\n",
				S("PercentMustBeNumberAnd") + "\n\t- Northcoat Pro (Northcoat)\n", S("OneNonDRAREBEXLineMustBeSelected") }, Messages());

			Do($"toggle {No("Northcoat Pro (") + 1}");
			Do($"toggle {No("DRAREBEX Aqua (") + 1}");
			// With Northcoat Pro and DRAREBEX Aqua both off, the table reports that no brand is
			// selected.
			Assert.Equal(new[] { S("TheBrandPercentageTotalMustEqual"), S("PleaseSelectABrand"), S("OneNonDRAREBEXLineMustBeSelected") }, Messages());
		}
	}
}
