/*
 * Turns a report model into a vertical stack of Xamarin.Forms views. Render clears the stack and
 * walks the report's groups in order, dispatching each one by its runtime type to an Add* builder
 * that appends its own block to Children. Key/value lines from entries, single columns and double
 * columns all go through AddRows, and the GetFormatting overloads decide whether a value sits
 * beside or below its label. IsNarrowDevice picks the layout at render time. Location images and
 * send-checklist rows are tappable gesture grids: location taps read the Selection and ParentPage
 * fields, and checklist taps call SendChecklistItemClick, so these should be assigned before the
 * user can tap.
 */
using System;
using System.Collections.Generic;
using Common.Caching;
using Common.Controls;
using Common.DependencyServices;
using Common.Extensions;
using Common.Models;
using Common.Utilities;
using Field.Caching;
using Field.Models;
using Field.Utilities;
using Field.ViewModels;
using Field.Views;
using Xamarin.Forms;

namespace Field.Controls.Report
{
    public class ReportView : StackLayout
    {
        /// <summary>
        /// Set as the DisposeTag of every CachedImage that GetLocationImage creates, so all
        /// location images from this view carry the same tag.
        /// </summary>
        public static readonly string ReportViewImages = "report_view_images";

        /// <summary>
        /// Called with the tapped item from the tap command built in AddSendChecklistItem. It is
        /// invoked without a null check, so it must be assigned before any send-checklist row can
        /// be tapped.
        /// </summary>
        public Action<SendChecklistItem> SendChecklistItemClick;

        /// <summary>
        /// Read only by the location image tap handler. Its BimDrawing and LocationType decide
        /// between showing an alert and opening a DrawingPage, and that page receives
        /// Selection.Clone() rather than this field.
        /// </summary>
        public BimSelection Selection;

        /// <summary>
        /// Parent page if the ReportView is embedded in a view that is embedded in a Popup in another page.
        /// </summary>
        public Page ParentPage;

        /// <summary>
        /// Re-evaluated on every access, not cached. It is true for any tablet, and for iOS devices
        /// whose reported width is at most 375. When true, Render uses single-column grids,
        /// AddEntry splits its key/value columns 50/50, and entries with Auto formatting put values
        /// below labels.
        /// </summary>
        public static bool IsNarrowDevice =>
            Device.Idiom == TargetIdiom.Tablet ||
            (Device.RuntimePlatform == Device.iOS &&
            DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width <= 375);

        public ReportView()
        {
            // Vertical gap between the blocks that the Add* methods append to Children.
            Spacing = 10;
            Padding = new Thickness(0, 10);
        }

        /// <summary>
        /// Builds the whole view from the report, one block per recognised group, in the same order
        /// as report.Groups. Groups of any other type are skipped without output.
        /// </summary>
        public void Render(Common.Models.Report report)
        {
            // Clearing first means a second Render replaces the previous content instead of
            // appending to it. A null report therefore leaves the view empty.
            Children.Clear();
            if (report == null)
                return;

            if (!string.IsNullOrEmpty(report.Title))
            {
                AddTitleEntry(report.Title, report.Number, report.TypeName, report.Color);
            }

            foreach (var item in report.Groups)
            {
                if (item is ReportHeader header)
                {
                    AddHeader(header);
                }
                else if (item is ReportColumn column)
                {
                    // Chosen per render, so a column rendered on a narrow device gets both its
                    // lists merged into one two-cell-wide grid instead of side-by-side lists.
                    if (IsNarrowDevice)
                    {
                        AddSingleColumn(column);
                    }
                    else
                    {
                        AddDoubleColumn(column);
                    }
                }
                else if (item is ReportEntry entry)
                {
                    AddEntry(entry);
                }
                else if (item is ReportLocation2D location2D)
                {
                    AddLocationImages(location2D.ImageFarURL, location2D.ImageCloseURL);
                }
                else if (item is ReportLocation2D3D location2D3D)
                {
                    AddLocationImages(location2D3D.Image2DFarURL, location2D3D.Image2DCloseURL, location2D3D.Image3DURL);
                }
                else if (item is SendChecklistItem sendChecklistItem)
                {
                    AddSendChecklistItem(sendChecklistItem);
                }
                else if (item is SendChecklistStatus sendChecklistStatus)
                {
                    AddSendChecklistStatus(sendChecklistStatus);
                }
                else if (item is SendChecklistAudits sendChecklistAudits)
                {
                    AddSendChecklistAudits(sendChecklistAudits);
                }
            }

            // Whitespace-only footer text is skipped here, whereas the title check above only
            // rejects null or empty.
            if (!string.IsNullOrWhiteSpace(report.FooterText))
            {
                AddFooterText(report.FooterText);
            }
        }

        /// <summary>
        /// Builds the white title block: number in bold and title on one row, an optional colour
        /// dot before them, and an optional type-name line below.
        /// </summary>
        private void AddTitleEntry(string title, string number, string typeName, uint? color = null)
        {
            // When a colour is given, the number and title shift one column right so column 0 is
            // free for the dot. Example: with a colour, number goes to column 1, title to column
            // 2, and the dot is added without a position, which places it at row 0, column 0.
            var colorOffset = color.HasValue ? 1 : 0;
            const int Diameter = 14;
            // Bottom padding is 0 when a type name follows, because the second grid below supplies
            // the bottom padding instead.
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, string.IsNullOrEmpty(typeName) ? 10 : 0)
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(new Label
            {
                Text = number,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            }, colorOffset, 0);
            grid.Children.Add(new Label
            {
                Text = title,
                VerticalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            }, colorOffset + 1, 0);
            if (color.HasValue)
            {
                // A third Auto column is needed only in the colour case, since the title now sits
                // in column 2.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                var colorDot = GetColorDot(color.Value, Diameter);
                colorDot.VerticalOptions = LayoutOptions.Start;
                // Pushes the dot down per platform so it lines up with the first line of the
                // large-font number and title rather than the top of the row.
                colorDot.Margin = new Thickness(0, CalbedexUtil.OnPlatform(iOS: 6, Android: 8), 0, 0);
                grid.Children.Add(colorDot);
            }
            var result = new StackLayout
            {
                BackgroundColor = Color.White,
                Padding = 0
            };
            result.Children.Add(grid);

            if (!string.IsNullOrEmpty(typeName))
            {
                var extraGrid = new Grid
                {
                    BackgroundColor = Color.White,
                    Padding = new Thickness(10, 0, 10, 10)
                };
                extraGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                extraGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                extraGrid.Children.Add(new Label
                {
                    Text = typeName,
                    VerticalTextAlignment = TextAlignment.Center,
                }, 0, 0);
                if (color.HasValue)
                {
                    // Indents the type name by the dot's diameter plus the grid's column spacing,
                    // so it lines up under the number. Example: left padding 10 + 14 +
                    // ColumnSpacing.
                    extraGrid.Padding = new Thickness(extraGrid.Padding.Left + Diameter + extraGrid.ColumnSpacing, extraGrid.Padding.Top, extraGrid.Padding.Right, extraGrid.Padding.Bottom);
                }
                result.Children.Add(extraGrid);
            }
            Children.Add(result);
        }

        /// <summary>
        /// Renders one entry as a white card with two header labels, a key/value grid and, if there
        /// are attachments, a two-per-row grid of attachment thumbnails.
        /// </summary>
        private void AddEntry(ReportEntry entry)
        {
            var containerPadding = 10;
            var container = new StackLayout()
            {
                BackgroundColor = Color.White,
                Padding = containerPadding
            };

            container.Children.Add(new Label
            {
                Text = entry.Header1,
                FontAttributes = FontAttributes.Bold,
            });

            container.Children.Add(new Label
            {
                Text = entry.Header2,
            });

            var grid = new Grid();
            // Key/value split is 30/70 normally and 50/50 on narrow devices. AddRows overwrites
            // both widths to equal halves when formatting is ValueBelowLabel.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IsNarrowDevice ? 0.5 : 0.3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(IsNarrowDevice ? 0.5 : 0.7, GridUnitType.Star) });
            AddRows(grid, entry.Lines, formatting: GetFormatting(entry));
            container.Children.Add(grid);

            if (entry.Attachments?.Count > 0)
            {
                var actualAttachmentsPerRow = 2;
                var spacing = 5;
                var container2DGrid = new Grid { ColumnSpacing = spacing, RowSpacing = spacing };
                for (var i = 0; i < actualAttachmentsPerRow; i++)
                {
                    container2DGrid.ColumnDefinitions.Add(
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                }

                var currentRow = 0;
                var column = 0;
                // Each cell is half the device width minus one spacing, less the card padding.
                // Example: width 375 gives (375 - 5) / 2 - 10 = 175.
                var imageSize = (DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width - spacing) / 2d - containerPadding;

                foreach (var attachment in entry.Attachments)
                {
                    // A new fixed-height row is added only when a row starts, so an odd number of
                    // attachments leaves the last row's right cell empty.
                    if (column == 0)
                    {
                        container2DGrid.RowDefinitions.Add(new RowDefinition{Height = imageSize});
                    }

                    // Each view receives the whole attachment list along with the attachment it
                    // displays.
                    var newAttachmentView = new AttachmentView(attachment, entry.Attachments, imageSize: imageSize);

                    container2DGrid.Children.Add(newAttachmentView, column, currentRow);

                    // Moves to the next cell left to right, wrapping to a new row after two.
                    // Example: the third attachment goes to column 0, row 1.
                    column++;
                    if (column == actualAttachmentsPerRow)
                    {
                        column = 0;
                        currentRow++;
                    }
                }

                container.Children.Add(container2DGrid);
            }

            Children.Add(container);
        }

        /// <summary>
        /// Lays out a column on one grid. ColumnA lines come first, then ColumnB lines; a null
        /// ColumnB counts as empty.
        /// </summary>
        private void AddSingleColumn(ReportColumn column)
        {
            var grid = new SingleColumnGrid();
            int row = 0;
            if (!string.IsNullOrEmpty(column.Title))
            {
                AddTitle(grid, column.Title);
                // Row 0 is taken by the title, so the lines start one row lower.
                row = 1;
            }
            var items = new List<ReportLine>(column.ColumnA);
            items.AddRange(column.ColumnB ?? new List<ReportLine>());
            // Drops lines whose key and value are both null or empty. These would otherwise take
            // up blank rows.
            items.RemoveAll(x => string.IsNullOrEmpty(x.Key) && string.IsNullOrEmpty(x.Value));
            AddRows(grid, items, formatting: GetFormatting(column), rowOffset: row);
            Children.Add(grid);
        }

        /// <summary>
        /// Puts ColumnA in grid columns 0–1 and ColumnB in columns 2–3, both starting below the
        /// optional title row.
        /// </summary>
        private void AddDoubleColumn(ReportColumn column)
        {
            var grid = new DoubleColumnGrid();
            var extraRows = 0;
            if (!string.IsNullOrEmpty(column.Title))
            {
                extraRows = 1;
                AddTitle(grid, column.Title);
            }

            // ColumnA must be laid out first. Only the column-0 pass of AddRows creates row
            // definitions, and the ColumnB pass only places children onto those rows.
            AddRows(grid, column.ColumnA, formatting: GetFormatting(column), rowOffset: extraRows);
            AddRows(grid, column.ColumnB, 1, formatting: GetFormatting(column), rowOffset: extraRows);
            Children.Add(grid);
        }

        /// <summary>
        /// Appends one or three grid rows per line, starting at rowOffset. Row definitions are
        /// created only when column is 0; other columns reuse rows created earlier. A null list
        /// adds nothing.
        /// </summary>
        private void AddRows(Grid grid, List<ReportLine> items, int column = 0, RowFormatting formatting = RowFormatting.LabelOnSameRow, int rowOffset = 0)
        {
            if (items == null)
                return;
            var index = rowOffset;
            // Stacked layout uses equal star widths for every grid column, replacing whatever
            // widths the caller set.
            if (formatting == RowFormatting.ValueBelowLabel)
            {
                foreach (var def in grid.ColumnDefinitions)
                {
                    def.Width = new GridLength(0.5, GridUnitType.Star);
                }
            }
            foreach (var item in items)
            {
                if (column == 0)
                {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                var keyLabel = new Label()
                {
                    Text = item.Key,
                    FontAttributes = FontAttributes.Bold,
                    LineBreakMode = LineBreakMode.CharacterWrap
                };
                View valueLabel = GetValueView(item);
                // Each line takes three rows: key, value and a 6-unit spacer, each spanning both
                // cells of its logical column. Example: with a title (offset 1), two lines fill
                // rows 1–3 and 4–6.
                if (formatting == RowFormatting.ValueBelowLabel)
                {
                    if (column == 0)
                    {
                        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(6) });
                    }
                    grid.AddChild(keyLabel, index, 2 * column, columnSpan: 2);
                    grid.AddChild(valueLabel, index + 1, 2 * column, columnSpan: 2);
                    grid.AddChild(new BoxView { HeightRequest = 6 }, index + 2, 2 * column, columnSpan:2);
                    index += 3;
                }
                else
                {
                    // Side-by-side layout: key in cell 2*column, value in 2*column+1, one row per
                    // line. Example: ColumnB lines go to cells 2 and 3.
                    grid.AddChild(keyLabel, index, 2 * column);
                    grid.AddChild(valueLabel, index, 2 * column + 1);
                    index += 1;
                }
            }
        }

        /// <summary>
        /// Adds one Auto row and places the title at row 0 across two cells. It must run before
        /// AddRows, whose rowOffset of 1 reserves that row.
        /// </summary>
        private void AddTitle(Grid grid, string header, RowFormatting formatting = RowFormatting.LabelOnSameRow)
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var label = new Label()
            {
                Text = header,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = CalbedexUtil.TitleColor,
                FontAttributes = FontAttributes.Bold,
                LineBreakMode = LineBreakMode.CharacterWrap
            };
            grid.AddChild(label, 0, 0, columnSpan: 2);
        }

        /// <summary>
        /// Builds the value cell for a line: a tappable green label for links, a plain label in the
        /// line's own text colour otherwise. If the line has a circle colour, the result is wrapped
        /// in a horizontal stack with a 10-unit dot in front.
        /// </summary>
        private View GetValueView(ReportLine item)
        {
            View view;
            // Can't use Hyperlink directly because it's too narrow in Android. Use ExtendedLabel with gesture instead.
            if (item.IsLink)
            {
                view = new ExtendedLabel
                {
                    Text = item.Value,
                    TextColor = CalbedexUtil.CalbedexDarkGreenColor,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                var tapGestureRecognizer = new TapGestureRecognizer();
                // The lambda captures the line, so each tap handles exactly the line it was built
                // for.
                tapGestureRecognizer.Tapped += (o, e) => LineTapped(item);
                view.GestureRecognizers.Add(tapGestureRecognizer);
            }
            else
            {
                view = new Label
                {
                    Text = item.Value,
                    TextColor = item.TextColor,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
            }

            if (item.CircleColor.HasValue)
            {
                var colorDot = GetColorDot(item.CircleColor.Value, 10);
                var stackLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
                stackLayout.Children.Add(colorDot);
                stackLayout.Children.Add(view);
                return stackLayout;
            }

            return view;
        }

        /// <summary>
        /// Runs on link taps. It only acts on TaskReportLine items; other lines do nothing.
        /// </summary>
        private async void LineTapped(ReportLine item)
        {
            if (item is TaskReportLine reportLine)
            {
                // A checklist page is opened only when both IDs are present. Otherwise a reflected
                // checklist ID opens a control-plan registration page, using the line's value as
                // the second argument.
                if (reportLine.ChecklistID.HasValue && reportLine.ChecklistTypeID.HasValue)
                {
                    var nextPage = ChecklistUtilities.GetChecklistPageWithOutboxCheck(reportLine.ChecklistTypeID.Value, reportLine.ChecklistID.Value);

                    // A null page means nothing is opened. A non-null page is shown modally inside
                    // its own navigation page.
                    if (nextPage != null)
                        await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(nextPage));
                }
                else if (reportLine.ReflectedChecklistID.HasValue)
                {
                    var nextPage = ControlPlanUtilities.GetControlPlanRegistrationPageWithOutboxCheck(reportLine.ReflectedChecklistID.Value, reportLine.Value);

                    if (nextPage != null)
                        await Navigation.PushModalAsyncFixed(new ExtendedNavigationPage(nextPage));
                }
            }
        }

        /// <summary>
        /// Adds a grey section caption with no top padding of its own, so it sits close to the
        /// block that follows.
        /// </summary>
        private void AddHeader(ReportHeader header)
        {
            var headerLabel = new Label
            {
                Text = header.Title,
                TextColor = Color.Gray,
                Margin = new Thickness(10, 10, 10, 0)
            };
            Children.Add(headerLabel);
        }
        /// <summary>
        /// Builds a tappable image grid whose total height is half the device width. With no 3D
        /// image it shows two side-by-side cells. With a 3D image, far and close are stacked in the
        /// left column and the 3D image spans both rows on the right.
        /// </summary>
        private void AddLocationImages(string image2DFar, string image2DClose, string image3D = null)
        {
            var height = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width * 0.5;
            var viewGrid = new MR.Gestures.Grid
            {
                BackgroundColor = new Color(0.8), ColumnSpacing = 1, RowSpacing = 1, AutomationId = "LocationImages"
            };
            viewGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });
            viewGrid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(0.5, GridUnitType.Star)
            });
            if (string.IsNullOrEmpty(image3D))
            {
                viewGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(height)
                });
                viewGrid.Children.Add(GetLocationImage(image2DFar), 0, 0);
                viewGrid.Children.Add(GetLocationImage(image2DClose, Aspect.AspectFill), 1, 0);
            }
            else
            {
                viewGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(height / 2)
                });
                viewGrid.RowDefinitions.Add(new RowDefinition
                {
                    Height = new GridLength(height / 2)
                });
                viewGrid.Children.Add(GetLocationImage(image2DFar), 0, 0);
                viewGrid.Children.Add(GetLocationImage(image2DClose, Aspect.AspectFill), 0, 1);
                // Arguments are left, right, top, bottom, so the 3D image fills column 1 across
                // rows 0 and 1.
                viewGrid.Children.Add(GetLocationImage(image3D, Aspect.AspectFill), 1, 2, 0, 2);
            }
            Children.Add(viewGrid);
            // The row heights above are fixed numbers, so this handler recalculates them from the
            // current device width when the layout changes.
            viewGrid.LayoutChanged += LocationViewGrid_LayoutChanged;

            // Dims the grid while pressed and restores it on release, as touch feedback.
            viewGrid.DownCommand = new ClickCommand(o => viewGrid.Opacity = 0.6);
            viewGrid.UpCommand = new ClickCommand(o => viewGrid.Opacity = 1);
            viewGrid.TappingCommand = new ClickCommand(o =>
            {
                // With no drawing and a location type other than Checklist there is nothing to
                // open. The message is chosen from the BIM cache state: still updating, update
                // failed, or otherwise a possibly deleted drawing.
                if (Selection.BimDrawing == null && Selection.LocationType != LocationType.Checklist)
                {
                    string message;
                    if (ProjectCache.Instance.Bim.Updating)
                    {
                        message = L.T("Please try again later.");
                    }
                    else if (ProjectCache.Instance.Bim.UpdateFailed)
                    {
                        message = L.T("An error occurred when downloading building information. Please try again later.");
                    }
                    else
                    {
                        message = L.T("The drawing for this registration might be deleted.");
                    }

                    // With no ParentPage no alert is shown, but the update request on the next
                    // line is still made.
                    ParentPage?.DisplayAlert(L.T("Drawing material is not available"), message, L.T("OK"));
                    ProjectCache.Instance.Bim.Update(false, true);
                    return;
                }
                // Opens the drawing in view-only location mode with a clone of the current
                // selection, and location changes turned off.
                var drawingPage = new DrawingPage(Selection.Clone(), Mode.ViewLocation, canChangeLocation: false, accountForSafeArea: false);
                Navigation.PushAsyncFixed(drawingPage);
            });
        }

        /// <summary>
        /// Keeps location rows at half the device width in total. Example: width 375 gives one row
        /// of 187.5, or two rows of 93.75.
        /// </summary>
        private void LocationViewGrid_LayoutChanged(object sender, EventArgs e)
        {
            var height = DependencyServiceFactory.AppUtils.GetDeviceDimensions().Width * 0.5;
            var viewGrid = sender as Grid;

            if (viewGrid.RowDefinitions.Count == 1)
            {
                viewGrid.RowDefinitions[0].Height = new GridLength(height);
            }
            else if (viewGrid.RowDefinitions.Count == 2)
            {
                viewGrid.RowDefinitions[0].Height = new GridLength(height / 2);
                viewGrid.RowDefinitions[1].Height = new GridLength(height / 2);
            }
        }

        /// <summary>
        /// Wraps the image in a one-cell grid with a loading spinner overlaid in the same cell. The
        /// URL is passed through HTTPSify first.
        /// </summary>
        private Grid GetLocationImage(string url, Aspect aspect = Aspect.AspectFit)
        {
            var image = new CachedImage(url.HTTPSify(), true)
            {
                BackgroundColor = Color.White,
                Aspect = aspect,
                IsOpaque = false,
                DisposeTag = ReportViewImages
            };
            var cachedImageGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            cachedImageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            cachedImageGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cachedImageGrid.Children.Add(image, 0, 0);

            var indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsVisible = true
            };
            // Both bindings point at the image's ImageLoading, so the spinner is visible and
            // running only while the image loads. The initial true values apply only until the
            // binding takes effect.
            indicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(image.ImageLoading));
            indicator.SetBinding(ActivityIndicator.IsVisibleProperty, nameof(image.ImageLoading));
            indicator.BindingContext = image;

            cachedImageGrid.Children.Add(indicator, 0, 0);
            return cachedImageGrid;
        }

        /// <summary>
        /// Adds small grey centred text in a padded stack at the end of the report.
        /// </summary>
        private void AddFooterText(string text)
        {
            var stackLayout = new StackLayout();
            stackLayout.Padding = new Thickness(10, 10, 10, 10);
            var label = new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Gray,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            stackLayout.Children.Add(label);
            Children.Add(stackLayout);
        }

        private void AddSendChecklistItem(SendChecklistItem item)
        {
            // The colour is refreshed before it is read for the dot below.
            item.UpdateColor();

            var grid = new MR.Gestures.Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, 10)
            };
            int column = 0;
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
            // Columns are dot, number, name and arrow. Only the name column is Star, so it takes
            // the remaining width and pushes the arrow to the right edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The post-increment steps the column index, so the four children land in columns 0 to
            // 3 in the order they are added.
            grid.AddChild(GetColorDot(item.Color, 10), 0, column++);
            grid.AddChild(new Label
                {
                    Text = item.IdentificationNumber,
                    FontAttributes = FontAttributes.Bold,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                }, 0, column++);
            grid.AddChild(new Label
                {
                    Text = item.Name,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Black
                }, 0, column++);
            grid.AddChild(new Image { Source = "DisclosureArrow.png" }, 0, column++);

            grid.DownCommand = new ClickCommand(o => grid.Opacity = 0.6);
            grid.UpCommand = new ClickCommand(o => grid.Opacity = 1);
            grid.TappingCommand = new ClickCommand(o =>
                {
                    SendChecklistItemClick.Invoke(item);
                });
            Children.Add(grid);
        }

        /// <summary>
        /// Turns the status into a titleless single column and reuses AddSingleColumn.
        /// </summary>
        private void AddSendChecklistStatus(SendChecklistStatus item)
        {
            var column = new ReportColumn
            {
                ColumnA = new List<ReportLine>
                {
                    new ReportLine { Key = L.T("Created by"), Value = item.CreatedBy },
                    new ReportLine { Key = L.T("Deadline"), Value = item.Deadline },
                    new ReportLine { Key = L.T("Responsible"), Value = item.Responsible }
                }
            };
            // Lines with a null or whitespace value are removed, so missing fields leave no row.
            // If all three are missing, the grid has no rows.
            column.ColumnA.RemoveAll(l => string.IsNullOrWhiteSpace(l.Value));
            AddSingleColumn(column);
        }

        /// <summary>
        /// Renders one white card per audit: description above, then author and time in small grey
        /// text joined by a middle dot. Cards are stacked with 1-unit spacing.
        /// </summary>
        private void AddSendChecklistAudits(SendChecklistAudits audits)
        {
            var stackLayout = new StackLayout { Spacing = 1 };
            foreach (var audit in audits.Audits)
            {
                var grid = new MR.Gestures.Grid
            {
                BackgroundColor = Color.White,
                Padding = new Thickness(10, 10, 10, 10),
                RowSpacing = 10
            };
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var labelDescription = new Label
                {
                    Text = audit.Description,
                    TextColor = Color.Black
                };
                var labelAuthorTime = new Label
                {
                    Text = audit.Author + " · " + audit.Time,
                    TextColor = Color.Gray,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                };

                grid.AddChild(labelDescription, 0, 0);
                grid.AddChild(labelAuthorTime, 1, 0);

                stackLayout.Children.Add(grid);
            }
            Children.Add(stackLayout);
        }

        /// <summary>
        /// Explicit entry formatting is kept as is. Auto stacks values under labels on narrow
        /// devices and keeps them on the same row otherwise.
        /// </summary>
        private RowFormatting GetFormatting(ReportEntry entry)
        {
            var result = entry.Formatting;
            if (result == RowFormatting.Auto)
            {
                result = IsNarrowDevice
                    ? RowFormatting.ValueBelowLabel
                    : RowFormatting.LabelOnSameRow;
            }
            return result;
        }

        /// <summary>
        /// Unlike entries, a column's Auto formatting depends on ContainsLongTexts, not on the
        /// device width.
        /// </summary>
        private RowFormatting GetFormatting(ReportColumn column)
        {
            var result = column.Formatting;
            if (result == RowFormatting.Auto)
            {
                result = column.ContainsLongTexts
                    ? RowFormatting.ValueBelowLabel
                    : RowFormatting.LabelOnSameRow;
            }
            return result;
        }

        private Frame GetColorDot(uint color, int size)
        {
            // ORing in 0xFF000000 forces the alpha byte to full opacity. Example: 0x00FF00 becomes
            // opaque green instead of a fully transparent colour.
            return GetColorDot(Color.FromUint(color | 0xFF000000), size);
        }

        /// <summary>
        /// A Frame with corner radius equal to half its size draws a filled circle. Example: size
        /// 14 gives radius 7; size 10 gives radius 5.
        /// </summary>
        private Frame GetColorDot(Color color, int size)
        {
            var result = new Frame
            {
                BackgroundColor = color,
                HeightRequest = size,
                WidthRequest = size,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = size / 2,
                HasShadow = false,
                Padding = 0
            };
            return result;
        }

    }
}
