// Stand-in for the renderers' screen: a plain text picture of the page on top (with its list and table rows
// made through the page's own templates and cells) and of any open alert, and the commands on stdin that a
// user's touches and keys become, sent through the same calls a renderer makes; and the device's network and
// position, switched by commands too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DravaRo.Host
{
	public static class Screen
	{
		sealed class Item
		{
			public string Name;
			public bool InDialog;
			public Action Tap, Toggle;
			public Action<string> Type, Pick;
		}

		static List<Item> items = new List<Item>();
		static List<string> lines;

		public static void RunConsole()
		{
			Console.WriteLine(Show());
			while (true)
			{
				Console.Write("> ");
				var line = Console.ReadLine();
				var output = line == null ? Command("quit") : Command(line.Trim());
				if (output == null)
					return;
				Console.WriteLine(output);
			}
		}

		/// <summary>The screen once the app is idle.</summary>
		public static string Show() => HostPlatform.Run(Render);

		/// <summary>Runs one command line; returns the screen after it, an error, or null for quit.</summary>
		public static string Command(string line)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return Show();
			string rest(int n) => string.Join(" ", words.Skip(n));
			try
			{
				switch (words[0].ToLowerInvariant())
				{
					case "tap": Do(Find(rest(1)), i => i.Tap); break;
					case "type": Do(Find(words[1], true), i => i.Type == null ? null : () => i.Type(rest(2))); break;
					case "pick": Do(Find(words[1], true), i => i.Pick == null ? null : () => i.Pick(rest(2))); break;
					case "toggle": Do(Find(words[1], true), i => i.Toggle); break;
					case "back": HostPlatform.Run(Back); break;
					case "menu": HostPlatform.Run(Menu); break;
					case "offline": HostPlatform.Run(() => CrossConnectivity.Current.SetConnected(false)); break;
					case "online": HostPlatform.Run(() => CrossConnectivity.Current.SetConnected(true)); break;
					case "location":
						CrossGeolocator.Current.Position = new Position { Latitude = double.Parse(words[1], CultureInfo.InvariantCulture), Longitude = double.Parse(words[2], CultureInfo.InvariantCulture) };
						break;
					case "sleep": HostPlatform.Run(() => Application.Current.SendSleep()); break;
					case "resume": HostPlatform.Run(() => Application.Current.SendResume()); break;
					case "show": break;
					case "quit":
						HostPlatform.Run(() => Application.Current.SendSleep());
						return null;
					default:
						return "? commands: tap N|TEXT, type N TEXT, pick N ITEM, toggle N, back, menu, offline, online, location LAT LNG, sleep, resume, show, quit";
				}
			}
			catch (Exception e) when (e is ScreenException || e is FormatException || e is IndexOutOfRangeException)
			{
				return "? " + e.Message;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("The app threw: " + e);
			}
			return Show();
		}

		sealed class ScreenException : Exception
		{
			public ScreenException(string message) : base(message) { }
		}

		/// <summary>An element of the screen now (as last printed, unless the app changed it since), by its number or
		/// (tap) by its text.</summary>
		static Item Find(string key, bool numberOnly = false)
		{
			Show();
			if (int.TryParse(key, out int n))
			{
				if (n < 1 || n > items.Count)
					throw new ScreenException("no element " + n);
				return items[n - 1];
			}
			if (numberOnly)
				throw new ScreenException("give the element's number");
			var tappable = items.Where(i => i.Tap != null && (i.InDialog || HostPlatform.Dialogs.Count == 0)).ToList();
			return tappable.FirstOrDefault(i => string.Equals(i.Name, key, StringComparison.OrdinalIgnoreCase))
				?? tappable.FirstOrDefault(i => i.Name.IndexOf(key, StringComparison.OrdinalIgnoreCase) >= 0)
				?? throw new ScreenException("nothing to tap named " + key);
		}

		static void Do(Item item, Func<Item, Action> action)
		{
			if (HostPlatform.Dialogs.Count > 0 && !item.InDialog)
				throw new ScreenException("answer the dialog first (or back)");
			var act = action(item) ?? throw new ScreenException("that element does not take this command");
			HostPlatform.Run(act);
		}

		static void Back()
		{
			if (HostPlatform.Dialogs.Count > 0)
			{
				HostPlatform.Answer(null);
				return;
			}
			var modals = Application.Current.MainPage.Navigation.ModalStack;
			if (modals.Count > 0)
			{
				if (!modals[modals.Count - 1].SendBackButtonPressed())
					Application.Current.MainPage.Navigation.PopModalAsync();
			}
			else if (Application.Current.MainPage is FlyoutPage f && f.IsPresented)
				f.IsPresented = false;
			else if (!Application.Current.MainPage.SendBackButtonPressed())
				Console.WriteLine("(back on the first page: a phone would leave the app)");
		}

		static void Menu()
		{
			if (Application.Current.MainPage.Navigation.ModalStack.Count == 0 && Application.Current.MainPage is FlyoutPage f)
				f.IsPresented = true;
			else
				Console.WriteLine("(no side menu here)");
		}

		static string Render()
		{
			items = new List<Item>();
			lines = new List<string>();
			var page = HostPlatform.TopPage;
			if (page == null)
				return "(no page)";
			lines.Add("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==" + (page.IsBusy ? " (busy)" : ""));
			for (Element e = page; e != null; e = e.Parent)
				if (e is Page p)
					foreach (var t in p.ToolbarItems)
					{
						var name = string.IsNullOrEmpty(t.Text) ? (t.IconImageSource as FileImageSource)?.File ?? "" : t.Text;
						Add("", "toolbar [" + name + "]" + Off(t.IsEnabled), new Item { Name = name, Tap = t.IsEnabled ? ((IMenuItemController)t).Activate : (Action)null });
					}
			Walk(((IElementController)page).LogicalChildren, "", null);
			foreach (var d in HostPlatform.Dialogs)
			{
				lines.Add("-- " + (d.Message == null ? "choose: " : "alert: ") + d.Title + " --");
				if (!string.IsNullOrEmpty(d.Message))
					lines.Add(d.Message);
				foreach (var b in d.Buttons)
				{
					var answer = b;
					Add("", "[" + b + "]", new Item { Name = b, InDialog = d == HostPlatform.Dialogs.Last(), Tap = () => HostPlatform.Answer(answer) });
				}
			}
			return string.Join(Environment.NewLine, lines);
		}

		static int Add(string indent, string text, Item item)
		{
			if (item == null)
			{
				lines.Add(indent + "     " + text);
				return lines.Count - 1;
			}
			items.Add(item);
			lines.Add(string.Format("{0}{1,3}. {2}", indent, items.Count, text));
			return lines.Count - 1;
		}

		static string Off(bool enabled) => enabled ? "" : " (off)";

		static string Input(string kind, string name) => kind + (string.IsNullOrEmpty(name) ? "" : " " + name) + ": ";

		/// <summary>The tap gesture of the view or of the nearest view around it, as a touch reaches it.</summary>
		static Action TapOf(View view)
		{
			for (var v = view; v != null; v = v.Parent as View)
			{
				var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
				if (tap != null)
				{
					var target = v;
					return () => tap.SendTapped(target);
				}
			}
			return null;
		}

		/// <summary>Prints each visible element; inside a row (rowTexts given) plain labels go into the row's line.</summary>
		static void Walk(IEnumerable<Element> elements, string indent, List<string> rowTexts)
		{
			foreach (var element in elements)
			{
				if (element is VisualElement v && !v.IsVisible)
					continue;
				var view = element as View;
				var tap = view == null ? null : TapOf(view);
				var off = element is VisualElement ve ? Off(ve.IsEnabled) : "";
				switch (element)
				{
					case Label label:
						var text = label.FormattedText?.ToString() ?? label.Text;
						if (string.IsNullOrEmpty(text))
							break;
						if (rowTexts != null && tap == null)
							rowTexts.Add(text);
						else
							Add(indent, text + (tap == null ? "" : " ›"), new Item { Name = text, Tap = tap });
						break;
					case Button button:
						Add(indent, "[" + button.Text + "]" + off, new Item { Name = button.Text ?? "", Tap = button.IsEnabled ? ((IButtonController)button).SendClicked : (Action)null });
						break;
					case SearchBar search:
						// The whole text arrives in one change followed at once by a search press;
						// on a phone, the search bar changes Text per key and searches only when
						// its search button is pressed.
						Add(indent, Input("search", search.Placeholder) + search.Text + off, new Item { Name = search.Placeholder ?? "", Type = s => { search.Text = s; search.OnSearchButtonPressed(); } });
						break;
					case Entry entry:
						var shown = entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text;
						// The whole text lands in one Text change followed at once by Completed;
						// on a phone, the keyboard changes Text per key and Entry raises Completed
						// only on the return key.
						Add(indent, Input("entry", entry.Placeholder) + shown + off, new Item { Name = entry.Placeholder ?? "", Type = s => { entry.Text = s; entry.SendCompleted(); } });
						break;
					case Editor editor:
						// One whole-text change, then Completed at once; on a phone, an Editor
						// changes Text per key and raises Completed only when editing ends.
						Add(indent, Input("editor", editor.Placeholder) + editor.Text + off, new Item { Name = editor.Placeholder ?? "", Type = s => { editor.Text = s; editor.SendCompleted(); } });
						break;
					case Switch sw:
						Action flip = () => sw.IsToggled = !sw.IsToggled;
						Add(indent, "switch: " + (sw.IsToggled ? "on" : "off") + off, new Item { Name = "switch", Toggle = flip, Tap = flip });
						break;
					case Picker picker:
						var choices = picker.Items.Count <= 10 ? string.Join(" | ", picker.Items) : string.Join(" | ", picker.Items.Take(10)) + " | …";
						Add(indent, Input("picker", picker.Title) + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "") + off + "   {" + choices + "}", new Item { Name = picker.Title ?? "", Pick = s => picker.SelectedIndex = Choice(picker.Items, s) });
						break;
					case DatePicker date:
						Add(indent, "date: " + date.Date.ToString("yyyy-MM-dd") + off, new Item { Name = "date", Type = s => date.Date = DateTime.Parse(s, CultureInfo.InvariantCulture) });
						break;
					case TimePicker time:
						Add(indent, "time: " + time.Time.ToString(@"hh\:mm") + off, new Item { Name = "time", Type = s => time.Time = TimeSpan.Parse(s, CultureInfo.InvariantCulture) });
						break;
					case Image image when tap != null:
						Add(indent, "image " + image.Source + " ›", new Item { Name = image.Source?.ToString() ?? "", Tap = tap });
						break;
					case ActivityIndicator busy when busy.IsRunning:
						Add(indent, "(working…)", null);
						break;
					case Xamarin.Forms.GoogleMaps.Map map:
						var region = map.VisibleRegion;
						Add(indent, "map" + (region == null ? "" : string.Format(CultureInfo.InvariantCulture, " around {0:0.####},{1:0.####}, {2:0.#} km", region.Center.Latitude, region.Center.Longitude, region.Radius.Meters / 1000)), null);
						// A tap here goes straight to the info window's click; on a phone, tapping
						// a pin first selects it and opens its info window, and a second tap on
						// that window gives the click.
						foreach (var pin in map.Pins.ToList())
							Add(indent, "pin " + pin.Label + (string.IsNullOrEmpty(pin.Address) ? "" : " · " + pin.Address) + (pin.Icon == null ? "" : " (" + pin.Icon.Id + ")"),
								new Item { Name = pin.Label ?? "", Tap = () => map.SendInfoWindowClicked(pin) });
						break;
					case ListView list:
						RenderList(list, indent);
						break;
					case TableView table:
						RenderTable(table, indent);
						break;
					default:
						Walk(((IElementController)element).LogicalChildren, indent, rowTexts);
						break;
				}
			}
		}

		static int Choice(IList<string> choices, string wanted)
		{
			var index = choices.IndexOf(choices.FirstOrDefault(c => string.Equals(c, wanted, StringComparison.OrdinalIgnoreCase)));
			if (index < 0)
				index = choices.IndexOf(choices.FirstOrDefault(c => c.IndexOf(wanted, StringComparison.OrdinalIgnoreCase) >= 0));
			if (index < 0)
				throw new ScreenException("no choice " + wanted);
			return index;
		}

		static void RenderList(ListView list, string indent)
		{
			var controller = (IListViewController)list;
			if (controller.HeaderElement != null)
				Walk(new[] { controller.HeaderElement }, indent, null);
			var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
			if (list.IsGroupingEnabled)
			{
				for (int g = 0; g < rows.Count; g++)
				{
					var group = rows.GetGroup(g);
					Row(group.HeaderContent, indent, null, "# ");
					for (int i = 0; i < group.Count; i++)
					{
						int gi = g, ii = i;
						var cell = group[i];
						Row(cell, indent, () => controller.NotifyRowTapped(gi, ii, cell), "› ");
					}
				}
			}
			else
			{
				for (int i = 0; i < rows.Count; i++)
				{
					int ii = i;
					var cell = rows[i];
					Row(cell, indent, () => controller.NotifyRowTapped(ii, cell), "› ");
				}
			}
			if (controller.FooterElement != null)
				Walk(new[] { controller.FooterElement }, indent, null);
		}

		static void RenderTable(TableView table, string indent)
		{
			var model = ((ITableViewController)table).Model;
			for (int s = 0; s < model.GetSectionCount(); s++)
			{
				var title = model.GetSectionTitle(s);
				if (!string.IsNullOrEmpty(title))
					Add(indent, "# " + title, null);
				for (int r = 0; r < model.GetRowCount(s); r++)
				{
					int ss = s, rr = r;
					Row(model.GetCell(s, r), indent, () => model.RowSelected(ss, rr), "› ");
				}
			}
		}

		/// <summary>A row of a list or table: one numbered line with the cell's texts, then the controls inside it.</summary>
		static void Row(Cell cell, string indent, Action tap, string mark)
		{
			if (cell == null)
				return;
			var item = tap == null ? null : new Item { Tap = cell.IsEnabled ? tap : null };
			var at = Add(indent, "", item);
			var texts = new List<string>();
			switch (cell)
			{
				case TextCell text:
					texts.Add(text.Text);
					texts.Add(text.Detail);
					break;
				case SwitchCell sw:
					texts.Add(sw.Text + ": " + (sw.On ? "on" : "off"));
					if (item != null)
						item.Toggle = () => sw.On = !sw.On;
					break;
				case EntryCell entry:
					texts.Add(entry.Label + ": " + entry.Text);
					if (item != null)
						item.Type = s => { entry.Text = s; entry.SendCompleted(); };
					break;
				case ViewCell viewCell when viewCell.View != null:
					Walk(new[] { viewCell.View }, indent + "     ", texts);
					break;
			}
			var line = string.Join(" · ", texts.Where(t => !string.IsNullOrEmpty(t)));
			if (item != null)
				item.Name = line;
			lines[at] += mark + line + Off(cell.IsEnabled);
		}
	}
}
