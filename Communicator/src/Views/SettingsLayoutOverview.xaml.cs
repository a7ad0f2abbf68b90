/*
 * Drives a script editor window whose text GenerateGridFromScript renders into a preview grid. The
 * view model's QueueScript, ContactScript and CustomScript are checked in that order to pick the
 * source. Typing requests a rebuild through a 700 ms one-shot debounce timer, while the update
 * button, F5, the accept button and checkbox changes rebuild at once. Caret moves in the script
 * box highlight the matching grid area and open one of three lazily built popups: property names
 * after "<%", contact names inside "<contact " or property names inside "<top". Clicking a grid
 * cell moves the caret back to that cell's text.
 */
using Communicator.Converters;
using Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using ViewModels;
using ViewModels.Handlers;
using Button = System.Windows.Controls.Button;

namespace Communicator.Views
{
    public partial class SettingsLayoutOverview : Window
    {
        /// <summary>
        /// Stays null until the DataContext is an OverviewViewModel; the timer, grid-load and
        /// selection handlers check it before use.
        /// </summary>
        private OverviewViewModel ViewModel = null;
        /// <summary>
        /// Kept so that a repeat request restores and activates the same helper window instead of
        /// opening another while it is still loaded.
        /// </summary>
        private ScriptHelperWindow helperWindow = null;
        /// <summary>
        /// Pending debounce timer for preview rebuilds; each GenerateGrid call replaces it, and it
        /// is cleared after it fires.
        /// </summary>
        private System.Timers.Timer _typingTimer = null;

        /// <summary>
        /// Backing fields for the lazy popup properties below. Setting one to null after closing
        /// makes the next access rebuild that popup, which is how the contact and top lists pick up
        /// the current search text.
        /// </summary>
        private Popup _propertiesPopup;
        private Popup _contactsPopup;
        private Popup _topsPopup;

        /// <summary>
        /// Text typed after "&lt;contact " or "&lt;top" up to the caret, or null when the caret is
        /// outside such a tag; see InsideContactScope and InsideTopScope.
        /// </summary>
        private string contactSearch = "";
        private string topsSearch = "";

        public SettingsLayoutOverview()
        {
            this.DataContextChanged += SettingsLayoutOverview_DataContextChanged;
            Closing += SettingsLayoutOverview_Closing;
            StateChanged += SettingsLayoutOverview_StateChanged;
            InitializeComponent();
        }

        private void SettingsLayoutOverview_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only one script kind gets the regenerate callback, chosen in the same QueueScript,
            // ContactScript, CustomScript order that the preview code uses.
            if (this.DataContext != null && this.DataContext is OverviewViewModel)
            {
                ViewModel = this.DataContext as OverviewViewModel;
                ViewModel.CloseScriptWindowAction = new Action(CustomClose);

                if (ViewModel.QueueScript != null) ViewModel.QueueScript.GenerateGridAction = new Action(GenerateGrid);
                else if (ViewModel.ContactScript != null) ViewModel.ContactScript.GenerateGridAction = new Action(GenerateGrid);
                else if (ViewModel.CustomScript != null) ViewModel.CustomScript.GenerateGridAction = new Action(GenerateGrid);

                ViewModel.OpenScriptHelperWindowAction = new Action(OpenScriptHelperWindow);

            }
        }

        /// <summary>
        /// Closes and discards the properties popup on minimize, because a Popup is shown in its
        /// own window and does not follow the owner's minimize.
        /// </summary>
        private void SettingsLayoutOverview_StateChanged(object sender, EventArgs e)
        {
            if(WindowState == WindowState.Minimized)
            {
                PropertiesPopup.IsOpen = false;
                _propertiesPopup = null;
            }
        }

        /// <summary>
        /// Closes the properties popup as the window closes.
        /// </summary>
        private void SettingsLayoutOverview_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (PropertiesPopup.IsOpen)
            {
                PropertiesPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Posted to the dispatcher, so it can be raised from any thread. A closed window reports
        /// IsLoaded false, so a new helper is created only when none exists or the last one was
        /// closed; otherwise the existing one is restored from minimized and brought to the front.
        /// </summary>
        private void OpenScriptHelperWindow()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                if (helperWindow == null || !helperWindow.IsLoaded)
                {
                    helperWindow = new ScriptHelperWindow();
                    helperWindow.Owner = this;
                    helperWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    helperWindow.Show();
                }
                else
                {
                    helperWindow.WindowState = System.Windows.WindowState.Normal;
                    helperWindow.Activate();
                }
            }));
        }

        /// <summary>
        /// BeginInvoke defers Close until the caller's current dispatcher work is done and lets the
        /// action be called off the UI thread.
        /// </summary>
        private void CustomClose()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                this.Close();
            }));
        }

        /// <summary>
        /// Each call restarts a 700 ms one-shot countdown. Calls at 0, 300 and 600 ms stop the
        /// first two timers, so only one rebuild runs, at 1300 ms, 700 ms after the last call.
        /// </summary>
        private void GenerateGrid()
        {
            if (_typingTimer != null)
            {
                _typingTimer.Stop();
                _typingTimer.Dispose();
                _typingTimer = null;
            }
            _typingTimer = new System.Timers.Timer(700);
            _typingTimer.AutoReset = false;
            _typingTimer.Elapsed += _typingTimer_Elapsed;
            _typingTimer.Enabled = true;
            _typingTimer.Start();
        }

        /// <summary>
        /// Copies the box text into ViewModel.Script before rebuilding, then stores the parse
        /// errors the builder returns. Used by the explicit triggers: the update button, F5, the
        /// accept button and the checkbox.
        /// </summary>
        private void UpdatePreview()
        {
            this.Dispatcher.BeginInvoke(new Action(delegate ()
            {
                ViewModel.Script = scriptBox.Text;
                // Queue and contact previews format seconds as minutes through the converter; the
                // custom preview gets no converter.
                if (ViewModel.QueueScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.QueueScript, true, new SecondsToMinutesStringConverter());
                else if (ViewModel.ContactScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.ContactScript, true, new SecondsToMinutesStringConverter());
                else if (ViewModel.CustomScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.CustomScript, true, null);
            }));
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, so the grid work is posted to the dispatcher. It
        /// renders ViewModel.Script as it stands, without reading scriptBox, and then returns focus
        /// to the script box.
        /// </summary>
        private void _typingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (ViewModel != null)
            {
                this.Dispatcher.BeginInvoke(new Action(delegate ()
                {
                    if (ViewModel.QueueScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.QueueScript, true, new SecondsToMinutesStringConverter());
                    else if (ViewModel.ContactScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.ContactScript, true, new SecondsToMinutesStringConverter());
                    else if (ViewModel.CustomScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.CustomScript, true, null);

                    _typingTimer = null;

                    scriptBox.Focus();
                }));
            }
            else
            {
                _typingTimer = null;
            }
        }

        private void PreviewGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                if (ViewModel.QueueScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.QueueScript, true, new SecondsToMinutesStringConverter());
                else if (ViewModel.ContactScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.ContactScript, true, new SecondsToMinutesStringConverter());
                else if (ViewModel.CustomScript != null) ViewModel.ScriptErrors = GenerateGridFromScript.SetupGrid(PreviewGrid, ViewModel.Script, ViewModel.CustomScript, true, null);
                // CellClickedEvent is static, so this handler is added again each time the grid
                // raises Loaded.
                GenerateGridFromScript.CellClickedEvent += GenerateGridFromScript_CellClickedEvent;
            }
        }

        /// <summary>
        /// Maps a clicked cell back to a caret position, treating "&lt;br&gt;" (4 characters) as
        /// the row break and '|' as the cell break.
        /// </summary>
        private void GenerateGridFromScript_CellClickedEvent(int colunm, int row)
        {
            string[] array = scriptBox.Text.Split(new string[] { "<br>" }, StringSplitOptions.None);
            int index = 0;
            int i = 0;
            // Sums the lengths of the rows before the target row, plus 4 for each separator.
            for (int m = array.Count(); i < row && i < m; i++)
            {
                index += array[i].Count() + 4;
            }
            // When the row number is past the last row, i stops at the row count, this block is
            // skipped and the caret goes to the end of the summed rows.
            if (i == row)
            {
                string[] array2 = array[i].Split('|');
                int j = 0;
                for (int n = array2.Count(); j < colunm && j < n; j++)
                {
                    index += array2[j].Count();
                }
                // Adds one for each '|' passed, or one less when the column is past the last cell,
                // which leaves the caret at the row end. Example: text "a|bc<br>de|f" with row 1
                // and column 1: the rows give 4+4=8, cell "de" adds 2, then +1 gives 11, the index
                // of "f". Column 5 gives 8+3+1=12, just after "f".
                index += array2.Count() > colunm ? j : j - 1;
            }
            scriptBox.Focus();
            Keyboard.Focus(scriptBox);
            scriptBox.CaretIndex = index;
        }

        /// <summary>
        /// Built with one button per available property, and each click inserts that property at
        /// the caret. PreviewKeyDown on the list handles leaving it with Up or Escape.
        /// </summary>
        private Popup PropertiesPopup
        {
            get
            {
                if (_propertiesPopup == null)
                {
                    _propertiesPopup = new Popup();
                    ItemsControl container = new ItemsControl() { Background = Brushes.LightGray };
                    foreach (string name in GenerateGridFromScript.AvailablesProperties)
                    {
                        Button btn = new Button()
                        {
                            Content = name,
                            Background = Brushes.Transparent,
                            BorderBrush = Brushes.Black,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            MinWidth = 100,
                            Focusable = true
                        };
                        btn.Click += Button_Click;
                        container.Items.Add(btn);
                    }
                    container.PreviewKeyDown += Panel_PreviewKeyDown;

                    _propertiesPopup.Child = container;
                }

                return _propertiesPopup;
            }
        }

        /// <summary>
        /// Lists at most 10 employees with a nonzero DTO ID whose name contains contactSearch,
        /// ignoring case. The text is green only when exactly one employee matches overall,
        /// otherwise orange-red. The popup is not hit-testable, so it only shows suggestions.
        /// </summary>
        private Popup ContactsPopup
        {
            get
            {
                if (_contactsPopup == null)
                {
                    _contactsPopup = new Popup()
                    {
                        IsHitTestVisible = false,
                        AllowsTransparency = true,
                    };

                    ItemsControl container = new ItemsControl()
                    {
                        Background = Brushes.DimGray,
                        BorderThickness = new Thickness(1),
                        BorderBrush = Brushes.DarkBlue
                    };

                    // Needs ViewModel and its GlobalProperty chain set; within this window the
                    // getter is reached only from the selection handler, which checks ViewModel
                    // first.
                    var employees = ViewModel.GlobalProperty.CurrentContext.DataContext.ContactElements.AsEnumerable().OfType<EmployeeElement>();

                    var availableContacts = employees.Where((e) => e.DTO.ID != 0 && NameMatch(e.Name, contactSearch));

                    // Counted before Take, so 12 matches show 10 names in orange-red.
                    var count = availableContacts.Count();

                    foreach (EmployeeElement emp in availableContacts.Take(10))
                    {
                        TextBlock tb = new TextBlock()
                        {
                            Text = emp.Name,
                            Background = Brushes.Transparent,
                            Foreground = count == 1 ? Brushes.Chartreuse : Brushes.OrangeRed,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            FontStyle = FontStyles.Italic,
                            MinWidth = 100,
                            Focusable = true,
                            Margin = new Thickness(5, 0, 0, 5)
                        };
                        container.Items.Add(tb);
                    }

                    _contactsPopup.Child = container;
                }

                return _contactsPopup;
            }
        }

        /// <summary>
        /// Same look as the contact list, but lists every available property whose name contains
        /// topsSearch, ignoring case, with no limit.
        /// </summary>
        private Popup TopsPopup
        {
            get
            {
                if (_topsPopup == null)
                {
                    _topsPopup = new Popup()
                    {
                        IsHitTestVisible = false,
                        AllowsTransparency = true,
                    };

                    ItemsControl container = new ItemsControl()
                    {
                        Background = Brushes.DimGray,
                        BorderThickness = new Thickness(1),
                        BorderBrush = Brushes.DarkBlue
                    };

                    var availableTops = GenerateGridFromScript.AvailablesProperties.Where((p) => p.ToLower().Contains(topsSearch.ToLower()));

                    var count = availableTops.Count();

                    foreach (string p in availableTops)
                    {
                        TextBlock tb = new TextBlock()
                        {
                            Text = p,
                            Background = Brushes.Transparent,
                            Foreground = count == 1 ? Brushes.Chartreuse : Brushes.OrangeRed,
                            HorizontalAlignment = HorizontalAlignment.Stretch,
                            VerticalAlignment = VerticalAlignment.Stretch,
                            FontStyle = FontStyles.Italic,
                            MinWidth = 100,
                            Focusable = true,
                            Margin = new Thickness(5, 0, 0, 5)
                        };
                        container.Items.Add(tb);
                    }

                    _topsPopup.Child = container;
                }

                return _topsPopup;
            }
        }

        /// <summary>
        /// Acts only while the properties popup exists. Up on the first button returns focus to the
        /// script box and closes the popup, and Escape closes it from any button. Either way the
        /// popup is dropped, so the next use rebuilds it.
        /// </summary>
        private void Panel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (_propertiesPopup != null)
            {
                if (e.Key == Key.Up)
                {
                    ItemsControl container = PropertiesPopup.Child as ItemsControl;
                    // Only the first item is checked, so Up on later buttons is left to default
                    // handling.
                    UIElement firstItem = container.ItemContainerGenerator.ContainerFromIndex(0) as UIElement;
                    if (firstItem.IsKeyboardFocused)
                    {
                        scriptBox.Focus();
                        PropertiesPopup.IsOpen = false;
                        _propertiesPopup = null;
                    }
                }
                else if (e.Key == Key.Escape)
                {
                    PropertiesPopup.IsOpen = false;
                    _propertiesPopup = null;
                    scriptBox.Focus();
                }
            }
        }

        /// <summary>
        /// Runs on every caret or selection change. After highlighting the grid area under the
        /// caret, it opens at most one popup, checking in this order: "&lt;%" just before the
        /// caret, contact scope, then top scope. Otherwise it closes every popup.
        /// </summary>
        private void scriptBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null)
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    GenerateGridFromScript.HighLightWorkArea(scriptBox.Text, scriptBox.CaretIndex, PreviewGrid);
                }));

                contactSearch = InsideContactScope(scriptBox.CaretIndex, scriptBox.Text);
                topsSearch = InsideTopScope(scriptBox.CaretIndex, scriptBox.Text);

                // CaretIndex > 1 keeps the two-character Substring in range.
                if (scriptBox.CaretIndex > 1 && scriptBox.Text.Substring(scriptBox.CaretIndex - 2, 2) == "<%")
                {
                    if (_contactsPopup != null)
                    {
                        ContactsPopup.IsOpen = false;
                        _contactsPopup = null;
                    }
                    if (_topsPopup != null)
                    {
                        TopsPopup.IsOpen = false;
                        _topsPopup = null;
                    }

                    // Any shown properties popup is closed and discarded, then the getter
                    // recreates it, and it is placed below the character before the caret.
                    if (_propertiesPopup != null) _propertiesPopup.IsOpen = false;
                    _propertiesPopup = null;

                    PropertiesPopup.Placement = PlacementMode.Bottom;
                    PropertiesPopup.PlacementTarget = scriptBox;
                    PropertiesPopup.PlacementRectangle = scriptBox.GetRectFromCharacterIndex(scriptBox.CaretIndex - 1);
                    PropertiesPopup.IsOpen = true;
                }
                else if (contactSearch != null)
                {
                    if (_propertiesPopup != null)
                    {
                        PropertiesPopup.IsOpen = false;
                        _propertiesPopup = null;
                    }
                    if (_topsPopup != null)
                    {
                        TopsPopup.IsOpen = false;
                        _topsPopup = null;
                    }

                    // Rebuilt on every caret move inside the tag, so the list reflects the current
                    // contactSearch.
                    if (_contactsPopup != null) _contactsPopup.IsOpen = false;
                    _contactsPopup = null;

                    ContactsPopup.Placement = PlacementMode.Bottom;
                    ContactsPopup.PlacementTarget = scriptBox;
                    ContactsPopup.PlacementRectangle = scriptBox.GetRectFromCharacterIndex(scriptBox.CaretIndex - 1);
                    ContactsPopup.IsOpen = true;
                }
                else if (topsSearch != null)
                {
                    if (_propertiesPopup != null)
                    {
                        PropertiesPopup.IsOpen = false;
                        _propertiesPopup = null;
                    }
                    if (_contactsPopup != null)
                    {
                        ContactsPopup.IsOpen = false;
                        _contactsPopup = null;
                    }

                    // Same rebuild as the contact list, so the filter follows topsSearch.
                    if (_topsPopup != null) _topsPopup.IsOpen = false;
                    _topsPopup = null;

                    TopsPopup.Placement = PlacementMode.Bottom;
                    TopsPopup.PlacementTarget = scriptBox;
                    TopsPopup.PlacementRectangle = scriptBox.GetRectFromCharacterIndex(scriptBox.CaretIndex - 1);
                    TopsPopup.IsOpen = true;
                }
                else
                {
                    if (_propertiesPopup != null)
                    {
                        PropertiesPopup.IsOpen = false;
                        _propertiesPopup = null;
                    }
                    if (_contactsPopup != null)
                    {
                        ContactsPopup.IsOpen = false;
                        _contactsPopup = null;
                    }
                    if (_topsPopup != null)
                    {
                        TopsPopup.IsOpen = false;
                        _topsPopup = null;
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive substring test that returns false when either string is null. An empty
        /// str2 matches every name, so "&lt;contact " with nothing typed lists the first 10
        /// employees.
        /// </summary>
        private bool NameMatch(string str1, string str2)
        {
            if (str1 != null && str2 != null)
            {
                str1 = str1.ToLower();
                str2 = str2.ToLower();

                return str1.Contains(str2);
            }

            return false;
        }

        /// <summary>
        /// Scans from the start to 9 characters before the caret. Finding "&lt;contact " starts
        /// collection with an empty string, and each later step appends the character 8 ahead of j,
        /// covering the text from after the tag to the caret. A '&gt;' at position j resets the
        /// result to null. Example: "&lt;contact Jo" with caret 11: j=0 finds the tag, and j=1 and
        /// j=2 append "J" and "o", giving "Jo". With the caret at 9 the result is "", not null.
        /// </summary>
        private string InsideContactScope(int caret, string text)
        {
            string textTemp = null;
            for (int i = text.Count(), j = 0; j < i && j < caret - 8; j++)
            {
                if (j <= i - 9 && scriptBox.Text.Substring(j, 9) == "<contact ")
                {
                    if (textTemp == null) textTemp = "";
                }
                else if (j <= i - 9 && textTemp != null)
                {
                    textTemp += scriptBox.Text[j + 8].ToString();
                }

                if (scriptBox.Text[j] == '>')
                {
                    textTemp = null;
                }
            }

            // Returns the trimmed collected text, or null when no open tag precedes the caret.
            return textTemp != null ? textTemp.Trim() : null;
        }

        /// <summary>
        /// Same scan for "&lt;top", lagging 3 characters, except that the tag starts collection
        /// only when the caret is past it, '&gt;' is tested at i+3 and blank text yields null.
        /// Example: "&lt;top 5 sa" with caret 9 collects " 5 sa".
        /// </summary>
        private string InsideTopScope(int caret, string text)
        {
            string textTemp = null;
            int count = text.Count();
            for (int i = 0; i < count && i < caret - 3; i++)
            {
                if (i <= count - 4 && scriptBox.Text.Substring(i, 4) == "<top")
                {
                    if (textTemp == null && caret > i + 4) textTemp = "";
                }
                else if (i <= count - 4 && textTemp != null)
                {
                    textTemp += scriptBox.Text[i + 3].ToString();
                }

                if (scriptBox.Text[i + 3] == '>')
                {
                    textTemp = null;
                }
            }
            
            if (string.IsNullOrWhiteSpace(textTemp)) return null;
            else
            {
                // All digits are joined and removed as one substring, so " 5 sa" becomes "sa".
                // Digits that are not contiguous, as in "1 a 2" giving "12", are not found and
                // remain.
                string numbers = new string(textTemp.Where(c => char.IsNumber(c)).ToArray());
                return numbers.Any() ? textTemp.Replace(numbers, "").Trim() : textTemp.Trim();
            }
        }

        /// <summary>
        /// Inserts "&lt;%name%&gt;" at the caret. If the caret follows "&lt;%", those two
        /// characters are replaced rather than doubled. Example: "ab&lt;%" with caret 4 and
        /// property X becomes "ab&lt;%X%&gt;" with the caret at 7, right after the token.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is Button)
            {
                Button btn = sender as Button;

                string cnt = "<%" + btn.Content?.ToString() + "%>";

                int caretTemp = scriptBox.CaretIndex;

                if (caretTemp > 1 && scriptBox.Text[caretTemp - 1] == '%' && scriptBox.Text[caretTemp - 2] == '<')
                {
                    scriptBox.Text = scriptBox.Text.Remove(caretTemp - 2, 2);
                    caretTemp -= 2;
                }

                scriptBox.Text = scriptBox.Text.Insert(caretTemp, cnt);
                scriptBox.CaretIndex = caretTemp + cnt.Count();

                Keyboard.Focus(scriptBox);
            }
        }

        /// <summary>
        /// Builds one horizontal row: the bold generic text, the translated description, then the
        /// example in italics wrapped as "(e.g. ...)".
        /// </summary>
        private UIElement CustomTextBlock(string generic, string text, string example)
        {
            text = StaticTranslations.Instance.Translate(text);

            StackPanel container = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                Background = Brushes.Transparent
            };
            TextBlock firstTextblock = new TextBlock()
            {
                Text = generic,
                Margin = new Thickness(0,0,5,0),
                FontWeight = FontWeights.Bold
            };
            TextBlock secondTextblock = new TextBlock()
            {
                Text = text,
                Margin = new Thickness(0, 0, 5, 5),
                FontWeight = FontWeights.Normal
            };
            TextBlock thirdTextblock = new TextBlock()
            {
                Text = "(e.g. " + example + ")",
                Margin = new Thickness(0, 0, 5, 0),
                FontStyle = FontStyles.Italic
            };

            container.Children.Add(firstTextblock);
            container.Children.Add(secondTextblock);
            container.Children.Add(thirdTextblock);

            return container;
        }

        /// <summary>
        /// Toggles the properties popup above the clicked button. It reuses the cached popup,
        /// whereas the selection handler rebuilds it.
        /// </summary>
        private void Button_ClickVariable(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            PropertiesPopup.Placement = PlacementMode.Top;
            PropertiesPopup.PlacementTarget = btn;
            PropertiesPopup.IsOpen = !PropertiesPopup.IsOpen;
        }

        private void Button_Click_UpdatePreview(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                UpdatePreview();
            }
        }

        /// <summary>
        /// Down arrow in the script box moves keyboard focus into the open properties list, and Up
        /// on its first button brings focus back.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && _propertiesPopup != null)
            {
                if (PropertiesPopup.Child != null && scriptBox.IsKeyboardFocused)
                {
                    Keyboard.ClearFocus();
                    Keyboard.Focus(PropertiesPopup.Child);
                }
            }
        }

        private void AcceptButton_Click(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            UpdatePreview();
        }
    }
}
