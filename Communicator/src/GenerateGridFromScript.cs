/*
 * Turns a small markup script into a WPF Grid layout. The script is cut into tokens: "|" and
 * "<br>" move to the next cell and row, paired tags such as <bold>, <font N>, <center>,
 * <columnspan N> or <queue X> change the style or binding scope for what follows, and "<%Name%>"
 * becomes a TextBlock bound to a property. A SetupGrid overload records the view model in static
 * state and checks the bound names against the known lists; only then does it rebuild the grid,
 * with SetupCells making one named DockPanel per cell and GenerateScript filling them. In design
 * mode ("dummy") the cells get grid lines and mouse handlers that raise CellClickedEvent, and
 * HighLightWorkArea maps an editor caret to a cell and a scope so AvailablesProperties can offer
 * the names valid there. All state is static, so the last SetupGrid and HighLightWorkArea calls
 * decide what later calls see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Communicator.Converters;
using GalaSoft.MvvmLight.Messaging;
using Models;
using ViewModels;

namespace Communicator
{
    public static class GenerateGridFromScript
    {
        /// <summary>
        /// Cell currently highlighted by HighLightWorkArea; Panel_MouseLeave leaves its background
        /// alone, so the caret's cell stays marked when the mouse moves off it.
        /// </summary>
        static DockPanel _workingPanel = null;
        /// <summary>
        /// Names allowed in "&lt;%...%&gt;" when the working object is an OverviewQueue; getErrors
        /// accepts a name found in any of the five lists, whatever the working object.
        /// </summary>
        static List<string> OverviewQueueProperties = new List<string> { "Abandoned", "Agents", "Answered", "ActiveAgents", "Availables", "AvailablesText", "Calls", "DisplayName", "Holdtime", "ServiceLevel", "Talktime", "WaitingInQueue" };
        static List<string> OverviewContactProperties = new List<string> { "AvgTalkTime", "DNDCount", "DNDElapsed", "DNDLast", "DNDTimeAvg", "IncomingCalls", "Name", "OutgoingCalls", "StateDescription", "TalkCount", "TotalTalkTime" };
        /// <summary>
        /// Offered for an OverviewContactViewModel while the caret sits inside a "&lt;queue
        /// ...&gt;" block.
        /// </summary>
        static List<string> QueueProperties = new List<string> { "CallsTaken", "Name" };
        static List<string> CustomProperties = new List<string> { "Title" };
        /// <summary>
        /// Offered for an OverviewCustomViewModel while the caret sits inside a "&lt;contact
        /// ...&gt;" or "&lt;top N&gt;" block.
        /// </summary>
        static List<string> CustomContactProperties = new List<string> { "Name", "CallsTaken", "CallsMade", "TotalCalls" };
        /// <summary>
        /// Set by HighLightWorkArea from the caret position and read only by AvailablesProperties.
        /// </summary>
        private static bool IsQueueScope { get; set; }
        private static bool IsContactScope { get; set; }

        /// <summary>
        /// Raised by Panel_MouseUp with the grid column and row of the clicked cell; only cells
        /// built with dummy set are wired to it.
        /// </summary>
        public static event CellClicked CellClickedEvent;

        /// <summary>
        /// Set at the start of each SetupGrid call, even when nothing is built; its runtime type
        /// picks the property list in AvailablesProperties and the binding prefix in
        /// CreateUIElemetFromString.
        /// </summary>
        static object workingObject { get; set; }

        public delegate void CellClicked(int colunm, int row);
        /// <summary>
        /// Names that fit at the last caret position given to HighLightWorkArea, for the object
        /// given to the last SetupGrid call. The static lists themselves are returned, so changes
        /// made by a caller also change what getErrors accepts; an unknown or null working object
        /// gives a new empty list.
        /// </summary>
        public static List<string> AvailablesProperties
        {
            get
            {
                if (workingObject is OverviewQueue)
                {
                    return OverviewQueueProperties;
                }
                else if (workingObject is OverviewContactViewModel)
                {
                    // While the caret is inside a queue block only QueueProperties are offered,
                    // matching the "QueuesCallsTaken[...]" path that CreateUIElemetFromString
                    // binds there.
                    return IsQueueScope == true ? QueueProperties : OverviewContactProperties;
                }
                else if (workingObject is OverviewCustomViewModel)
                {
                    return IsContactScope == true ? CustomContactProperties : CustomProperties;
                }
                else
                    return new List<string>();
            }
        }

        /// <summary>
        /// Builds the grid for a queue overview and returns the validation text, or null. Nothing
        /// is built, and null is returned, when grid is null, its DataContext is not an
        /// OverviewQueue or the script is blank. Validation runs on the thread pool but t.Wait()
        /// blocks the caller until it ends, so the grid is touched only on the calling thread. Any
        /// unknown property name stops the build and leaves the grid as it was.
        /// </summary>
        public static string SetupGrid(Grid grid, string script, OverviewQueue workingQueue, bool dummy, IValueConverter converter)
        {
            string errors = null;
            // Recorded before the checks below, so AvailablesProperties and the binding prefixes
            // follow this object even when the build is skipped.
            workingObject = workingQueue;
            if (grid != null && grid.DataContext is OverviewQueue && !string.IsNullOrWhiteSpace(script))
            {
                OverviewQueue oq = grid.DataContext as OverviewQueue;
                if (oq != null)
                {
                    Task t = Task.Run(new Action(() =>
                    {
                        errors = getErrors(script);
                    }));

                    workingQueue = oq;
                    t.Wait();

                    if (errors == null)
                        GenerateScript(GetElementsFromString(script), grid, dummy, converter);

                }
            }

            return errors;
        }

        /// <summary>
        /// Same flow as the OverviewQueue overload, for a grid whose DataContext is an
        /// OverviewContactViewModel; bindings then get the "Contact." prefix.
        /// </summary>
        public static string SetupGrid(Grid grid, string script, OverviewContactViewModel workingViewModel, bool dummy, IValueConverter converter)
        {
            string errors = null;
            workingObject = workingViewModel;

            if (grid != null && grid.DataContext is OverviewContactViewModel && !string.IsNullOrWhiteSpace(script))
            {
                OverviewContactViewModel oq = grid.DataContext as OverviewContactViewModel;
                if (oq != null)
                {
                    Task t = Task.Run(new Action(() =>
                    {
                        errors = getErrors(script);
                    }));

                    workingViewModel = oq;
                    t.Wait();

                    if (errors == null)
                        GenerateScript(GetElementsFromString(script), grid, dummy, converter);
                }
            }

            return errors;
        }

        /// <summary>
        /// Same flow again for an OverviewCustomViewModel, whose bindings use the bare property
        /// name.
        /// </summary>
        public static string SetupGrid(Grid grid, string script, OverviewCustomViewModel workingViewModel, bool dummy, IValueConverter converter)
        {
            string errors = null;
            workingObject = workingViewModel;

            if (grid != null && grid.DataContext is OverviewCustomViewModel && !string.IsNullOrWhiteSpace(script))
            {
                OverviewCustomViewModel oq = grid.DataContext as OverviewCustomViewModel;
                if (oq != null)
                {
                    Task t = Task.Run(new Action(() =>
                    {
                        errors = getErrors(script);
                    }));

                    workingViewModel = oq;
                    t.Wait();

                    if (errors == null)
                        GenerateScript(GetElementsFromString(script), grid, dummy, converter);
                }
            }

            return errors;
        }

        /// <summary>
        /// Returns one "X is not a valid property." line, each ending in CRLF, per bound name found
        /// in none of the five lists, or null when all are known or none are used. Example:
        /// "&lt;%Calls%&gt;|&lt;%Foo%&gt;" yields tokens "&lt;%Calls%&gt;" and "&lt;%Foo%&gt;";
        /// Calls is in OverviewQueueProperties, so the result is "Foo is not a valid
        /// property.\r\n". A name used twice is reported twice.
        /// </summary>
        private static string getErrors(string script)
        {
            // Only tokens holding both markers are checked; SplitAndKeep has already glued "<%"
            // and "%>" onto the name between them.
            List<string> usedAndValide = GetElementsFromString(script).Where(e => e.Contains("<%") && e.Contains("%>")).ToList();
            int count = usedAndValide.Count;

            string errors = null;

            for (int i = 0; i < count; i++)
            {
                usedAndValide[i] = usedAndValide[i].Replace("<%", "").Replace("%>", "");
                if (!OverviewQueueProperties.Contains(usedAndValide[i]) && !OverviewContactProperties.Contains(usedAndValide[i]) && !QueueProperties.Contains(usedAndValide[i]) && !CustomProperties.Contains(usedAndValide[i]) && !CustomContactProperties.Contains(usedAndValide[i]))
                {
                    if (errors == null)
                        errors = "";
                    errors += usedAndValide[i] + " is not a valid property.\r\n";
                }
            }

            return errors;
        }

        /// <summary>
        /// Maps a caret offset in the script to a cell and a binding scope, highlights that cell
        /// and records it in _workingPanel. Columns are counted from '|' characters and rows from
        /// "&lt;br&gt;" before the caret, the same way SetupCells and GenerateScript number cells,
        /// so the name "c{col}r{row}" matches a DockPanel made by SetupCells. Example:
        /// "A|B&lt;br&gt;C|&lt;%" with caret 11 (its end) gives col 1, row 1, so panel "c1r1" is
        /// lit. A blank script changes nothing.
        /// </summary>
        public static void HighLightWorkArea(string script, int carrot, Grid grid)
        {
            if (!string.IsNullOrWhiteSpace(script))
            {
                var elements = GetElementsFromString(script);

                int row = 0; //? row hehe
                int col = 0; // ou maybe this is col hehe


                IsQueueScope = false;
                IsContactScope = false;
                var countCarrot = script.Count();
                // A caret past the end of the script gives max 0, so the scan is skipped and the
                // first cell, "c0r0", is chosen with both scopes cleared.
                int max = script == null ? 0 : countCarrot < carrot ? 0 : carrot;
                for (int i = 0; i < max; i++)
                {
                    if (script[i] == '|')
                    {
                        col++;
                    }

                    // The length guard keeps Substring inside the string; a "<br>" starts a new
                    // row and resets the column, matching the token handling in GenerateScript.
                    if (i + 4 < countCarrot && script.Substring(i, 4) == "<br>")
                    {
                        row++;
                        col = 0;
                    }

                    if (i <= carrot)
                    {
                        // The last opening or closing tag of each kind before the caret decides
                        // its flag; tags are not counted, so nested blocks of the same kind are
                        // not tracked.
                        if (i + 6 < countCarrot && script.Substring(i, 6) == "<queue")
                        {
                            IsQueueScope = true;
                        }

                        if (i + 8 < countCarrot && script.Substring(i, 8) == "</queue>")
                        {
                            IsQueueScope = false;
                        }
                    }

                    if (i <= carrot)
                    {
                        // Only "<contact " with its trailing space opens the block, the same form
                        // GetElementsFromString splits on.
                        if (i + 9 < countCarrot && script.Substring(i, 9) == "<contact ")
                        {
                            IsContactScope = true;
                        }

                        if (i + 10 < countCarrot && script.Substring(i, 10) == "</contact>")
                        {
                            IsContactScope = false;
                        }
                    }

                    if (i <= carrot)
                    {
                        // "<top" followed by anything but '>' is the "<top N>" scope tag, which
                        // offers the custom contact names; plain "<top>" is the vertical alignment
                        // tag and leaves the scope alone.
                        if (i + 4 < countCarrot && script.Substring(i, 4) == "<top" && script[i + 4] != '>')
                        {
                            IsContactScope = true;
                        }

                        if (i + 6 < countCarrot && script.Substring(i, 6) == "</top>")
                        {
                            IsContactScope = false;
                        }
                    }
                }

                // Cleared before the search, so when no panel has the computed name nothing is
                // kept lit by Panel_MouseLeave.
                _workingPanel = null;

                var wp = grid.Children.Cast<UIElement>().Where(e => e is DockPanel);
                if (wp != null)
                {
                    foreach (var panel in wp)
                    {
                        DockPanel panelDock = panel as DockPanel;
                        if (panelDock.Name == ("c" + col.ToString() + "r" + row.ToString()).ToString())
                        {
                            _workingPanel = panelDock;
                            // The caret's cell and any cell under the mouse get the translucent
                            // white; every other panel is reset, which removes the highlight from
                            // the previous caret cell.
                            panelDock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#60FFFFFF");
                        }
                        else if(panelDock.IsMouseOver)
                        {
                            panelDock.Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#60FFFFFF");
                        }
                        else {
                            panelDock.Background = Brushes.Transparent;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from the tokens: SetupCells first makes the row and column definitions
        /// and one DockPanel per cell, then each token either moves the position, changes a style
        /// or scope setting that holds until its closing tag, or becomes an element placed in the
        /// current cell. Settings are plain state, not a stack, so a closing tag resets to the
        /// default rather than to an outer value: "&lt;font 20&gt;&lt;font 30&gt;x&lt;/font&gt;y"
        /// draws y at 16.
        /// </summary>
        private static void GenerateScript(List<string> elements, Grid grid, bool dummy, IValueConverter converter)
        {
            // Clearing removes the DockPanels and borders of an earlier build, so old content
            // never mixes with the new cells.
            if (grid.Children.Count > 0)
            {
                grid.RowDefinitions.Clear();
                grid.ColumnDefinitions.Clear();
                grid.Children.Clear();
            }

            SetupCells(elements, grid, dummy);

            int row = 0; //? row hehe
            int col = 0; // ou maybe this is col hehe

            int settingFontSize = 16;
            int settingColumnSpan = 1;
            int settingRowSpan = 1;

            string queue = null;
            string contact = null;
            string top = null;

            bool settingBold = false;
            bool settingItalic = false;
            bool settingUnderline = false;

            HorizontalAlignment horizontal = HorizontalAlignment.Left;
            VerticalAlignment vertical = VerticalAlignment.Center;

            foreach (var element in elements)
            {
                int fs = 0;
                int cs = 1;
                int rs = 1;

                if (element == "|")
                {
                    col++;
                }
                else if (element == "<br>")
                {
                    col = 0;
                    row++;
                    // An empty TextBlock is added to the first cell of each new row, which also
                    // applies the current span settings to that cell's panel.
                    AddElementToGrid(grid, new TextBlock(), row, col, settingColumnSpan, settingRowSpan, false);
                }
                else if (element.Contains("<font") && Int32.TryParse(element.Replace("<font", "").Replace(">", "").Trim(), out fs))
                {
                    settingFontSize = fs;
                }
                else if (element == "</font>")
                {
                    settingFontSize = 16;
                }
                else if (element.Contains("<queue"))
                {
                    // The text between "<queue" and ">" is kept as the key in the binding path,
                    // e.g. "<queue 3>" gives "3", and "<%CallsTaken%>" then binds to
                    // "QueuesCallsTaken[3].CallsTaken".
                    queue = element.Replace("<queue", "").Replace(">", "").Trim();
                }
                else if (element == "</queue>")
                {
                    queue = null;
                }
                else if (element.Contains("<contact "))
                {
                    contact = element.Replace("<contact ", "").Replace(">", "").Trim();
                }
                else if (element == "</contact>")
                {
                    contact = null;
                }
                else if (element.Contains("<top") && element != "<top>")
                {
                    top = element.Replace("<top", "").Replace(">", "").Trim();
                }
                else if (element == "</top>" && top != null)
                {
                    top = null;
                }
                else if (element.Contains("<columnspan") && Int32.TryParse(element.Replace("<columnspan", "").Replace(">", "").Trim(), out cs))
                {
                    // Zero or a negative span falls back to 1; WPF rejects spans below 1.
                    settingColumnSpan = cs > 0 ? cs : 1;
                }
                else if (element == "</columnspan>")
                {
                    settingColumnSpan = 1;
                }
                else if (element.Contains("<rowspan") && Int32.TryParse(element.Replace("<rowspan", "").Replace(">", "").Trim(), out rs))
                {
                    settingRowSpan = rs > 0 ? rs : 1;
                }
                else if (element == "</rowspan>")
                {
                    settingRowSpan = 1;
                }
                else if (element == "<center>")
                {
                    horizontal = HorizontalAlignment.Center;
                }
                else if (element == "</center>")
                {
                    horizontal = HorizontalAlignment.Left;
                }
                else if (element == "<right>")
                {
                    horizontal = HorizontalAlignment.Right;
                }
                else if (element == "</right>")
                {
                    horizontal = HorizontalAlignment.Left;
                }
                else if (element == "<top>")
                {
                    vertical = VerticalAlignment.Top;
                }
                else if (element == "</top>")
                {
                    vertical = VerticalAlignment.Center;
                }
                else if (element == "<bottom>")
                {
                    vertical = VerticalAlignment.Bottom;
                }
                else if (element == "</bottom>")
                {
                    vertical = VerticalAlignment.Center;
                }
                else if (element == "<bold>")
                {
                    settingBold = true;
                }
                else if (element == "</bold>")
                {
                    settingBold = false;
                }
                else if (element == "<italic>")
                {
                    settingItalic = true;
                }
                else if (element == "</italic>")
                {
                    settingItalic = false;
                }
                else if (element == "<underline>")
                {
                    settingUnderline = true;
                }
                else if (element == "</underline>")
                {
                    settingUnderline = false;
                }
                else
                {
                    // Only names containing Talktime, Holdtime or DNDElapsed get the caller's
                    // converter; every other element is given null, which CreateUIElemetFromString
                    // replaces with a TranslateStringConverter.
                    var ele = CreateUIElemetFromString(element, settingFontSize, settingBold, settingItalic, settingUnderline, queue, contact, top, horizontal, vertical, dummy,
                        (element.Contains("Talktime") || element.Contains("Holdtime") || element.Contains("DNDElapsed")) ? converter : null);

                    // Blank text yields null and is skipped; a Separator bypasses the cell panels
                    // so it can stretch across the row.
                    if (ele != null)
                        AddElementToGrid(grid, ele, row, col, settingColumnSpan, settingRowSpan, ele is Separator);
                }
            }
        }

        /// <summary>
        /// Splits on CRLF, drops the empty pieces and joins the rest, so every line break is
        /// removed, not only a leading one: "\r\nAbc\r\nDef" becomes "AbcDef". Text made only of
        /// line breaks gives null.
        /// </summary>
        static string RemoveStartingNewline(string text)
        {
            string t = "";
            string[] removeNewline = text.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);

            var firstItemMissing = removeNewline.Count();
            if (firstItemMissing > 1)
            {
                for (int v = 0; v < firstItemMissing; v++)
                {
                    t += removeNewline[v];
                }
            }
            else
            {
                t = removeNewline.FirstOrDefault();
            }

            return t;
        }

        /// <summary>
        /// Puts an element either straight into the grid or into the DockPanel named
        /// "c{column}r{row}". In the panel case the spans are set on the panel, so the last element
        /// added to a cell decides how far that cell reaches; when no panel has that name the
        /// element is not added.
        /// </summary>
        private static void AddElementToGrid(Grid grid, UIElement element, int row, int column, int columnSpan, int rowSpan, bool bypassStackpanel)
        {
            if (bypassStackpanel)
            {
                Grid.SetColumnSpan(element, columnSpan);
                Grid.SetRowSpan(element, rowSpan);
                Grid.SetRow(element, row);
                Grid.SetColumn(element, column);
                // This later call leaves a column span of 99, so a bypassing element such as the
                // "---" separator covers every column from its start; Grid clamps a span that runs
                // past the last column.
                Grid.SetColumnSpan(element, 99);
                grid.Children.Add(element);
            }
            else
            {
                UIElement cellPanel = grid.Children.Cast<UIElement>().FirstOrDefault(e => e is DockPanel && (e as DockPanel).Name == ("c" + column.ToString() + "r" + row.ToString()).ToString());
                if (cellPanel != null && cellPanel is DockPanel)
                {
                    Grid.SetColumnSpan(cellPanel, columnSpan);
                    Grid.SetRowSpan(cellPanel, rowSpan);
                    (cellPanel as DockPanel).Children.Add(element);
                }
            }
        }

        /// <summary>
        /// Sizes the grid from the tokens: columns are the most "|" tokens in any one row plus one,
        /// rows are the "&lt;br&gt;" tokens plus one. Example: "A|B|C&lt;br&gt;D" gives 3 columns
        /// and 2 rows. Columns share the width equally; rows take the height of their content.
        /// </summary>
        private static void SetupCells(List<string> elements, Grid grid, bool dummy)
        {
            int maxRow = 0;
            int maxCol = 0;

            int countCols = 0;

            // figure out max rows and cols
            foreach (var element in elements)
            {

                if (element == "|")
                {
                    maxCol++;
                    countCols = maxCol > countCols ? maxCol : countCols;
                }

                if (element == "<br>")
                {
                    maxCol = 0;
                    maxRow++;
                }
            }

            maxCol = countCols;

            //set up the cells
            for (int c = 0; c < maxCol + 1; c++)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int r = 0; r < maxRow + 1; r++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            // Design mode draws the lines: one border gives the outer top and left edges and each
            // cell's border adds its right and bottom edge, so neighbouring cells never draw a
            // double line.
            if (dummy)
            {
                //background border
                Border borderBack = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1, 1, 0, 0), SnapsToDevicePixels = true };
                Grid.SetColumnSpan(borderBack, maxCol + 1);
                Grid.SetRowSpan(borderBack, maxRow + 1);
                grid.Children.Add(borderBack);

                for (int col = 0; col < maxCol + 1; col++)
                {
                    for (int row = 0; row < maxRow + 1; row++)
                    {
                        Border innerBorder = new Border { BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(0, 0, 1, 1), SnapsToDevicePixels = true };
                        Grid.SetColumn(innerBorder, col);
                        Grid.SetRow(innerBorder, row);
                        grid.Children.Add(innerBorder);
                    }
                }
            }



            // Panels are added after the borders so they sit above them; the name "c{col}r{row}"
            // is the only link AddElementToGrid and HighLightWorkArea use to find a cell.
            for (int col = 0; col < maxCol + 1; col++)
            {
                for (int row = 0; row < maxRow + 1; row++)
                {
                    DockPanel cellPanel = new DockPanel { Name = ("c" + col.ToString() + "r" + row.ToString()).ToString(), HorizontalAlignment = HorizontalAlignment.Stretch };

                    if (dummy)
                    {
                        cellPanel.MouseUp += Panel_MouseUp;
                        cellPanel.MouseEnter += Panel_MouseEnter;
                        cellPanel.MouseLeave += Panel_MouseLeave;
                    }

                    Grid.SetColumn(cellPanel, col);
                    Grid.SetRow(cellPanel, row);
                    grid.Children.Add(cellPanel);
                }
            }
        }

        /// <summary>
        /// The caret's cell keeps its highlight when the mouse leaves; other cells go back to
        /// transparent.
        /// </summary>
        private static void Panel_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender != _workingPanel)
                (sender as DockPanel).Background = Brushes.Transparent;
        }

        private static void Panel_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as DockPanel).Background = (SolidColorBrush)new BrushConverter().ConvertFromString("#60FFFFFF");
        }

        /// <summary>
        /// Reads the cell from the panel's attached Grid.Column and Grid.Row, set in SetupCells,
        /// and passes column first, then row.
        /// </summary>
        private static void Panel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var column = Grid.GetColumn(sender as UIElement);
            var row = Grid.GetRow(sender as UIElement);

            if (CellClickedEvent != null)
                CellClickedEvent(column, row);
        }

        /// <summary>
        /// Turns one text token into a control using the current style settings. "&lt;%Name%&gt;"
        /// with at least one character between the markers becomes a TextBlock whose Text is bound
        /// to a path built from the open scope, "---" becomes a black Separator, and any other
        /// non-blank token becomes a TextBlock showing the token itself. Blank or whitespace tokens
        /// give null.
        /// </summary>
        private static UIElement CreateUIElemetFromString(string element, int fontSize, bool bold, bool italic, bool underline, string queue, string contact, string top, HorizontalAlignment horizontalt, VerticalAlignment vertical, bool dummy, IValueConverter converter)
        {
            if (converter == null)
                converter = new TranslateStringConverter();

            UIElement ui = null;
            if (!string.IsNullOrWhiteSpace(element))
            {
                var length = element.Count();
                if (length > 4 && element[0] == '<' && element[1] == '%' && element[length - 2] == '%' && element.Last() == '>')
                {


                    ui = new TextBlock { FontSize = fontSize, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, FontStyle = italic ? FontStyles.Italic : FontStyles.Normal, HorizontalAlignment = horizontalt, VerticalAlignment = vertical,
                        TextDecorations = underline ? new TextDecorationCollection(new List<TextDecoration> { new TextDecoration { Location = TextDecorationLocation.Underline, Pen = new Pen(Brushes.Black, 1) } }) : new TextDecorationCollection() };

                    string propName = "";

                    // Outside any scope the path depends on the working object's type, e.g.
                    // "<%Calls%>" on an OverviewQueue binds to "QueueElement.Calls"; DNDLast on
                    // the contact view model is bound without the "Contact." prefix.
                    if (queue == null && contact == null && top==null)
                    {
                        if (workingObject is OverviewQueue)
                        {
                            propName = "QueueElement." + element.Replace("<%", "").Replace("%>", "");
                        }
                        else if (workingObject is OverviewContactViewModel)
                        {
                            propName = (element.Contains("DNDLast") ? "" : "Contact.") + element.Replace("<%", "").Replace("%>", "");
                        }
                        else if (workingObject is OverviewCustomViewModel)
                        {
                            propName = element.Replace("<%", "").Replace("%>", "");
                        }
                    }
                    else if (queue != null)
                    {
                        propName = "QueuesCallsTaken[" + queue + "]." + element.Replace("<%", "").Replace("%>", "");
                    }
                    else if (contact != null)
                    {
                        propName = "CustomContactsInfo[" + contact + "]." + element.Replace("<%", "").Replace("%>", "");
                    }
                    else if (top != null)
                    {
                        propName = "Tops[" + top + "]." + element.Replace("<%", "").Replace("%>", "");
                    }

                    (ui as TextBlock).SetBinding(TextBlock.TextProperty, new Binding(propName) { Converter = converter}); 
                }
                else if (length == 3 && element[0] == '-' && element[1] == '-' && element[2] == '-')
                {
                    ui = new Separator { Background = Brushes.Black, SnapsToDevicePixels = true };
                }
                else
                {
                    ui = new TextBlock { FontSize = fontSize, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal, FontStyle = italic ? FontStyles.Italic : FontStyles.Normal, Text = element, HorizontalAlignment = horizontalt, VerticalAlignment = vertical,
                        TextDecorations = underline ? new TextDecorationCollection(new List<TextDecoration> { new TextDecoration { Location = TextDecorationLocation.Underline, Pen = new Pen(Brushes.Black, 1) } }) : new TextDecorationCollection() };
                }
            }

            return ui;
        }

        /// <summary>
        /// Tokenizes a script: every tag and separator becomes its own token and the text between
        /// them another, with blank text dropped. "&lt;%", "%&gt;" and the parts of "&lt;font
        /// N&gt;", "&lt;columnspan N&gt;", "&lt;rowspan N&gt;", "&lt;queue X&gt;", "&lt;contact
        /// X&gt;" and "&lt;top X&gt;" are joined back by SplitAndKeep. A blank script gives an
        /// empty list.
        /// </summary>
        public static List<string> GetElementsFromString(string script)
        {
            List<string> elements = new List<string>();
            if (!string.IsNullOrWhiteSpace(script))
            {
                // Separators are tried in this order at each position and the first match wins, so
                // "<top>" is listed before "<top"; a matched tag is skipped whole, so the lone ">"
                // only splits off the end of open-ended tags such as "<font".
                elements = SplitAndKeep(script, new[] {
                    "|", "<br>", "<%", "%>", "<center>", "</center>", "<right>", "</right>", "<top>", "</top>", "</font>", "<font", ">", "<bold>", "</bold>",
                    "<italic>", "</italic>", "<underline>", "</underline>", "<columnspan", "</columnspan>", "<rowspan", "</rowspan>", "<bottom>", "</bottom>", "<queue", "</queue>", "<contact ", "</contact>", "<top", "</top>" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            return elements;
        }

        /// <summary>
        /// Splits source at every separator while keeping the separators as tokens. On a match, the
        /// text since the last split (line breaks removed by RemoveStartingNewline, blank text
        /// dropped under RemoveEmptyEntries) and then the separator are appended, and the scan
        /// jumps past the separator. Later passes join pieces back. Example: "&lt;font
        /// 20&gt;Hi|&lt;%Calls%&gt;" first gives "&lt;font", " 20", "&gt;", "Hi", "|", "&lt;%",
        /// "Calls", "%&gt;" and ends as "&lt;font 20&gt;", "Hi", "|", "&lt;%Calls%&gt;".
        /// </summary>
        private static List<string> SplitAndKeep(string source, string[] seperators, StringSplitOptions option)
        {
            var result = new List<string>();
            int LastSplitLocation = 0;
            int sourceCount = source.Count();
            for (int i = 0; i < sourceCount; i++)
            {
                bool matchFound = false;
                // TakeWhile stops the loop once a separator has matched here, so at most one
                // separator is taken per position.
                foreach (var s in seperators.TakeWhile(s => !matchFound))
                {
                    var stringCount = s.Count();
                    bool textMatch = true;
                    int textMatchCount = 0;
                    // Compares character by character and stops at the end of source, so a
                    // separator cut off by the end fails the count check below.
                    while (textMatchCount < stringCount && (i + textMatchCount < sourceCount) && textMatch)
                    {
                        textMatch = source[i + textMatchCount] == s[textMatchCount] ? textMatch : false;
                        textMatchCount++;
                    }
                    if (textMatch && textMatchCount == stringCount)
                    {
                        var bottom = sourceCount;
                        if (bottom >= LastSplitLocation + (i - LastSplitLocation))
                        {
                            var text = source.Substring(LastSplitLocation, i - LastSplitLocation);
                            if (option == StringSplitOptions.None || !string.IsNullOrWhiteSpace(text))
                            {
                                result.Add(RemoveStartingNewline(text));
                            }
                        }
                        result.Add(s);
                        // Moves past the separator; the loop's own increment supplies the last
                        // step, and LastSplitLocation marks where the next text begins.
                        i += stringCount - 1;
                        LastSplitLocation = i + 1;
                        matchFound = true;
                    }
                }
            }
            // Text after the last separator is added as is, without removing its line breaks, when
            // it is not blank.
            if (LastSplitLocation < source.Count())
            {
                var text = source.Substring(LastSplitLocation, source.Count() - LastSplitLocation);

                if (LastSplitLocation != source.Count() && !string.IsNullOrWhiteSpace(text))
                    result.Add(text);
            }

            // A source that produced no tokens is returned whole as a single token.
            if (result.Count == 0)
                result.Add(source);

            // Glues each "%>" onto the token before it, then each "<%" onto the token after it, so
            // "<%", "Calls", "%>" becomes the single token "<%Calls%>".
            for (int i = 1; i < result.Count; i++)
            {
                if (result[i] == "%>")
                {
                    result[i - 1] += "%>";
                    result.RemoveAt(i);
                }
            }

            for (int i = 0; i < result.Count - 1; i++)
            {
                if (result[i] == "<%")
                {
                    result[i + 1] = "<%" + result[i + 1];
                    result.RemoveAt(i);
                }
            }

            // Rejoins tags that carry a value: "<font", the value text and ">" become one token
            // such as "<font 20>", which GenerateScript parses by stripping the tag name and ">".
            // The loops below do the same for the span, queue, contact and top tags.
            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<font")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<columnspan")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<rowspan")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<queue")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<contact ")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            for (int i = 2; i < result.Count; i++)
            {
                if (result[i] == ">" && result[i - 2] == "<top")
                {
                    result[i - 2] += result[i - 1] + result[i];
                    result.RemoveAt(i);
                    result.RemoveAt(i - 1);
                }
            }

            return result.ToList();
        }


    }
}
