using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Stubs.Phone;
using Xamarin.Forms;

namespace FieldHost
{
	/// <summary>
	/// The phone's screen as text: prints the page on top (and a popup over it), and carries out
	/// what a user does on it: type into an entry, tap a button, toolbar item, tab, list row or
	/// tapped element, press back.
	/// </summary>
	public class Screen
	{
		readonly TimeSpan _settle;

		public Screen(TimeSpan settle)
		{
			_settle = settle;
		}

		public string Execute(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2);
			var argument = parts.Length > 1 ? parts[1] : "";
			var opened = PhoneOpenedUris.All.Count;
			string error = null;
			switch (parts[0])
			{
				case "":
				case "show":
					break;
				case "type":
					// The text keeps its trailing spaces (a text of spaces only is typed as such).
					argument = line.TrimStart().Split(new[] { ' ' }, 2).ElementAtOrDefault(1) ?? "";
					// The field is the longest start of the argument that names an entry.
					var words = argument.Split(' ');
					var count = Enumerable.Range(1, words.Length).Reverse().FirstOrDefault(n => Find(string.Join(" ", words.Take(n))) != null);
					error = Type(string.Join(" ", words.Take(Math.Max(count, 1))), string.Join(" ", words.Skip(Math.Max(count, 1))));
					break;
				case "tap":
					error = Tap(argument);
					break;
				case "back":
					Back();
					break;
				case "pull":
					error = Pull();
					break;
				case "hold":
					error = Hold(argument);
					break;
				case "draw":
					error = Draw();
					break;
				case "link":
					// As FieldMainActivity.HandleIntent hands an app link to the app.
					Field.App.AppLinkURL = argument;
					if (Application.Current is Field.App app && app.IsAppInForeground)
						app.AppLinkHandler(null);
					break;
				case "push":
					// A push notification the user opens: its data as key=value pairs, handed to the
					// app as the phone's notification service hands it over.
					Common.Models.PushNotifications.Deliver(argument.Split(' ', StringSplitOptions.RemoveEmptyEntries)
						.Select(pair => pair.Split(new[] { '=' }, 2)).ToDictionary(pair => pair[0], pair => pair.ElementAtOrDefault(1) ?? ""));
					break;
				case "offline":
					Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.None);
					break;
				case "online":
					// "online cellular": the Internet over the mobile network only, no WiFi.
					Xamarin.Essentials.Connectivity.SetNetworkAccess(Xamarin.Essentials.NetworkAccess.Internet,
						argument == "cellular" ? Xamarin.Essentials.ConnectionProfile.Cellular : Xamarin.Essentials.ConnectionProfile.WiFi);
					break;
				case "sleep":
					// The phone's app switch: the app goes to the background, and comes back with resume.
					Application.Current.SendSleep();
					break;
				case "resume":
					Application.Current.SendResume();
					break;
				case "pick":
					// The file the user picks in the photo library or document picker, next time it opens.
					HostPhotoUtil.PickedFiles.Enqueue(argument);
					break;
				default:
					error = "unknown command: " + parts[0];
					break;
			}
			Settle();
			// What the command handed to another app (mail, dialer, browser) shows under the page.
			var handed = string.Concat(PhoneOpenedUris.All.Skip(opened).Select(uri => "\n-- opened " + uri));
			return (error == null ? "" : "! " + error + "\n") + Show() + handed;
		}

		/// <summary>
		/// Runs the app until it has been quiet for the settle period with no request to a server
		/// under way, as a user waits for a page that loads.
		/// </summary>
		public void Settle()
		{
			PhoneMainThread.RunUntilIdle(_settle);
			while (ServerRequests.Active > 0 && PhoneMainThread.RunUntil(() => ServerRequests.Active == 0, TimeSpan.FromSeconds(30)))
				PhoneMainThread.RunUntilIdle(_settle);
		}

		/// <summary>
		/// The page on top: its title, tabs and toolbar, then each label, entry, button and list row
		/// it shows; a popup follows the page it covers.
		/// </summary>
		public string Show()
		{
			var text = new StringBuilder();
			var page = PhoneScreen.TopPage;
			if (page == null)
				return "(no page)";
			text.AppendLine("== " + (page.Title ?? page.GetType().Name));
			if (Tabs(page) is TabbedPage tabs)
			{
				text.AppendLine("tabs: " + string.Join(" ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
				var badges = tabs.Children.Where(t => Common.Controls.ExtendedTabbedPage.GetBadge(t) != null).Select(t => t.Title + ": " + Common.Controls.ExtendedTabbedPage.GetBadge(t)).ToList();
				if (badges.Count > 0)
					text.AppendLine("badges: " + string.Join(", ", badges));
			}
			foreach (var item in ToolbarItems(page))
				text.AppendLine("toolbar: " + ToolbarText(item) + (item.IsEnabled ? "" : " (off)"));
			Print(page, text);
			if (page is Common.Views.ARPageBase ar)
				Print3D(ar.ViewModel.FreeModelData, ar.ViewModel.FreeModelData?.Nodes, ar.ViewModel.ElementFilter?.FilterID ?? 0, text);
			foreach (var popup in PopupNavigation.Instance.PopupStack)
			{
				text.AppendLine("-- popup " + (popup.Title ?? popup.GetType().Name));
				Print(popup, text);
			}
			Alerts.Print(text);
			if (_heldActions != null)
				text.AppendLine("-- actions: " + string.Join(" | ", _heldActions.Select(a => a.Text)));
			if (Application.Current is Field.App app && !app.IsAppInForeground)
				text.AppendLine("-- the app is in the background");
			// Local notifications due, as the phone's notification shade shows them.
			lock (Common.Models.Notification.Scheduled)
				foreach (var notification in Common.Models.Notification.Scheduled.Values.Where(n => n.DueTime <= DateTime.Now))
					text.AppendLine("-- notification " + notification.Title + ": " + notification.Message);
			return text.ToString().TrimEnd();
		}

		/// <summary>
		/// What the drawing shows, as the tile engine would draw it: the drawing, its rooms, links
		/// and markups, and the pins and signs (registrations) placed on it, at their map positions.
		/// </summary>
		static void PrintDrawing(Field.Controls.DrawingTileMapView drawing, StringBuilder text)
		{
			string At(Calbedex.Shared.Geometry2D.Double2 p) => string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##})", p.X, p.Y);
			text.AppendLine("drawing: " + (drawing.Selection?.Drawing?.Name ?? drawing.Selection?.Level?.Name ?? "map"));
			foreach (var room in drawing.Rooms ?? new List<Field.Models.RoomDrawingPolygon>())
				text.AppendLine("room: " + (room.Room?.DisplayName ?? room.Room?.Name));
			foreach (var link in drawing.DrawingLinks ?? new List<Field.Service.APP_DrawingLink>())
				text.AppendLine("link: " + (link.Name ?? link.DrawingName) + " " + At(new Calbedex.Shared.Geometry2D.Double2(link.U, link.V)));
			foreach (var markup in drawing.DrawingMarkups ?? new List<Field.Service.APP_DrawingMarkup>())
				text.AppendLine("markup: " + markup.ShapeType + (string.IsNullOrEmpty(markup.Label) ? "" : " " + markup.Label));
			foreach (var element in drawing.OverlayElements)
			{
				if (element is Common.Overlay.TextSignOverlayElement signs)
					foreach (var sign in signs.Signs)
						text.AppendLine("sign: " + sign.Text + " " + At(sign.Position));
				else if (element is Common.Overlay.BitmapOverlayElement bitmaps)
					foreach (var bitmap in bitmaps.Bitmaps)
						text.AppendLine("pin: " + bitmap.ID + " " + At(bitmap.Position));
			}
		}

		/// <summary>
		/// What the 3D view (or the AR view) shows, as the engine would draw it: the view filter
		/// applied and the model's elements shown.
		/// </summary>
		static void Print3D(Common.BimEngine.Loader.LoadedModelData model, IEnumerable<BimServer.Rendering.SlimNode> shown, int filterID, StringBuilder text)
		{
			var filter = model?.Filters?.FirstOrDefault(f => f.ID == filterID && filterID > 0);
			if (filter != null)
				text.AppendLine("filter: " + filter.Name);
			foreach (var node in shown ?? new List<BimServer.Rendering.SlimNode>())
				text.AppendLine("element: " + node.Name);
		}

		/// <summary>
		/// A tap on an element the 3D view (or the AR view) shows: "element <name>". Null when the
		/// text is no such tap ("" when tapped).
		/// </summary>
		static string Tap3D(string text)
		{
			if (!text.StartsWith("element ", StringComparison.OrdinalIgnoreCase) || Alerts.Any)
				return null;
			var name = text.Substring("element ".Length).Trim();
			var ar = PhoneScreen.TopPage as Common.Views.ARPageBase;
			var threeD = ar != null ? null : All(Surface).OfType<Common.Controls.ThreeDView>().FirstOrDefault(IsShown);
			var nodes = ar != null ? ar.ViewModel.FreeModelData?.Nodes : threeD?.engine.VisibleNodes;
			var node = nodes?.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase));
			if (node == null)
				return ar == null && threeD == null ? null : "no element shown: " + name;
			if (ar != null)
				ar.TapElement(node.ElementID);
			else
				threeD.TapElement(node.ElementID, new Point(Math.Max(0, threeD.Width) / 2, Math.Max(0, threeD.Height) / 2));
			return "";
		}

		static IEnumerable<ToolbarItem> ToolbarItems(Page page)
		{
			for (Element e = page; e is Page p; e = e.Parent)
				foreach (var item in p.ToolbarItems)
					yield return item;
		}

		/// <summary>
		/// A toolbar item's text or, for one that shows only an icon, the icon's name ("Plus.png" reads "Plus").
		/// </summary>
		static string ToolbarText(ToolbarItem item) =>
			!string.IsNullOrEmpty(item.Text) ? item.Text
				: item.IconImageSource is FileImageSource file ? System.IO.Path.GetFileNameWithoutExtension(file.File) : item.Text;

		static TabbedPage Tabs(Element page)
		{
			while (page != null && !(page is TabbedPage))
				page = page.Parent;
			return (TabbedPage)page;
		}

		static Page Surface => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? PhoneScreen.TopPage;

		static void Print(Element element, StringBuilder text)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			switch (element)
			{
				case Field.Controls.DrawingTileMapView drawing:
					PrintDrawing(drawing, text);
					return;
				case Common.Controls.ThreeDView threeD:
					Print(threeD.Content, text);
					Print3D(threeD.engine.Model, threeD.engine.VisibleNodes, threeD.engine.FilterID, text);
					return;
				case Field.Controls.CompletionDonutChart donut:
					// The ring as drawn: the share it fills (none when nothing is planned).
					text.AppendLine("donut: " + (double.IsNaN(donut.Fraction) ? "-" : Math.Round(donut.Fraction * 100) + "%"));
					return;
				case Label label:
					var value = label.FormattedText?.ToString() ?? label.Text;
					if (!string.IsNullOrWhiteSpace(value))
						text.AppendLine(value.Trim());
					return;
				case Entry entry:
					text.AppendLine($"entry [{entry.Placeholder}]: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "***" : entry.Text)}");
					return;
				case Editor editor:
					text.AppendLine($"entry [{editor.Placeholder}]: {editor.Text}");
					return;
				case SearchBar search:
					text.AppendLine($"search [{search.Placeholder}]: {search.Text}");
					return;
				case Button button:
					if (!string.IsNullOrWhiteSpace(button.Text))
						text.AppendLine("button: " + button.Text + (button.IsEnabled ? "" : " (off)"));
					return;
				case Switch toggle:
					text.AppendLine("switch: " + (toggle.IsToggled ? "on" : "off"));
					return;
				case Picker picker:
					text.AppendLine($"picker [{picker.Title}]: {(picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "")}");
					return;
				case ListView list:
					if (list.Header is View listHeader && !((IElementController)list).LogicalChildren.Contains(listHeader))
						Print(listHeader, text);
					foreach (var row in Rows(list))
						text.AppendLine("row: " + row.Text);
					if (list.Footer is View listFooter)
						Print(listFooter, text);
					return;
				case TableView table:
					foreach (var section in table.Root)
						foreach (var cell in section)
							text.AppendLine("row: " + CellText(cell));
					return;
				case Syncfusion.SfPdfViewer.XForms.SfPdfViewer viewer:
					// The form fields of the document shown, as the viewer lets a user fill them in.
					foreach (var field in PdfTextFields(viewer))
						text.AppendLine($"pdf field [{field.Name}]: {field.Text}");
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Print(child, text);
		}

		class Row
		{
			public string Text;
			public object Item;
			public int Group;
			public int Index;
			public Cell Cell;
		}

		static IEnumerable<Row> Rows(ListView list)
		{
			var source = list.ItemsSource;
			if (source == null)
				yield break;
			var groups = list.IsGroupingEnabled ? source.Cast<object>().ToList() : new List<object> { source };
			for (var g = 0; g < groups.Count; g++)
			{
				if (list.IsGroupingEnabled)
				{
					var group = groups[g];
					var header = (group?.GetType().GetProperty("Title") ?? group?.GetType().GetProperty("Name") ?? group?.GetType().GetProperty("Key"))?.GetValue(group)?.ToString();
					if (!string.IsNullOrWhiteSpace(header))
						yield return new Row { Text = "# " + header, Group = g, Index = -1 };
				}
				var index = 0;
				foreach (var item in (IEnumerable)groups[g])
				{
					var cell = CreateCell(list, item);
					yield return new Row { Text = CellText(cell) ?? item?.ToString(), Item = item, Group = g, Index = index++, Cell = cell };
				}
			}
		}

		static Cell CreateCell(ListView list, object item)
		{
			var template = list.ItemTemplate;
			if (template is DataTemplateSelector selector)
				template = selector.SelectTemplate(item, list);
			var cell = template?.CreateContent() as Cell ?? new TextCell { Text = item?.ToString() };
			cell.BindingContext = item;
			cell.Parent = list;
			RegistrationCells.Dress(cell);
			return cell;
		}

		static string CellText(Cell cell)
		{
			switch (cell)
			{
				case TextCell textCell:
					return string.Join(" | ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrWhiteSpace(t)));
				case SwitchCell switchCell:
					return switchCell.Text + ": " + (switchCell.On ? "on" : "off");
				case EntryCell entryCell:
					return entryCell.Label + ": " + entryCell.Text;
				case ViewCell treeCell when treeCell.View == null && treeCell.BindingContext is Common.Controls.Tree.TreeNode node:
					// A tree row brings no view of its own (TreeView.SetupContent gives it one): its title and detail.
					var detail = node.GetType().GetProperty("Detail")?.GetValue(node) as string;
					return new string(' ', 2 * Math.Max(0, node.Depth)) + node.Title + (string.IsNullOrEmpty(detail) ? "" : " | " + detail);
				case ViewCell viewCell when viewCell.View != null:
					var text = new StringBuilder();
					Print(viewCell.View, text);
					return string.Join(" | ", text.ToString().Split('\n').Select(t => t.Trim()).Where(t => t.Length > 0));
				default:
					return null;
			}
		}

		string Type(string field, string value)
		{
			if (Alerts.Type(field, value))
				return null;
			switch (Find(field))
			{
				case SearchBar search:
					search.Text = value;
					search.OnSearchButtonPressed();
					return null;
				case Editor editor:
					// A multi-line field is done with once typed in, as when the user leaves it on a phone.
					editor.Text = value;
					editor.SendCompleted();
					return null;
				case InputView input:
					input.Text = value;
					return null;
				case Syncfusion.SfPdfViewer.XForms.SfPdfViewer viewer:
					// Typed into the form field: the viewer then holds the document with the field filled in.
					var document = new Syncfusion.Pdf.Parsing.PdfLoadedDocument(viewer.SaveDocument());
					document.Form.Fields.OfType<Syncfusion.Pdf.Parsing.PdfLoadedTextBoxField>().First(f => f.Name == field).Text = value;
					var filled = new System.IO.MemoryStream();
					document.Save(filled);
					document.Close(true);
					viewer.LoadDocument(filled);
					return null;
				default:
					return "no entry " + field;
			}
		}

		static Element Find(string field) => Alerts.HasEntry(field) ? new Entry() : All(Surface).FirstOrDefault(e => Placeholder(e)?.Equals(field, StringComparison.OrdinalIgnoreCase) == true)
			?? All(Surface).FirstOrDefault(e => e.StyleId == field)
			?? All(Surface).OfType<Syncfusion.SfPdfViewer.XForms.SfPdfViewer>().FirstOrDefault(v => IsShown(v) && PdfTextFields(v).Any(f => f.Name == field));

		/// <summary>
		/// The text fields of the document a viewer shows, when it lets a user fill them in.
		/// </summary>
		static List<Syncfusion.Pdf.Parsing.PdfLoadedTextBoxField> PdfTextFields(Syncfusion.SfPdfViewer.XForms.SfPdfViewer viewer) =>
			!viewer.EnableFormFilling || viewer.PageCount == 0 || viewer.SaveDocument() is not System.IO.Stream shown ? new List<Syncfusion.Pdf.Parsing.PdfLoadedTextBoxField>()
				: new Syncfusion.Pdf.Parsing.PdfLoadedDocument(shown).Form.Fields.OfType<Syncfusion.Pdf.Parsing.PdfLoadedTextBoxField>().ToList();

		static string Placeholder(Element element) => (element as InputView)?.Placeholder;

		/// <summary>
		/// Taps what shows the text exactly or, failing that, what begins with it.
		/// </summary>
		string Tap(string text)
		{
			if (TapContextAction(text))
				return null;
			if (TapDrawing(text) is string drawingError)
				return drawingError.Length == 0 ? null : drawingError;
			if (Tap3D(text) is string elementError)
				return elementError.Length == 0 ? null : elementError;
			// "<row> | <button>": the button in the list row that shows <row> (a row's more-button).
			var split = text.LastIndexOf(" | ", StringComparison.Ordinal);
			if (split > 0 && !Alerts.Any && RowButton(text.Substring(0, split).Trim(), text.Substring(split + 3).Trim()) is Button rowButton)
			{
				((IButtonController)rowButton).SendClicked();
				return null;
			}
			var error = Tap(candidate => candidate != null && candidate.Trim().Equals(text, StringComparison.OrdinalIgnoreCase), text);
			return error == null ? null : Tap(candidate => candidate != null && candidate.Trim().StartsWith(text, StringComparison.OrdinalIgnoreCase), text) == null ? null : TapIcon(text) ? null : error;
		}

		/// <summary>
		/// An icon that shows no text (an image button, a button with an image only, or an image in a tapped frame), by its image's name ("Login.png" reads "Login")
		/// or file name ("Login.png", where a tab or button begins with the name).
		/// </summary>
		static bool TapIcon(string name)
		{
			if (Alerts.Any)
				return false;
			var icon = All(Surface).FirstOrDefault(e => IsShown(e) && (e is ImageButton || e is Image || (e is Button b && string.IsNullOrWhiteSpace(b.Text)))
				&& ((e as ImageButton)?.Source ?? (e as Image)?.Source ?? (e as Button)?.ImageSource) is FileImageSource file
				&& (string.Equals(System.IO.Path.GetFileNameWithoutExtension(file.File), name, StringComparison.OrdinalIgnoreCase) || string.Equals(file.File, name, StringComparison.OrdinalIgnoreCase)));
			if (icon is IButtonController iconButton)
			{
				iconButton.SendClicked();
				return true;
			}
			for (var element = icon; element != null && element != Surface; element = element.Parent)
				if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
				{
					tap.SendTapped(view);
					return true;
				}
			return false;
		}

		/// <summary>
		/// A tap on the drawing shown, as a finger on the map: "room <name>" in the middle of the
		/// room, "pin <text>" on the pin or sign, "point <x>, <y>" at that map position. Null when
		/// the text names none of them ("" when tapped).
		/// </summary>
		static string TapDrawing(string text)
		{
			var parts = text.Split(new[] { ' ' }, 2);
			if (parts.Length < 2 || !new[] { "room", "pin", "point" }.Contains(parts[0].ToLowerInvariant()))
				return null;
			var drawing = All(Surface).OfType<Field.Controls.DrawingTileMapView>().FirstOrDefault(IsShown);
			if (drawing == null)
				return null;
			var name = parts[1].Trim();
			Calbedex.Shared.Geometry2D.Double2? at = null;
			switch (parts[0].ToLowerInvariant())
			{
				case "room":
					var room = drawing.Rooms?.FirstOrDefault(r => string.Equals(r.Room?.DisplayName ?? r.Room?.Name, name, StringComparison.OrdinalIgnoreCase));
					if (room != null)
						at = (room.Polygon.MapSpaceBoundingBox.Min + room.Polygon.MapSpaceBoundingBox.Max) * 0.5;
					break;
				case "pin":
					foreach (var element in drawing.OverlayElements)
					{
						if (element is Common.Overlay.TextSignOverlayElement signs)
							at = at ?? signs.Signs.FirstOrDefault(s => string.Equals(s.Text, name, StringComparison.OrdinalIgnoreCase))?.Position;
						else if (element is Common.Overlay.BitmapOverlayElement bitmaps)
							at = at ?? bitmaps.Bitmaps.FirstOrDefault(b => b.ID.ToString() == name)?.Position;
					}
					break;
				case "point":
					var xy = name.Split(',');
					if (xy.Length == 2 && double.TryParse(xy[0].Trim().Trim('('), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var x)
						&& double.TryParse(xy[1].Trim().Trim(')'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var y))
						at = new Calbedex.Shared.Geometry2D.Double2(x, y);
					// While measuring, the finger drags the measure handle so that its point lands
					// there, as a user places the next measure point.
					var handle = Spot(drawing, Common.Resources.ResourceManager.Type.IconTarget);
					var measured = Spot(drawing, Common.Resources.ResourceManager.Type.IconStartPosition);
					if (at != null && handle != null && measured != null)
					{
						drawing.DragAt(handle.Value, handle.Value + at.Value - measured.Value, () => PhoneMainThread.RunUntilIdle());
						return "";
					}
					break;
			}
			if (at == null)
				return "nothing on the drawing: " + text;
			drawing.TapAt(at.Value);
			return "";
		}

		/// <summary>
		/// Where the drawing shows the spot icon of that type, if it does.
		/// </summary>
		static Calbedex.Shared.Geometry2D.Double2? Spot(Field.Controls.DrawingTileMapView drawing, Common.Resources.ResourceManager.Type type) =>
			drawing.OverlayElements.OfType<Common.Overlay.BitmapOverlayElement>().SelectMany(b => b.Bitmaps).FirstOrDefault(b => b.ID == (int)type)?.Position;

		static Button RowButton(string rowText, string buttonText) =>
			All(Surface).OfType<ListView>().Where(l => l.IsVisible).SelectMany(Rows)
				.Where(r => r.Index >= 0 && r.Cell is ViewCell cell && cell.View != null
					&& r.Text?.Split(new[] { " | " }, StringSplitOptions.None).Any(t => t.Trim().Equals(rowText, StringComparison.OrdinalIgnoreCase)) == true)
				.SelectMany(r => All(((ViewCell)r.Cell).View).OfType<Button>())
				.FirstOrDefault(b => IsShown(b) && b.IsEnabled && b.Text?.Trim() == buttonText);

		string Tap(Func<string, bool> Matches, string text)
		{
			if (Alerts.Tap(Matches))
				return null;
			if (Alerts.Any)
				return "an alert is open";
			var surface = Surface;
			// A switch shows no text: "switch N" flips the N-th switch shown ("switch" the first).
			var switches = All(surface).OfType<Switch>().Where(IsShown).ToList();
			for (var n = 1; n <= switches.Count && text.StartsWith("switch", StringComparison.OrdinalIgnoreCase); n++)
				if ((n == 1 && Matches("switch")) || Matches("switch " + n))
				{
					switches[n - 1].IsToggled = !switches[n - 1].IsToggled;
					return null;
				}
			var button = All(surface).OfType<Button>().FirstOrDefault(b => b.IsVisible && Matches(b.Text));
			if (button != null)
			{
				if (!button.IsEnabled)
					return "button is off: " + text;
				((IButtonController)button).SendClicked();
				return null;
			}
			var toolbarItem = surface is PopupPage ? null : ToolbarItems(surface).FirstOrDefault(t => Matches(ToolbarText(t)));
			if (toolbarItem != null)
			{
				if (!toolbarItem.IsEnabled)
					return "toolbar item is off: " + text;
				((IMenuItemController)toolbarItem).Activate();
				return null;
			}
			if (!(surface is PopupPage) && Tabs(surface) is TabbedPage tabs && tabs.Children.FirstOrDefault(t => Matches(t.Title)) is Page tab)
			{
				tabs.CurrentPage = tab;
				return null;
			}
			foreach (var list in All(surface).OfType<ListView>().Where(l => l.IsVisible))
			{
				var row = Rows(list).FirstOrDefault(r => r.Index >= 0 && (Matches(r.Text) || r.Text?.Split(new[] { " | " }, StringSplitOptions.None).Any(Matches) == true));
				if (row != null)
				{
					// A row whose view takes taps itself (a tap gesture on the cell's view) gets the tap there, as on the phone.
					if (row.Cell is ViewCell viewCell && viewCell.View?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer rowTap)
						rowTap.SendTapped(viewCell.View);
					else
						list.NotifyRowTapped(row.Group, row.Index, row.Cell);
					return null;
				}
			}
			// A picker, by its title, opens its list of items as the phone's dialog, where one is chosen.
			var picker = All(surface).OfType<Picker>().FirstOrDefault(p => IsShown(p) && p.IsEnabled && Matches(p.Title));
			if (picker != null)
			{
				Alerts.Show(picker.Title, null, picker.Items.Select((item, index) => (item, (Action)(() => picker.SelectedIndex = index))).Concat(new[] { ("Cancel", (Action)null) }).ToArray());
				return null;
			}
			var label = All(surface).FirstOrDefault(e => e is Label l && Matches(l.FormattedText?.ToString() ?? l.Text) && IsShown(l));
			for (var element = label; element != null && element != surface; element = element.Parent)
			{
				if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
				{
					tap.SendTapped(view);
					return null;
				}
				if (element is MR.Gestures.IGestureAwareControl gestures && gestures.HasTapHandlers)
				{
					gestures.RaiseTap();
					return null;
				}
			}
			// A page title made tappable (a title view with a tap) is tapped by the page's title.
			if (NavigationPage.GetTitleView(surface) is View titleView && Matches(surface.Title)
				&& titleView.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer titleTap)
			{
				titleTap.SendTapped(titleView);
				return null;
			}
			// An entry or search bar, by its placeholder, takes the focus as a tapped field does.
			var input = All(surface).OfType<InputView>().FirstOrDefault(i => IsShown(i) && Matches(Placeholder(i)));
			if (input != null)
			{
				((IElementController)input).SetValueFromRenderer(IsFocusedKey, false);
				((IElementController)input).SetValueFromRenderer(IsFocusedKey, true);
				return null;
			}
			return "nothing to tap: " + text;
		}

		/// <summary>
		/// A long press on the list row that shows the text (exactly or at its start).
		/// </summary>
		string Hold(string text)
		{
			if (Alerts.Any)
				return "an alert is open";
			var rows = All(Surface).OfType<ListView>().Where(l => l.IsVisible).SelectMany(Rows).Where(r => r.Index >= 0).ToList();
			var row = rows.FirstOrDefault(r => r.Text?.Split(new[] { " | " }, StringSplitOptions.None).Any(t => t.Trim().Equals(text, StringComparison.OrdinalIgnoreCase)) == true)
				?? rows.FirstOrDefault(r => r.Text?.Trim().StartsWith(text, StringComparison.OrdinalIgnoreCase) == true);
			if (row == null)
				return "nothing to hold: " + text;
			if (row.Cell.ContextActions.Count > 0 && !(row.Cell is MR.Gestures.ViewCell))
				return HoldForContextActions(row.Cell);
			if (!(row.Cell is MR.Gestures.ViewCell cell))
				return "the row takes no long press: " + text;
			cell.RaiseLongPress();
			return null;
		}

		/// <summary>
		/// The context actions of the row last held, shown until the next tap (as Android shows them on a long press).
		/// </summary>
		static List<MenuItem> _heldActions;

		static string HoldForContextActions(Cell cell)
		{
			_heldActions = cell.ContextActions.ToList();
			return null;
		}

		/// <summary>
		/// A tap on one of the context actions shown ("tap Delete"); any tap puts them away.
		/// </summary>
		static bool TapContextAction(string text)
		{
			var action = _heldActions?.FirstOrDefault(a => string.Equals(a.Text, text, StringComparison.OrdinalIgnoreCase));
			_heldActions = null;
			if (action == null)
				return false;
			((IMenuItemController)action).Activate();
			return true;
		}

		/// <summary>
		/// Pulls the page's refresh view or pull-to-refresh list down, as the user's swipe does: it
		/// refreshes and runs its command.
		/// </summary>
		static string Pull()
		{
			if (Alerts.Any)
				return "an alert is open";
			var refresh = All(Surface).OfType<RefreshView>().FirstOrDefault(IsShown);
			if (refresh != null)
			{
				refresh.IsRefreshing = true;
				return null;
			}
			var list = All(Surface).OfType<ListView>().FirstOrDefault(l => IsShown(l) && l.IsPullToRefreshEnabled);
			if (list == null)
				return "nothing to pull";
			((IListViewController)list).SendRefreshing();
			return null;
		}

		/// <summary>
		/// A signature drawn on the pad that shows: the stand-in pad adds a stroke on a tap.
		/// </summary>
		static string Draw()
		{
			if (Alerts.Any)
				return "an alert is open";
			var pad = All(Surface).OfType<Common.Controls.EditableImage>().FirstOrDefault(IsShown);
			if (pad == null)
				return "nothing to draw on";
			pad.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(pad);
			return null;
		}

		static readonly BindablePropertyKey IsFocusedKey = (BindablePropertyKey)typeof(VisualElement)
			.GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

		static bool IsShown(Element element)
		{
			for (; element != null; element = element.Parent)
				if (element is VisualElement visual && !visual.IsVisible)
					return false;
			return true;
		}

		void Back()
		{
			var popup = PopupNavigation.Instance.PopupStack.LastOrDefault();
			if (popup != null)
			{
				if (!popup.SendBackButtonPressed())
					PopupNavigation.Instance.PopAsync();
				return;
			}
			PhoneScreen.PressBack();
		}

		/// <summary>
		/// The element and all that it shows, the views of its list rows included.
		/// </summary>
		static IEnumerable<Element> All(Element root)
		{
			yield return root;
			var children = ((IElementController)root).LogicalChildren.ToList();
			if (root is ListView list && list.IsVisible)
				children.AddRange(Rows(list).Select(r => (r.Cell as ViewCell)?.View).Where(v => v != null));
			if (root is ListView shown && shown.IsVisible && shown.Header is View header && !children.Contains(header))
				children.Add(header);
			foreach (var child in children)
				foreach (var element in All(child))
					yield return element;
		}
	}
}
