/*
 * Shows a board of Rows by Columns cells, where each cell is a Grid inside mainGrid that holds
 * either a placeholder or one contact, queue or custom control. When the DataContext becomes an
 * OverviewViewModel, the window hands it delegates so the view model can ask for a grid rebuild,
 * dialogs, placement, fullscreen or close. GenerateGrid rebuilds every cell and places controls at
 * their stored row and column, then applies stored spans through UpdateCell. Drag and drop, the
 * cell context menus and UpdateCell change the visual cells first and then call the view model's
 * Add, Move, Remove or ChangeCell methods, keeping both in step. Window bounds and fullscreen
 * state come from the current company's overview settings and are written back when the window
 * closes.
 */
using Models.Overview;
using Communicator.Views;
using Communicator.Views.Overview;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Models;
using Models.Settings;
using Models.Tree.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ViewModels;
using ViewModels.Handlers;
using ViewModels.Messages;
using Timer = System.Timers.Timer;

namespace Communicator.Windows
{
    /// <summary>
    /// Interaction logic for OverviewWindow.xaml
    /// </summary>
    public partial class OverviewWindow : Window
    {
        /// <summary>
        /// Window-relative point of the last left-button press, recorded by the preview handler;
        /// the mouse-move handler measures the distance from here to decide when a drag starts.
        /// </summary>
        private Point _startpoint;
        /// <summary>
        /// Set only when DataContext becomes an OverviewViewModel; most members dereference it
        /// without a null check, so the DataContext must be assigned before the window loads or
        /// builds its grid.
        /// </summary>
        private OverviewViewModel _viewModel;
        /// <summary>
        /// Holds the menu built by the latest ResetContextMenu call; each call replaces it, and
        /// each cell keeps its own menu through grid.ContextMenu.
        /// </summary>
        private ContextMenu menu;

        /// <summary>
        /// One-shot timer that collapses the header two seconds after the mouse leaves it; a fresh
        /// instance is made on each leave, so the elapsed handler can ignore older ones.
        /// </summary>
        private Timer _autoHideHeaderViewTimer;

        /// <summary>
        /// A null Rows setting becomes 0, which gives a grid with no rows and therefore no cells.
        /// </summary>
        private int Rows => _viewModel.Settings.Rows.GetValueOrDefault();

        /// <summary>
        /// A null Columns setting becomes 0, which gives a grid with no columns and therefore no
        /// cells.
        /// </summary>
        private int Columns => _viewModel.Settings.Columns.GetValueOrDefault();

        /// <summary>
        /// DataContextChanged is hooked before InitializeComponent, so a DataContext assigned while
        /// the XAML loads still reaches the handler and wires up the view model delegates.
        /// </summary>
        public OverviewWindow()
        {
            DataContextChanged += OverviewWindow_DataContextChanged;
            InitializeComponent();
            DragEnter += InformationWindow_DragEnter;
            Drop += OverviewWindow_Drop;

            PreviewMouseLeftButtonDown += OverviewWindow_PreviewMouseLeftButtonDown;
            MouseMove += InformationWindow_MouseMove;
            Loaded += OnLoadedEvent;
        }

        /// <summary>
        /// Gives the view model callbacks into this window, letting it rebuild the grid, open the
        /// settings, script and color dialogs, place, close or toggle fullscreen without holding a
        /// reference to the window type. A DataContext of any other type leaves _viewModel and the
        /// delegates unchanged.
        /// </summary>
        private void OverviewWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is OverviewViewModel model)
            {
                _viewModel = model;
                _viewModel.GenerateGridAction = GenerateGrid;
                _viewModel.OpenSettingsViewAction = OpenSettingsWindow;
                _viewModel.PlaceOverview = PlaceOverviewWindow;
                _viewModel.CloseOverview = CustomClose;
                _viewModel.FullscreenAction = Fullscreen;
                _viewModel.OpenScriptWindowAction = OpenScriptWindow;
                _viewModel.OpenColorCodeWindowAction = OpenColorCodeWindow;
            }
        }

        /// <summary>
        /// CheckBeginInvokeOnUI runs the action at once when already on the UI thread and queues it
        /// otherwise, so the view model may call this from any thread.
        /// </summary>
        private void OpenColorCodeWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => new EditQueueColorCodeWindow { Owner = this }.ShowDialog());
        }

        /// <summary>
        /// Opens the layout settings dialog modally, centered on this window, through the UI
        /// dispatcher so a call from a background thread is safe.
        /// </summary>
        private void OpenScriptWindow()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                var v = new SettingsLayoutOverview
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                v.ShowDialog();
            });
        }

        /// <summary>
        /// Switches between borderless topmost fullscreen and the normal framed window. Leaving
        /// fullscreen restores the border, resizing and non-topmost state but leaves WindowState
        /// alone, so a maximized window stays maximized.
        /// </summary>
        private void Fullscreen(bool fullscreen)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (fullscreen)
                {
                    //Required to avoid weird refresh
                    WindowState = WindowState.Maximized;
                    // The border and resize changes are made while the window is hidden and it is
                    // shown again afterwards.
                    Visibility = Visibility.Hidden;
                    Topmost = true;
                    WindowStyle = WindowStyle.None;
                    ResizeMode = ResizeMode.NoResize;
                    Visibility = Visibility.Visible;
                }
                else
                {
                    // Only these three properties are reverted; Visibility was never left hidden,
                    // so it needs no change.
                    Topmost = false;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                    ResizeMode = ResizeMode.CanResize;
                }
            });
        }

        /// <summary>
        /// Closing is marshalled to the UI thread because the view model may request it from
        /// elsewhere; OnClosing then saves bounds and data.
        /// </summary>
        private void CustomClose()
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Close();
            });
        }

        /// <summary>
        /// When the company setting asks to start fullscreen, the runtime OverviewFullscreen flag
        /// is set as well so the settings agree with what is shown; otherwise the stored position
        /// is applied.
        /// </summary>
        private void OnLoadedEvent(object sender, RoutedEventArgs e)
        {
            if (_viewModel.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.StartOverviewFullscreen.GetValueOrDefault())
            {
                _viewModel.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.OverviewFullscreen = true;

                Fullscreen(true);
            }
            else
            {
                PlaceOverviewWindow();
            }
        }

        /// <summary>
        /// Also handed to the view model as PlaceOverview. An empty WindowState means no saved
        /// placement, so it defaults to Maximized with an 800 by 700 size to restore to; these
        /// defaults are written into the settings object itself, while Top and Left stay as they
        /// were and become 0 if null.
        /// </summary>
        public void PlaceOverviewWindow()
        {
            if (_viewModel != null)
            {
                var position = _viewModel.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.Position;
                if (string.IsNullOrEmpty(position.WindowState))
                {
                    position.WindowState = nameof(WindowState.Maximized);
                    position.Height = 700;
                    position.Width = 800;
                }
                // The settings object is passed on, not copied, so later reads see the defaults
                // filled in above.
                SetWindowFromSettings(position);
            }
        }

        /// <summary>
        /// Applies a saved WindowPosition on the UI thread, but only once the window is loaded;
        /// earlier calls do nothing. A WindowState string that does not parse leaves Normal, since
        /// TryParse writes the enum default on failure, and each missing number becomes 0, so a
        /// position with no Width gives a window 0 wide.
        /// </summary>
        private void SetWindowFromSettings(WindowPosition pos)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    if (IsLoaded)
                    {
                        WindowState windowState = WindowState.Normal;
                        Enum.TryParse(pos.WindowState, out windowState);
                        Top = pos.Top.GetValueOrDefault(0);
                        Height = pos.Height.GetValueOrDefault(0);
                        Left = pos.Left.GetValueOrDefault(0);
                        Topmost = pos.Topmost.GetValueOrDefault(false);
                        Width = pos.Width.GetValueOrDefault(0);
                        // The state is applied after the bounds, so a maximized window still has
                        // Top, Left, Width and Height to return to when it is restored.
                        WindowState = windowState;
                    }
                }
                catch (Exception e)
                {
                    Helpers.Logger.LogError(e, $"SetWindowFromSettings(global::Models.Settings.WindowPosition pos)");
                }
            });
        }

        /// <summary>
        /// Copies the current window bounds back into the overview position settings through
        /// MainWindow's helper; called from OnClosing before the view model saves.
        /// </summary>
        private void SetOverviewWindowSettings()
        {
            if (_viewModel != null)
            {
                MainWindow.SetSettingsFromWindow(_viewModel.GlobalProperty.CurrentContext.CurrentSettings.CurrentCompany.Overview.Position, this);
            }
        }

        /// <summary>
        /// Loads the view model's data and marks it active before building the grid, so the item
        /// lists GenerateGrid reads are filled first.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is OverviewViewModel)
            {
                var viewModel = DataContext as OverviewViewModel;
                if (viewModel != null)
                {
                    viewModel.LoadData();
                    viewModel.IsActiv = true;
                }
                GenerateGrid();
            }
        }

        /// <summary>
        /// Rebuilds the board asynchronously through the window dispatcher. The try only covers
        /// queueing the work; errors raised later inside the queued action are not caught here.
        /// Contacts, queues and customs are placed before spans are applied, because UpdateCell
        /// moves controls already in place and removes covered cells. Each placement clears its
        /// target cell, so when two items share a position the later list wins, for example a queue
        /// over a contact.
        /// </summary>
        public void GenerateGrid()
        {
            try
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ClearAndMakeGrid();
                    CreateContactUserControls(_viewModel.OverviewContactViewModels.ToList());
                    CreateQueueUserControls(_viewModel.OverviewQueues.ToList());
                    CreateCustomUserControls(_viewModel.OverviewCustoms.ToList());
                    CreateCellUserControls(_viewModel.OverviewCells.ToList());
                }));
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, "GenerateGrid()");
            }
        }

        /// <summary>
        /// Applies each stored span by calling UpdateCell with validate false, which skips
        /// CanCellFit but keeps the bounds check. A cell whose anchor grid is no longer found, for
        /// instance because an earlier span covered it, is skipped.
        /// </summary>
        private void CreateCellUserControls(List<OverviewCell> list)
        {
            foreach (var overviewCell in list)
            {
                try
                {
                    // The query casts every child of mainGrid to Grid, which holds because cells
                    // are only ever added through CreateGrid.
                    var grid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == overviewCell.Column && Grid.GetRow(x) == overviewCell.Row select x).FirstOrDefault();
                    if (grid is not null)
                    {
                        UpdateCell(grid, overviewCell.ColumnSpan, overviewCell.RowSpan, false);
                    }
                }
                catch (Exception e)
                {
                    Helpers.Logger.LogError(e);
                }
            }
        }

        /// <summary>
        /// Places a CustomOverviewUserControl for each custom item at its stored position,
        /// replacing whatever the cell held; items whose position has no cell are left out of the
        /// view.
        /// </summary>
        private void CreateCustomUserControls(List<OverviewCustomViewModel> list)
        {
            foreach (var overviewCustom in list)
            {
                CustomOverviewUserControl customOverviewUserControl = new()
                {
                    DataContext = overviewCustom
                };

                var grid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == overviewCustom.Column && Grid.GetRow(x) == overviewCustom.Row select x).FirstOrDefault();
                if (grid is not null)
                {
                    grid.Children.Clear();
                    grid.Children.Add(customOverviewUserControl);
                }
            }
        }

        /// <summary>
        /// Places each queue with the control variant chosen by GetQueueUserControl; each item has
        /// its own try, so one failure is logged and the rest are still placed.
        /// </summary>
        private void CreateQueueUserControls(List<OverviewQueue> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                try
                {
                    OverviewQueue overviewQueue = list.ElementAtOrDefault(i);
                    if (overviewQueue != null)
                    {
                        var queueOverviewUserControl = GetQueueUserControl(overviewQueue.UseUserLayout, overviewQueue.ShowAdvancedQueueView);
                        queueOverviewUserControl.DataContext = overviewQueue;

                        // list[i] and list.ElementAt(i) are the same item as overviewQueue; the
                        // cell is matched on that item's stored column and row.
                        var grid = (from Grid x in mainGrid.Children
                                    where Grid.GetColumn(x) == list[i].Column && Grid.GetRow(x) == list.ElementAt(i).Row
                                    select x).FirstOrDefault();
                        if (grid is not null)
                        {
                            grid.Children.Clear();
                            grid.Children.Add(queueOverviewUserControl);
                        }
                    }
                }
                catch (Exception e)
                {
                    Helpers.Logger.LogError(e);
                }
            }
        }

        /// <summary>
        /// The control's DataContext is the contact view model itself, while the position comes
        /// from the OverviewContact it wraps.
        /// </summary>
        private void CreateContactUserControls(List<OverviewContactViewModel> list)
        {
            foreach (var viewModel in list)
            {
                ContactOverviewUserControl contactOverviewUserControl = new()
                {
                    DataContext = viewModel,
                };

                var grid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == viewModel.OverviewContact.Column && Grid.GetRow(x) == viewModel.OverviewContact.Row select x).FirstOrDefault();
                if (grid is not null)
                {
                    grid.Children.Clear();
                    grid.Children.Add(contactOverviewUserControl);
                }
            }
        }

        /// <summary>
        /// Discards all cells and rebuilds one cell per position. For Rows 2 and Columns 3 this
        /// gives 2 row definitions, 3 column definitions and 6 cells, added column by column:
        /// (0,0), (0,1), (1,0), (1,1), (2,0), (2,1). That order decides which cell counts as the
        /// first empty one later.
        /// </summary>
        private void ClearAndMakeGrid()
        {
            mainGrid.ColumnDefinitions.Clear();
            mainGrid.RowDefinitions.Clear();
            mainGrid.Children.Clear();

            for (int i = 0; i < Rows; i++)
            {
                mainGrid.RowDefinitions.Add(new RowDefinition());
            }

            for (int i = 0; i < Columns; i++)
            {
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());
            }

            for (int i = 0; i < Columns; i++)
            {
                for (int j = 0; j < Rows; j++)
                {
                    CreateGrid(i, j);
                }
            }
        }

        /// <summary>
        /// Only the combination of no user layout and the advanced view gives
        /// QueueOverview2UserControl; the other three combinations give QueueOverviewUserControl.
        /// The scriptView parameter receives UseUserLayout from the callers.
        /// </summary>
        private UserControl GetQueueUserControl(bool scriptView, bool showAdvancedQueueView)
        {
            if (scriptView == false && showAdvancedQueueView == true)
            {
                return new QueueOverview2UserControl();
            }
            else
            {
                return new QueueOverviewUserControl();
            }
        }

        /// <summary>
        /// Creates one cell at (column, row) with a 1-pixel margin, its own context menu and a
        /// placeholder child, and appends it to mainGrid.Children. Cells re-created later through
        /// FillCell therefore come after the original cells when the first empty cell is searched
        /// for.
        /// </summary>
        private void CreateGrid(int column, int row)
        {
            try
            {
                Grid grid = new Grid();
                grid.SetValue(Grid.RowProperty, row);
                grid.SetValue(Grid.ColumnProperty, column);
                grid.Background = System.Windows.Media.Brushes.LightGray;
                grid.Margin = new Thickness(1);
                grid.SnapsToDevicePixels = true;
                ResetContextMenu(grid);
                clearChildren_addDefaultControl(grid);

                mainGrid.Children.Add(grid);
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, $"CreateGrid(int column, int row)");
            }
        }

        /// <summary>
        /// The placeholder is what marks a cell as empty for getChildrenCount, so every cell is
        /// left holding either it or exactly one item control.
        /// </summary>
        private void clearChildren_addDefaultControl(Grid grid)
        {
            grid.Children.Clear();
            grid.Children.Add(new DefaultOverviewUserControl());
        }

        /// <summary>
        /// Returns 0 for an empty cell, that is one whose first child is the placeholder, and
        /// otherwise the number of children. It reads Children[0], so the grid must have at least
        /// one child.
        /// </summary>
        private int getChildrenCount(Grid grid)
        {
            if (grid.Children[0] is DefaultOverviewUserControl)
            {
                return 0;
            }
            else
            {
                return grid.Children.Count;
            }
        }

        /// <summary>
        /// The menu item's DataContext is the cell set by ResetContextMenu. For an occupied cell,
        /// the item behind its first control is removed from the view model; in every case the cell
        /// ends up holding only the placeholder.
        /// </summary>
        private void menuItemDeleteItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = (sender as MenuItem).DataContext as Grid;
                if (getChildrenCount(grid) > 0)
                {
                    ResetContextMenu(grid);
                    var child = grid.Children[0];
                    if (child is UserControl userControl)
                    {
                        _viewModel.RemoveItem(userControl.DataContext);
                    }
                }

                clearChildren_addDefaultControl(grid);
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"menuItemDeleteItem_Click(object sender, RoutedEventArgs e)");
            }
        }

        /// <summary>
        /// Opens the custom-control editor for this cell. An empty cell gets a new
        /// CustomOverviewInfo with the translated default name, a cell holding a custom control
        /// edits that control's info, and a cell holding any other item makes the handler return
        /// without opening anything.
        /// </summary>
        private void menuItemCreateCustom_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var grid = (sender as MenuItem).DataContext as Grid;
                CustomOverviewInfo customOverviewInfo = null;
                if (getChildrenCount(grid) > 0)
                {
                    var custom = grid.Children[0] as CustomOverviewUserControl;
                    if (custom is null) return;
                    customOverviewInfo = (custom.DataContext as OverviewCustomViewModel).CustomOverviewInfo;
                }

                var editCustomWindow = new EditCustomWindow(grid)
                {
                    Owner = this
                };

                var viewModel = editCustomWindow.DataContext as EditCustomOverviewViewModel;
                // The new OverviewCustomSetting is built from the data context reached through the
                // editor's view model, not through this window's view model.
                var dataContext = viewModel.GlobalProperty.CurrentContext.DataContext;
                if (customOverviewInfo is null)
                {
                    customOverviewInfo = new CustomOverviewInfo(new OverviewCustomSetting(dataContext));
                    customOverviewInfo.Name = StaticTranslations.Instance.Translate("Custom1");
                }
                viewModel.SelectedCustomOverviewInfo = customOverviewInfo;

                editCustomWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                editCustomWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"menuItemCreateCustom_Click(object sender, RoutedEventArgs e)");
            }
        }

        /// <summary>
        /// Opens the span editor modally, with the clicked cell as its DataContext and this window
        /// passed to its constructor; UpdateCell, CanCellFit and HasGridChildren are public and
        /// work on such cells.
        /// </summary>
        private void menuItemChangeCell_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is not MenuItem menuItem) return;
                var grid = menuItem.DataContext as Grid;

                var changeCellWindow = new ChangeCellWindow(this)
                {
                    Owner = this,
                    DataContext = grid,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                changeCellWindow.ShowDialog();
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"menuItemChangeCell_Click(object sender, RoutedEventArgs e)");
            }
        }

        /// <summary>
        /// Resizes the cell anchored at its current column and row to the new span and reports the
        /// change to the view model. The attached properties come back boxed, so they are parsed
        /// through their text. The new span must stay inside the board: with Columns 4, a cell at
        /// column 2 and a requested span of 3 gives 2 + 3 = 5 &gt; 4 and is rejected. Growing a
        /// span is checked against other spanned cells only when validate is true.
        /// </summary>
        public void UpdateCell(Grid cell, int columnSpan, int rowSpan, bool validate)
        {
            try
            {
                var column = cell.GetValue(Grid.ColumnProperty);
                var row = cell.GetValue(Grid.RowProperty);
                var columnSpan0 = cell.GetValue(Grid.ColumnSpanProperty);
                var rowSpan0 = cell.GetValue(Grid.RowSpanProperty);

                if (column != null && row != null && columnSpan0 != null && rowSpan0 != null)
                {
                    int currentColumn = int.Parse(column.ToString());
                    int currentRow = int.Parse(row.ToString());
                    int currentColumnSpan = int.Parse(columnSpan0.ToString());
                    int currentRowSpan = int.Parse(rowSpan0.ToString());

                    if (currentColumn + columnSpan > Columns || currentRow + rowSpan > Rows)
                    {
                        MessageBox.Show("Can't fit the grid!");
                        return;
                    }

                    // Shrinking, or keeping the same size, needs no overlap check, because it only
                    // frees positions.
                    if (columnSpan > currentColumnSpan || rowSpan > currentRowSpan)
                    {
                        //Is new Span larger than old Span?

                        //Resize Order to cells:
                        // -------------------
                        // | 0 | 3 | 5 | 7 |
                        // -------------------
                        // | 1 | 4 | 6 | 8 |
                        // -------------------
                        // | 2 |   |   |   |
                        // -------------------
                        if (validate && !CanCellFit(currentColumn, currentRow, columnSpan, rowSpan))
                        {
                            MessageBox.Show("Can't fit the grid!");
                            return;
                        }
                    }

                    //Move and Fill
                    for (int moveColumn = currentColumn; moveColumn < currentColumn + columnSpan; moveColumn++)
                    {
                        // The first pass clears every position the new span will cover, skipping
                        // the anchor: an empty cell there is dropped, and an occupied one has its
                        // control moved to the first empty cell before the cell is dropped, so
                        // items are relocated rather than lost.
                        MoveControls(currentColumn, currentRow, moveColumn, currentRow);
                        for (int moveRow = currentRow + 1; moveRow < currentRow + rowSpan; moveRow++)
                        {
                            MoveControls(currentColumn, currentRow, moveColumn, moveRow);
                        }
                    }
                    //Fill with Grid if the spots are empty
                    for (int fillColumn = currentColumn; fillColumn < currentColumn + currentColumnSpan; fillColumn++)
                    {
                        // The second pass re-creates placeholder cells over the old span, skipping
                        // the anchor. When shrinking from 2x1 to 1x1 at (0,0), this brings back a
                        // cell at (1,0); when growing, the cells it creates inside the new span
                        // are removed by the third pass.
                        FillCell(currentColumn, currentRow, fillColumn, currentRow);
                        for (int fillRow = currentRow + 1; fillRow < currentRow + currentRowSpan; fillRow++)
                        {
                            FillCell(currentColumn, currentRow, fillColumn, fillRow);
                        }
                    }

                    //Remove all within cell-span
                    for (int removeColumn = currentColumn; removeColumn < currentColumn + columnSpan; removeColumn++)
                    {
                        // The third pass removes any cell still anchored inside the new span,
                        // skipping the anchor. Growing from 2x1 to 3x1 at (0,0): the fill pass
                        // re-creates (1,0), and this pass removes (1,0) and (2,0).
                        RemoveAllFromGrid(currentColumn, currentRow, removeColumn, currentRow);
                        for (int removeRow = currentRow + 1; removeRow < currentRow + rowSpan; removeRow++)
                        {
                            //Method to remove all grids that are out of boundary
                            RemoveAllFromGrid(currentColumn, currentRow, removeColumn, removeRow);
                        }
                    }

                    // The spans are set on the cell only after the positions are cleared, then
                    // mirrored to the view model by anchor position.
                    cell.SetValue(Grid.ColumnSpanProperty, columnSpan);
                    cell.SetValue(Grid.RowSpanProperty, rowSpan);

                    _viewModel.ChangeCell(currentColumn, currentRow, columnSpan, rowSpan);
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"UpdateCell(Grid cell, int columnSpan, int rowSpan, bool validate)");
            }
        }

        /// <summary>
        /// Checks that a proposed span does not run into any other multi-span cell. It marks every
        /// position covered by spanned cells in a Columns by Rows table, skipping the cell being
        /// resized and ignoring 1x1 cells, which MoveControls can simply relocate. It then tests
        /// each position of the proposed span except the anchor. The caller must bounds-check
        /// first, because the table is indexed directly. Example: a cell at (1,0) with span 1x2
        /// marks (1,0) and (1,1), so proposing a 2x1 span at (0,0) hits (1,0) and returns false.
        /// </summary>
        public bool CanCellFit(int column, int row, int columnSpan, int rowSpan)
        {
            bool valid = true;
            var columns = new bool[Columns, Rows];

            // Cells whose anchor lies outside the current board size, for example after Rows or
            // Columns were reduced, are ignored.
            foreach (var cell in _viewModel.OverviewCells.Where(c => c.Column < Columns && c.Row < Rows))
            {
                if (column == cell.Column && row == cell.Row)
                {
                    continue;
                }
                else if (cell.RowSpan > 1 || cell.ColumnSpan > 1)
                {
                    for (int cellColumn = cell.Column; cellColumn <= cell.Column + cell.ColumnSpan - 1; cellColumn++)
                    {
                        for (int cellRow = cell.Row; cellRow <= cell.Row + cell.RowSpan - 1; cellRow++)
                        {
                            columns[cellColumn, cellRow] = true;
                        }
                    }
                }
            }

            for (int testColumn = column; testColumn <= column + columnSpan - 1; testColumn++)
            {
                for (int testRow = row; testRow <= row + rowSpan - 1; testRow++)
                {
                    if (column == testColumn && row == testRow)
                    {
                        continue;
                    }
                    else if (columns[testColumn, testRow])
                    {
                        valid = false;
                        return valid;
                    }
                }
            }
            return valid;
        }

        /// <summary>
        /// Public form of the emptiness test: true when the cell holds an item rather than the
        /// placeholder.
        /// </summary>
        public bool HasGridChildren(Grid grid)
        {
            return getChildrenCount(grid) > 0;
        }

        /// <summary>
        /// Removes the first cell anchored at (column, row) unless that is the anchor itself. Only
        /// the anchor position of a spanned cell matches, because Grid.GetColumn and GetRow return
        /// where a cell starts.
        /// </summary>
        private void RemoveAllFromGrid(int currentColumn, int currentRow, int column, int row)
        {
            try
            {
                if (currentColumn == column && currentRow == row)
                    return;

                var grid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == column && Grid.GetRow(x) == row select x).FirstOrDefault();
                if (grid is not null)
                {
                    mainGrid.Children.Remove(grid);
                }
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, $"RemoveAllFromGrid(int currentColumn, int currentRow, int column, int row)");
            }
        }

        /// <summary>
        /// Adds a new placeholder cell at (column, row) unless it is the anchor; it does not look
        /// for a cell already at that position.
        /// </summary>
        private void FillCell(int currentColumn, int currentRow, int column, int row)
        {
            try
            {
                if (currentColumn == column && currentRow == row)
                    return;

                CreateGrid(column, row);
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, $"FillCell(int currentColumn, int currentRow, int column, int row)");
            }
        }

        /// <summary>
        /// Clears a position for a growing span. It takes the first element anchored at (column,
        /// row); an empty cell is simply removed. An occupied cell's control is moved to the first
        /// empty cell in Children order, the view model is told its new position, and the emptied
        /// cell is removed. If no empty cell exists, the occupied cell is removed together with its
        /// control and the view model is not told.
        /// </summary>
        public void MoveControls(int currentColumn, int currentRow, int column, int row)
        {
            try
            {
                if (currentColumn == column && currentRow == row)
                {
                    return;
                }
                var child = (from UIElement x in mainGrid.Children where Grid.GetColumn(x) == column && Grid.GetRow(x) == row select x).FirstOrDefault();
                //MOVE CONTROL BACK TO mainGrid or removal from mainGrid


                if (child is Grid currentGrid)
                {
                    // The moved-from cell gets a fresh context menu before it is inspected.
                    ResetContextMenu(currentGrid);
                    if (getChildrenCount(currentGrid) == 0)
                    {
                        mainGrid.Children.Remove(currentGrid);
                    }
                    else //add control to new grid
                    {
                        var toGrid = (from Grid x in mainGrid.Children where getChildrenCount(x) == 0 select x).FirstOrDefault();
                        if (toGrid is not null)
                        {
                            var child1 = currentGrid.Children[0] as FrameworkElement;
                            currentGrid.Children.Remove(child1);
                            toGrid.Children.Add(child1);



                            int newColumn = int.Parse(toGrid.GetValue(Grid.ColumnProperty).ToString());
                            int newRow = int.Parse(toGrid.GetValue(Grid.RowProperty).ToString());

                            var context = child1.DataContext;

                            // The view model call is chosen by the DataContext's type, and the
                            // first match wins: tree contact nodes and queue elements, then the
                            // wrapper view models used by controls on the board, where a contact
                            // view model is moved by its underlying Contact.
                            if (context != null)
                            {
                                if (context is IContactNode)
                                {
                                    _viewModel.MoveContact(context as IContactNode, newColumn, newRow);
                                }
                                else if (context is QueueElement)
                                {
                                    _viewModel.MoveQueue(context as QueueElement, newColumn, newRow);
                                }
                                else if (context is OverviewCustomViewModel)
                                {
                                    _viewModel.MoveCustom(context as OverviewCustomViewModel, newColumn, newRow);
                                }
                                else if (context is OverviewContactViewModel contactViewModel)
                                {
                                    _viewModel.MoveContact(contactViewModel.Contact, newColumn, newRow);
                                }
                                else if (context is OverviewQueue overviewQueue)
                                {
                                    _viewModel.MoveQueue(overviewQueue, newColumn, newRow);
                                }
                            }
                        }
                        mainGrid.Children.Remove(currentGrid);
                    }
                }
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, $"MoveControls(int currentColumn, int currentRow, int column, int row)");
            }
        }

        public object dragElement { get; set; }

        /// <summary>
        /// Starts a drag once the left button is held and the pointer has moved further than the
        /// system minimum drag distance from _startpoint on either axis. The controls are tried in
        /// a fixed order, contact, queue, advanced queue, custom, and the first ancestor found
        /// decides the payload.
        /// </summary>
        private void InformationWindow_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = _startpoint - mousePos;

                if (e.LeftButton == MouseButtonState.Pressed &&
                    (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
                {
                    Window window = sender as OverviewWindow;
                    var hitTest = InputHitTest(mousePos);
                    if (hitTest is not null)
                    {
                        // A hit on a ScrollChrome element, part of the themed scroll bars, ends
                        // the handler, so dragging a scroll bar inside a cell does not start an
                        // item drag.
                        if (hitTest.GetType().Name == "ScrollChrome")
                        {
                            return;
                        }
                    }

                    var contactOverviewUserControl = FindAnchestor<ContactOverviewUserControl>((DependencyObject)e.OriginalSource);
                    if (contactOverviewUserControl is not null)
                    {
                        var overviewContactViewModel = contactOverviewUserControl.DataContext as OverviewContactViewModel;
                        // A contact is packed as its tree IContactNode under the IContactNode
                        // format, so dropping it back goes through the same path as a contact
                        // dragged in from outside, and ContainsContact treats it as a move.
                        DataObject dragData = new DataObject(typeof(IContactNode), overviewContactViewModel.Contact);
                        DragDrop.DoDragDrop(contactOverviewUserControl, dragData, DragDropEffects.Move);
                        return;
                    }


                    var queueOverviewUserControl = FindAnchestor<QueueOverviewUserControl>((DependencyObject)e.OriginalSource);
                    if (queueOverviewUserControl is not null)
                    {
                        object context = queueOverviewUserControl.DataContext;
                        // The queue payload is registered under the runtime type of the
                        // DataContext, normally OverviewQueue, which the Drop handler checks for.
                        DataObject dragData = new DataObject(context.GetType(), context);
                        DragDrop.DoDragDrop(queueOverviewUserControl, dragData, DragDropEffects.Move);
                        return;
                    }

                    var queueOverview2UserControl = FindAnchestor<QueueOverview2UserControl>((DependencyObject)e.OriginalSource);
                    if (queueOverview2UserControl is not null)
                    {
                        object context = queueOverview2UserControl.DataContext;
                        DataObject dragData = new DataObject(context.GetType(), context);
                        DragDrop.DoDragDrop(queueOverview2UserControl, dragData, DragDropEffects.Move);
                        return;
                    }

                    var customOverviewUserControl = FindAnchestor<CustomOverviewUserControl>((DependencyObject)e.OriginalSource);
                    if (customOverviewUserControl is not null)
                    {
                        var viewModel = customOverviewUserControl.DataContext as OverviewCustomViewModel;
                        // The single-argument DataObject registers the payload under its runtime
                        // type name, which matches the OverviewCustomViewModel check in the Drop
                        // handler when the runtime type is exactly that class.
                        DataObject dragData = new DataObject(viewModel);
                        DragDrop.DoDragDrop(customOverviewUserControl, dragData, DragDropEffects.Move);
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"InformationWindow_MouseMove(object sender, MouseEventArgs e)");
            }
        }

        /// <summary>
        /// Walks up the visual tree from current, current itself included, and returns the first
        /// element of type T, or null once the root is passed.
        /// </summary>
        private static T FindAnchestor<T>(DependencyObject current)
            where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current is not null);
            return null;
        }

        /// <summary>
        /// Returns the board cell containing the element: the nearest Grid ancestor whose logical
        /// Parent is mainGrid. Grids nested inside item controls are passed over, and null means
        /// the point is not on any cell.
        /// </summary>
        private Grid FindGridInMainGrid(DependencyObject current)
        {
            do
            {
                if (current is Grid)
                {
                    Grid grid = (Grid)current;
                    if (grid.Parent == mainGrid)
                    {
                        return grid;
                    }
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current is not null);
            return null;
        }

        /// <summary>
        /// Only the press position is kept; it serves as the origin for the drag-distance test in
        /// the mouse-move handler.
        /// </summary>
        private void OverviewWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var parent = FindGridInMainGrid((DependencyObject)e.OriginalSource);
            _startpoint = e.GetPosition(null);
        }

        /// <summary>
        /// Routes a drop by payload format, in order: contact node, group node, bare queue element,
        /// board queue, custom. A group that is itself a QueueElement is dropped as one queue; any
        /// other group places each member contact or queue in the first empty cells, whatever cell
        /// is under the pointer.
        /// </summary>
        private void OverviewWindow_Drop(object sender, DragEventArgs e)
        {
            try
            {
                OverviewViewModel viewModel = DataContext as OverviewViewModel;
                var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);

                if (e.Data.GetDataPresent(typeof(IContactNode)))
                {
                    IContactNode contactNode = e.Data.GetData(typeof(IContactNode)) as IContactNode;
                    if (contactNode is null) return;
                    OnDropContactNode(contactNode, e);
                }
                else if (e.Data.GetDataPresent(typeof(IGroupNode)))
                {
                    IGroupNode groupNode = e.Data.GetData(typeof(IGroupNode)) as IGroupNode;
                    if (groupNode is null) return;
                    // The type is compared exactly, so a subclass of QueueElement falls through to
                    // the member loop.
                    if (groupNode.GetType() == typeof(QueueElement))
                    {
                        var queueElement = groupNode as QueueElement;
                        OnDropQueueElement(queueElement, e);
                    }
                    else
                    {
                        foreach (ITreeNode node in groupNode.AllMembers)
                        {
                            if (node is IContactNode contactNode0)
                            {
                                OnDropContactNode(contactNode0, e, true);
                            }
                            else if (node.GetType() == typeof(QueueElement))
                            {
                                var queueElement = node as QueueElement;
                                if (queueElement != null)
                                {
                                    OnDropQueueElement(queueElement, e, true);
                                }
                            }
                        }
                    }
                }
                else if (e.Data.GetDataPresent(typeof(QueueElement)))
                {
                    QueueElement queueElement = e.Data.GetData(typeof(QueueElement)) as QueueElement;
                    if (queueElement is null) return;
                    OnDropQueueElement(queueElement, e);
                }
                else if (e.Data.GetDataPresent(typeof(OverviewQueue)))
                {
                    OverviewQueue queue = e.Data.GetData(typeof(OverviewQueue)) as OverviewQueue;
                    if (queue is null) return;
                    OnDropQueueElement(queue, e);
                }
                else if (e.Data.GetDataPresent(typeof(OverviewCustomViewModel)))
                {
                    OverviewCustomViewModel customOverviewInfo = e.Data.GetData(typeof(OverviewCustomViewModel)) as OverviewCustomViewModel;
                    if (customOverviewInfo is null) return;
                    OnDropCustomOverviewInfo(customOverviewInfo, e);
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"InformationWindow_Drop(object sender, DragEventArgs e)");
            }
        }

        /// <summary>
        /// A contact already on the board is moved to the cell under the pointer, and the drop is
        /// ignored when there is none. A new contact is placed through GetGrid, and the DataContext
        /// is set from AddOverviewContact only after the target position is read, because the view
        /// model item is created at that position.
        /// </summary>
        private void OnDropContactNode(IContactNode contactNode, DragEventArgs e, bool isFromGroup = false)
        {
            if (_viewModel.ContainsContact(contactNode))
            {
                var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);
                if (grid is null) return;
                AddContactToGrid(contactNode, grid);
            }
            else
            {
                var grid = GetGrid((DependencyObject)e.OriginalSource, isFromGroup);

                if (grid is not null)
                {
                    ContactOverviewUserControl contactUserControl = new();
                    grid.Children.Clear();
                    grid.Children.Add(contactUserControl);

                    int newColumn = int.Parse(grid.GetValue(Grid.ColumnProperty).ToString());
                    int newRow = int.Parse(grid.GetValue(Grid.RowProperty).ToString());

                    contactUserControl.DataContext = _viewModel.AddOverviewContact(contactNode, newColumn, newRow);
                }
            }
        }

        /// <summary>
        /// Group drops take the first empty cell in Children order. Single drops prefer the cell
        /// under the pointer and fall back to the first empty cell; if the chosen cell is occupied,
        /// a message is shown and null comes back, so the caller places nothing.
        /// </summary>
        private Grid GetGrid(DependencyObject originalSource, bool isFromGroup = false)
        {
            if (isFromGroup)
            {
                //find first open spot
                return (from Grid x in mainGrid.Children where getChildrenCount(x) == 0 select x).FirstOrDefault();
            }
            else
            {
                var grid = FindGridInMainGrid(originalSource);
                if (grid is null)
                {
                    grid = (from Grid x in mainGrid.Children where getChildrenCount(x) == 0 select x).FirstOrDefault();
                }

                if (getChildrenCount(grid) > 0)
                {
                    MessageHandler.ShowExplamationMessage("", "There are allready an element in that postion!");
                    return null;
                }
                else
                    return grid;
            }
        }

        /// <summary>
        /// Places or moves a custom control. An existing custom moves to the cell under the
        /// pointer, and a new one goes to the cell GetGrid picks; the cell is filled before
        /// AddOverviewCustom records the position.
        /// </summary>
        private void OnDropCustomOverviewInfo(OverviewCustomViewModel viewModel, DragEventArgs e)
        {
            if (_viewModel.ContainsCustom(viewModel))
            {
                var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);
                if (grid is null) return;
                AddCustomToGrid(viewModel, grid);
            }
            else
            {
                var grid = GetGrid((DependencyObject)e.OriginalSource);
                if (grid is not null)
                {
                    CustomOverviewUserControl customUserControl = new();
                    customUserControl.DataContext = viewModel;
                    grid.Children.Clear();
                    grid.Children.Add(customUserControl);

                    int newColumn = int.Parse(grid.GetValue(Grid.ColumnProperty).ToString());
                    int newRow = int.Parse(grid.GetValue(Grid.RowProperty).ToString());

                    _viewModel.AddOverviewCustom(viewModel, newColumn, newRow);
                }
            }
        }

        /// <summary>
        /// A queue element already on the board is refused with a message instead of being moved.
        /// Otherwise the target position is read first, because AddOverviewQueue creates the board
        /// queue there, and the returned queue's settings decide which control variant is shown.
        /// </summary>
        private void OnDropQueueElement(QueueElement queueElement, DragEventArgs e, bool fromGroup = false)
        {
            if (_viewModel.CheckItemExist(queueElement))
            {
                MessageHandler.ShowExplamationMessage("", "There are already an element in overview!");
            }
            else
            {
                var grid = GetGrid((DependencyObject)e.OriginalSource, fromGroup);

                if (grid is not null)
                {
                    int newColumn = int.Parse(grid.GetValue(Grid.ColumnProperty).ToString());
                    int newRow = int.Parse(grid.GetValue(Grid.RowProperty).ToString());

                    var queue = _viewModel.AddOverviewQueue(queueElement, newColumn, newRow);

                    var queueOverviewUserControl = GetQueueUserControl(queue.UseUserLayout, queue.ShowAdvancedQueueView);
                    queueOverviewUserControl.DataContext = queue;
                    grid.Children.Clear();
                    grid.Children.Add(queueOverviewUserControl);
                }
            }
        }

        /// <summary>
        /// A board queue the view model already holds is moved to the cell under the pointer
        /// through AddQueueToGrid. Otherwise, if some cell already shows this queue, that control
        /// is moved into the target by MoveControl; if no cell shows it, the drop is handled as a
        /// new queue element. When a showing cell exists but no target was found, nothing changes.
        /// </summary>
        private void OnDropQueueElement(OverviewQueue queue, DragEventArgs e, bool fromGroup = false)
        {
            if (_viewModel.ContainsQueue(queue))
            {
                var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);
                if (grid is null) return;
                AddQueueToGrid(queue.QueueElement, grid);
            }
            else
            {
                var grid = GetGrid((DependencyObject)e.OriginalSource, fromGroup);

                var gridQueue = (from Grid g in mainGrid.Children where g.Children.Cast<Control>().Any(c => c.DataContext == queue) select g).FirstOrDefault();
                if (grid is not null && gridQueue is not null)
                {
                    int newColumn = int.Parse(grid.GetValue(Grid.ColumnProperty).ToString());
                    int newRow = int.Parse(grid.GetValue(Grid.RowProperty).ToString());

                    var queueOverviewUserControl = GetQueueUserControl(queue.UseUserLayout, queue.ShowAdvancedQueueView);
                    queueOverviewUserControl.DataContext = queue;
                    MoveControl(gridQueue, grid);
                }
                else if (gridQueue is null)
                {
                    OnDropQueueElement(queue.QueueElement, e, fromGroup);
                }
            }
        }

        /// <summary>
        /// Moves an existing custom control to grid. When the target is occupied, its control is
        /// moved into the custom's old cell, and MoveControl also updates that item's position, so
        /// the two swap; otherwise the old cell gets the placeholder. Example: custom A at (0,0)
        /// dropped on contact B at (1,0) leaves B at (0,0) and A at (1,0).
        /// </summary>
        private void AddCustomToGrid(OverviewCustomViewModel viewModel, Grid grid)
        {
            try
            {
                var overviewCustom = _viewModel.OverviewCustoms.Where(x => x == viewModel).FirstOrDefault();
                if (overviewCustom is not null)
                {
                    var removeGrid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == overviewCustom.Column && Grid.GetRow(x) == overviewCustom.Row select x).FirstOrDefault();
                    if (removeGrid is not null)
                    {
                        ResetContextMenu(removeGrid);
                        if (getChildrenCount(grid) > 0)
                        {
                            MoveControl(grid, removeGrid);
                        }
                        else
                        {
                            clearChildren_addDefaultControl(removeGrid);
                        }
                    }
                }

                CustomOverviewUserControl customOverviewUserControl = new();
                customOverviewUserControl.DataContext = viewModel;
                grid.Children.Clear();
                grid.Children.Add(customOverviewUserControl);

                // The custom's new position is reported after the control is shown, using the
                // target cell's attached column and row.
                _viewModel.MoveCustom(viewModel, int.Parse(grid.GetValue(Grid.ColumnProperty).ToString()), int.Parse(grid.GetValue(Grid.RowProperty).ToString()));
            }
            catch (Exception e)
            {
                Helpers.Logger.LogError(e, $"AddCustomToGrid(CustomOverviewInfo customOverviewInfo, Grid grid)");
            }
        }

        /// <summary>
        /// Same swap logic as for customs, but dropping a queue on its own cell returns early,
        /// after the cell's context menu has been rebuilt. MoveQueue returns the board queue, whose
        /// settings choose the control variant for the target cell.
        /// </summary>
        private void AddQueueToGrid(QueueElement queueElement, Grid grid)
        {
            try
            {
                var gridQueue = _viewModel.OverviewQueues.Where(x => x.QueueElement == queueElement).FirstOrDefault();
                if (gridQueue is not null)
                {
                    var removeGrid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == gridQueue.Column && Grid.GetRow(x) == gridQueue.Row select x).FirstOrDefault();
                    if (removeGrid is not null)
                    {
                        ResetContextMenu(removeGrid);
                        if (removeGrid == grid)
                        {
                            //If new position are the same as the old one. do nothing =)
                            return;
                        }
                        //Move old control to new position, if possible.
                        if (getChildrenCount(grid) > 0)
                        {
                            MoveControl(grid, removeGrid);
                        }
                        else
                        {
                            clearChildren_addDefaultControl(removeGrid);
                        }
                    }
                }

                var queue = _viewModel.MoveQueue(queueElement, int.Parse(grid.GetValue(Grid.ColumnProperty).ToString()), int.Parse(grid.GetValue(Grid.RowProperty).ToString()));

                var queueOverviewUserControl = GetQueueUserControl(queue.UseUserLayout, queue.ShowAdvancedQueueView);
                queueOverviewUserControl.DataContext = queue;
                grid.Children.Clear();
                grid.Children.Add(queueOverviewUserControl);


            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"AddQueueToGrid(QueueElement queueElement, Grid grid)");
            }
        }

        /// <summary>
        /// Moves a contact already on the board to grid, swapping with whatever item the target
        /// held, as for customs. The control's DataContext is the contact's view model found by
        /// reference equality on Contact, and null when none matches.
        /// </summary>
        public void AddContactToGrid(IContactNode contactElement, Grid grid)
        {
            try
            {
                var viewModel = _viewModel.OverviewContactViewModels.Where(x => x.Contact == contactElement).FirstOrDefault();
                if (viewModel is not null)
                {
                    var removeGrid = (from Grid x in mainGrid.Children where Grid.GetColumn(x) == viewModel.OverviewContact.Column && Grid.GetRow(x) == viewModel.OverviewContact.Row select x).FirstOrDefault();
                    if (removeGrid is not null)
                    {
                        ResetContextMenu(removeGrid);
                        if (getChildrenCount(grid) > 0)
                        {
                            MoveControl(grid, removeGrid);
                        }
                        else
                        {
                            clearChildren_addDefaultControl(removeGrid);
                        }
                    }
                }

                ContactOverviewUserControl contactOverviewUserControl = new();
                contactOverviewUserControl.DataContext = viewModel;
                grid.Children.Clear();
                grid.Children.Add(contactOverviewUserControl);

                _viewModel.MoveContact(contactElement, int.Parse(grid.GetValue(Grid.ColumnProperty).ToString()), int.Parse(grid.GetValue(Grid.RowProperty).ToString()));
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"AddContactToGrid(IContactNode contactElement, Grid grid)");
            }
        }

        /// <summary>
        /// Returns the DataContext of any of the four item control types, and null for the
        /// placeholder or anything else.
        /// </summary>
        private object GetGridChildDataContext(UIElement child)
        {
            if (child is ContactOverviewUserControl)
                return (child as ContactOverviewUserControl).DataContext;
            else if (child is CustomOverviewUserControl)
                return (child as CustomOverviewUserControl).DataContext;
            else if (child is QueueOverviewUserControl)
                return (child as QueueOverviewUserControl).DataContext;
            else if (child is QueueOverview2UserControl)
                return (child as QueueOverview2UserControl).DataContext;
            else
                return null;
        }

        /// <summary>
        /// Moves the first child of oldGrid into newGrid and reports the new position to the view
        /// model according to the control's exact type. Both cells are cleared first, so whatever
        /// newGrid held leaves the view, and oldGrid is left with no children at all, not even the
        /// placeholder. A placeholder is moved without any view model call.
        /// </summary>
        private void MoveControl(Grid oldGrid, Grid newGrid)
        {
            try
            {
                if (oldGrid.Children.Count > 0)
                {
                    ResetContextMenu(oldGrid);
                    ResetContextMenu(newGrid);
                    var child = oldGrid.Children[0];
                    int newColumn = int.Parse(newGrid.GetValue(Grid.ColumnProperty).ToString());
                    int newRow = int.Parse(newGrid.GetValue(Grid.RowProperty).ToString());

                    if (child.GetType() == typeof(ContactOverviewUserControl))
                    {
                        var contactuserControl = child as ContactOverviewUserControl;
                        oldGrid.Children.Clear();
                        newGrid.Children.Clear();
                        newGrid.Children.Add(contactuserControl);

                        var viewModel = contactuserControl.DataContext as OverviewContactViewModel;

                        _viewModel.MoveContact(viewModel.OverviewContact.Contact, newColumn, newRow);

                    }
                    else if (child.GetType() == typeof(QueueOverviewUserControl))
                    {
                        var queueControl = child as QueueOverviewUserControl;
                        oldGrid.Children.Clear();
                        newGrid.Children.Clear();
                        newGrid.Children.Add(queueControl);

                        var gridQueue = queueControl.DataContext as OverviewQueue;

                        _viewModel.MoveQueue(gridQueue, newColumn, newRow);

                    }
                    else if (child.GetType() == typeof(CustomOverviewUserControl))
                    {
                        var customControl = child as CustomOverviewUserControl;
                        oldGrid.Children.Clear();
                        newGrid.Children.Clear();
                        newGrid.Children.Add(customControl);

                        var viewModel = customControl.DataContext as OverviewCustomViewModel;

                        _viewModel.MoveCustom(viewModel, newColumn, newRow);
                    }
                    else if (child.GetType() == typeof(QueueOverview2UserControl))
                    {
                        var queueControl = child as QueueOverview2UserControl;
                        oldGrid.Children.Clear();
                        newGrid.Children.Clear();
                        newGrid.Children.Add(queueControl);

                        var gridQueue = queueControl.DataContext as OverviewQueue;

                        _viewModel.MoveQueue(gridQueue, newColumn, newRow);

                    }
                    else if (child.GetType() == typeof(DefaultOverviewUserControl))
                    {
                        var defaultControl = child as DefaultOverviewUserControl;
                        oldGrid.Children.Clear();
                        newGrid.Children.Clear();
                        newGrid.Children.Add(defaultControl);
                    }
                }
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"MoveControl(Grid oldGrid, Grid newGrid)");
            }
        }

        /// <summary>
        /// Shows the Copy effect for contact, queue element and group payloads and marks the event
        /// handled; for other payloads the effects are left unchanged.
        /// </summary>
        private void InformationWindow_DragEnter(object sender, DragEventArgs e)
        {
            try
            {
                if (e.Data.GetDataPresent(typeof(IContactNode)))
                {
                    IContactNode contactElement = e.Data.GetData(typeof(IContactNode)) as IContactNode;
                    if (contactElement is null)
                    {
                        return;
                    }
                    e.Effects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent(typeof(QueueElement)))
                {
                    QueueElement queueElement = e.Data.GetData(typeof(QueueElement)) as QueueElement;
                    if (queueElement is null) return;
                    e.Effects = DragDropEffects.Copy;
                }
                else if (e.Data.GetDataPresent(typeof(IGroupNode)))
                {
                    IGroupNode contactElement = e.Data.GetData(typeof(IGroupNode)) as IGroupNode;
                    if (contactElement is null)
                    {
                        return;
                    }
                    e.Effects = DragDropEffects.Copy;
                }
                e.Handled = true;
            }
            catch (Exception ex)
            {
                Helpers.Logger.LogError(ex, $"InformationWindow_DragEnter(object sender, DragEventArgs e)");
            }
        }

        /// <summary>
        /// Copies the window bounds into the settings, deactivates the view model and has it save
        /// before the base close runs, so the saved data includes the final position.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SetOverviewWindowSettings();
            if (DataContext is OverviewViewModel)
            {
                var viewModel = DataContext as OverviewViewModel;
                if (viewModel is not null)
                {
                    viewModel.IsActiv = false;
                    viewModel.SaveData(true);
                }
            }
            base.OnClosing(e);
        }

        /// <summary>
        /// Opens the overview settings dialog modally on the requested tab, through the UI
        /// dispatcher.
        /// </summary>
        private void OpenSettingsWindow(int activeTab)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                Window v = new SettingsOverviewWindow(activeTab)
                {
                    Owner = this,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                v.ShowDialog();
            });
        }

        /// <summary>
        /// Ctrl+S counts only when Control is the sole modifier, so Ctrl+Shift+S sends nothing. F5
        /// is handled in the branch for every other modifier state, so Shift+F5 still refreshes
        /// while Ctrl+F5 does not.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control)
            {
                if (e.Key == Key.S)
                {
                    Messenger.Default.Send(new MainSaveMessage());
                }
            }
            else
            {
                if (e.Key == Key.F5)
                {
                    Messenger.Default.Send(new MainRefreshMessage());
                }
            }
        }

        /// <summary>
        /// Toggles Topmost for this session; SetOverviewWindowSettings copies the window state into
        /// the settings when the window closes.
        /// </summary>
        private void MenuStayAlwaysOnTop_Click(object sender, RoutedEventArgs e)
        {
            Topmost = !Topmost;
        }

        /// <summary>
        /// Builds a fresh three-item menu (change cell, custom control, delete) with the cell as
        /// each item's DataContext, so the click handlers know which cell was clicked. It also
        /// restores a menu that a right-click removed.
        /// </summary>
        private void ResetContextMenu(Grid grid)
        {
            menu = new ContextMenu();
            var item = new MenuItem();
            item.Header = StaticTranslations.Instance.Translate("Change cell");
            item.Click += menuItemChangeCell_Click;
            item.DataContext = grid;
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = StaticTranslations.Instance.Translate("Custom control");
            item.Click += menuItemCreateCustom_Click;
            item.DataContext = grid;
            menu.Items.Add(item);

            item = new MenuItem();
            item.Header = StaticTranslations.Instance.Translate("Delete");
            item.Click += menuItemDeleteItem_Click;
            item.DataContext = grid;
            menu.Items.Add(item);

            grid.ContextMenu = menu;
        }

        /// <summary>
        /// Stops any pending hide and shows the header at full height while the mouse is over it.
        /// </summary>
        private void HeaderView_MouseEnter(object sender, MouseEventArgs e)
        {
            if (_autoHideHeaderViewTimer != null)
            {
                _autoHideHeaderViewTimer.Stop();
            }
            HeaderView.Height = 40;
        }

        private void HeaderView_MouseLeave(object sender, MouseEventArgs e)
        {
            StartAutoHideHeaderViewTimer();
        }

        /// <summary>
        /// Replaces any running timer with a new 2000 ms one. System.Timers.Timer raises Elapsed on
        /// a thread-pool thread, which is why the handler marshals to the UI.
        /// </summary>
        private void StartAutoHideHeaderViewTimer()
        {
            if (_autoHideHeaderViewTimer != null)
            {
                _autoHideHeaderViewTimer.Stop();
            }
            _autoHideHeaderViewTimer = new System.Timers.Timer(2000);
            _autoHideHeaderViewTimer.Elapsed += _autoHideHeaderViewTimer_Elapsed;
            _autoHideHeaderViewTimer.Start();
        }

        /// <summary>
        /// Stops the timer after one tick. On the UI thread the header collapses only if this is
        /// still the current timer and the mouse has not come back, so a timer replaced by a later
        /// leave does nothing.
        /// </summary>
        private void _autoHideHeaderViewTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            (sender as Timer)?.Stop();
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (sender == _autoHideHeaderViewTimer && !HeaderView.IsMouseOver)
                {
                    HeaderView.Height = 0;
                }
            });
        }

        /// <summary>
        /// Runs before the context menu opens. When SwitchboardControls is on, cells holding a
        /// contact, custom or any other non-queue item lose their menu, so right-click shows none
        /// there; the next left-click rebuilds it.
        /// </summary>
        private void mainGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);
            if (grid is null) return;
            // The cast assumes every child of a cell is a Control, which holds for the placeholder
            // and the item controls placed here.
            var child = grid.Children.Cast<Control>().FirstOrDefault();
            if (child is not QueueOverviewUserControl and not QueueOverview2UserControl and not DefaultOverviewUserControl)
            {
                if (_viewModel.Settings.SwitchboardControls.GetValueOrDefault())
                {
                    grid.ContextMenu = null;
                }
            }
        }

        /// <summary>
        /// Every left press on a cell rebuilds its context menu, undoing the removal done by the
        /// right-click handler.
        /// </summary>
        private void mainGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var grid = FindGridInMainGrid((DependencyObject)e.OriginalSource);
            if (grid is not null)
                ResetContextMenu(grid);
        }
    }
}
