/*
 * Shows one call-center queue whose data context is a queue object, hosted inside elements whose
 * data context is the overview view model. On data context change the control keeps the queue and
 * gives it two callbacks: one rebuilds the grid from the queue's layout script, the other opens
 * the queue settings window, and both are queued onto the UI dispatcher. On load it walks up the
 * logical tree to find the view model, which most handlers check before acting. Context menus are
 * filled by cloning template menu items from resources by reflection and adding each clone only
 * when no existing item has the same header. Right-clicks in the tree focus the tree item under
 * the pointer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ViewModels;

namespace Communicator.Views
{
    /// <summary>
    /// 队列概览用户控件
    /// 系统核心监控面板，显示呼叫中心各队列的实时状态、统计数据和树形结构
    /// 包括等待时间、说话时间、服务水平等关键绩效指标
    /// 主要功能：队列监控、实时统计、右键菜单、树形状态显示等
    /// </summary>
    public partial class QueueOverviewUserControl : UserControl, Interfaces.IQueueOverviewControl
    {
        /// <summary>
        /// Null until the Loaded handler finds it, so handlers that check it do nothing before the
        /// control is loaded.
        /// </summary>
        private OverviewViewModel ViewModel = null;       // 概览视图模型
        /// <summary>
        /// Set on data context change, or lazily from the data context by the grid-layout methods
        /// if still null.
        /// </summary>
        private global::Models.OverviewQueue queue = null;        // 当前队列

        /// <summary>
        /// 构造函数
        /// 初始化队列概览用户控件
        /// </summary>
        public QueueOverviewUserControl()
        {
            // 注册数据上下文变化事件处理器
            this.DataContextChanged += QueueOverviewUserControl_DataContextChanged;
            // 注册控件加载完成事件处理器
            this.Loaded += QueueOverviewUserControl_Loaded;
            // 初始化XAML组件
            InitializeComponent();
        }

        /// <summary>
        /// 用户控件加载完成事件处理
        /// 获取父级视图模型并根据配置设置右键菜单
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件参数</param>
        private void QueueOverviewUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // 获取父级概览视图模型
            ViewModel = GetParentViewModel(this);
            
            // 如果交换台功能开启，设置添加成员到队列的右键菜单
            if (ViewModel.Settings.SwitchboardControls.GetValueOrDefault())
                grdQueueOverview.ContextMenu = this.FindResource("AddMembertoQueue") as ContextMenu;
        }

        /// <summary>
        /// 队列概览用户控件数据上下文变化事件处理
        /// 设置队列实例和相关事件处理器
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">依赖属性变更事件参数</param>
        private void QueueOverviewUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any other data context leaves the stored queue and its callbacks as they were.
            if (this.DataContext != null && this.DataContext is global::Models.OverviewQueue)
            {
                // 获取队列数据上下文对象
                queue = this.DataContext as global::Models.OverviewQueue;
                // 设置队列的网格生成回调函数
                queue.GenerateGridAction = new Action(UpdateGridLayout);
                // 设置队列特定窗口打开回调函数
                queue.OpenQueueSpecificWindow = new Action(OpenQueueSpecificWindow);
            }
        }

        /// <summary>
        /// 递归获取概览视图模型上下文父对象
        /// 从当前元素向上遍历逻辑树，找到包含OverviewViewModel的父级元素
        /// </summary>
        /// <param name="element">需要查找父对象的元素</param>
        /// <returns>概览视图模型实例或null</returns>
        private OverviewViewModel GetParentViewModel(FrameworkElement element)
        {
            // 如果当前元素的数据上下文是概览视图模型，直接返回
            if (element.DataContext is OverviewViewModel)
            {
                // Found on this element itself, so the search stops at the nearest ancestor
                // carrying the view model.
                return element.DataContext as OverviewViewModel;
            }
            // 如果父元素是FrameworkElement，递归向上查找
            else if (element.Parent is FrameworkElement)
            {
                // Climbs logical parents, ending with null at the root or where the parent is not
                // a FrameworkElement.
                return GetParentViewModel(element.Parent as FrameworkElement);
            }
            // 如果没有找到对应的父级元素，返回null
            else return null;
        }

        /// <summary>
        /// 打开特定队列设置窗口
        /// 在UI线程中运行，用于显示队列的特定配置设置
        /// </summary>
        private void OpenQueueSpecificWindow()
        {
            // 在UI线程中执行窗口操作
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Runs asynchronously, so the queue's call returns before the window appears;
                // ShowDialog then blocks only this dispatched action.
                SpecificQueueSettingsWindow specificWindow = new SpecificQueueSettingsWindow();
                // 设置窗口所有者为其父级窗口
                specificWindow.Owner = Window.GetWindow(this);
                // 设置窗口位置为手动定位
                specificWindow.WindowStartupLocation = WindowStartupLocation.Manual;

                // 计算窗口相对于当前控件的位置
                Point p = this.PointToScreen(new Point(0, 0));
                // The window covers the control, moved down 10 units: a control at screen (200,
                // 300) sized 400x250 gives a window at (200, 310) sized 400x240, so both bottom
                // edges line up.
                specificWindow.Left = p.X;
                specificWindow.Top = p.Y + 10;

                // 设置窗口尺寸与当前控件一致（去除顶部10像素边距）
                specificWindow.Width = this.ActualWidth;
                specificWindow.Height = this.ActualHeight - 10;

                // 显示模态对话框
                specificWindow.ShowDialog();
            })
            );
        }

        /// <summary>
        /// 更新网格布局
        /// 根据用户自定义布局脚本更新队列概览的网格布局
        /// </summary>
        private void UpdateGridLayout()
        {
            // BeginInvoke lets the queue call this from any thread; the rebuild happens later on
            // the UI thread.
            Dispatcher.BeginInvoke(new Action(() =>
                 {
                     // Before Loaded has set the view model, or when the context is not a queue,
                     // the request is dropped.
                     if (ViewModel != null && DataContext is global::Models.OverviewQueue)
                     {
                         if (queue == null) queue = this.DataContext as global::Models.OverviewQueue;

                         // Only queues using a user layout get their grid rebuilt from the script;
                         // otherwise the grid is left as it is.
                         if (queue.UseUserLayout) GenerateGridFromScript.SetupGrid(GridData, queue.Script, queue, false, new Converters.SecondsToMinutesStringConverter());
                     }
                 })
            );
        }

        /// <summary>
        /// 网格数据加载完成事件处理
        /// 当网格数据加载完成时，如果启用用户自定义布局则重新生成网格
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件参数</param>
        private void GridData_Loaded(object sender, RoutedEventArgs e)
        {
            if (ViewModel != null && DataContext is global::Models.OverviewQueue)
            {
                if (queue == null) queue = this.DataContext as global::Models.OverviewQueue;
                // Same rebuild as UpdateGridLayout, but run directly because the Loaded event is
                // already on the UI thread.
                if (queue.UseUserLayout) GenerateGridFromScript.SetupGrid(GridData, queue.Script, queue, false, new Converters.SecondsToMinutesStringConverter());
            }
        }

        /// <summary>
        /// 网格加载完成事件处理
        /// 当网格成功加载时，根据用户访问权限更新父级菜单的功能菜单
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件参数</param>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Menu entries are only added when the user has the queue-settings right, the
            // queue-script right, or both.
            if (sender != null && sender is Grid && ViewModel != null && (ViewModel.GlobalProperty.HaveAccess(global::Models.Functions.QueueSettings) || ViewModel.GlobalProperty.HaveAccess(global::Models.Functions.QueueScript)))
            {
                Grid grid = sender as Grid;
                // Takes the Parent property as declared on this control's parent's type and reads
                // it from the grid's parent, giving the grid's grandparent; with no parent on this
                // control nothing is looked up.
                object parent = Parent != null ? Parent.GetType().GetProperty("Parent").GetValue((grid.Parent)) : null;

                if (parent != null)
                {
                    // The context menu is read by reflection from the grandparent's runtime type;
                    // a null menu is ignored by UpdateContextMenu.
                    object menu = parent.GetType().GetProperty("ContextMenu").GetValue(parent);
                    UpdateContextMenu(menu as ContextMenu);
                }
            }
        }

        /// <summary>
        /// 更新上下文菜单
        /// 根据用户拥有的权限，动态添加队列设置菜单和脚本编辑菜单
        /// </summary>
        /// <param name="menu">需要更新的上下文菜单对象</param>
        private void UpdateContextMenu(ContextMenu menu)
        {
            if (menu != null && ViewModel != null)
            {
                // 如果用户有队列设置权限，添加队列设置菜单
                if (ViewModel.GlobalProperty.HaveAccess(global::Models.Functions.QueueSettings))
                {
                    // Each template item is copied into a new MenuItem, so the resource menu keeps
                    // its own items.
                    ContextMenu queueMenuSettings = this.FindResource("QueueMenuSettings") as ContextMenu;
                    for (int i = 0; i < queueMenuSettings.Items.Count; i++)
                    {
                        MenuItem newItem = new MenuItem();
                        CopyProperties(queueMenuSettings.Items[i] as MenuItem, newItem);

                        // Data context and command parameter both point at this queue, so the
                        // item's command acts on this queue.
                        newItem.DataContext = queue;
                        newItem.CommandParameter = queue;

                        // Headers are compared as objects, so this is a reference check; clones
                        // share the template's header instance, so calling this again adds
                        // nothing.
                        if (!menu.Items.Cast<MenuItem>().Any(o => o.Header == newItem.Header))
                            menu.Items.Add(newItem);
                    }
                }

                // 如果用户有队列脚本权限，添加脚本编辑菜单
                if (ViewModel.GlobalProperty.HaveAccess(global::Models.Functions.QueueScript))
                {
                    ContextMenu queueMenuScript = this.FindResource("QueueMenuScript") as ContextMenu;
                    for (int i = 0; i < queueMenuScript.Items.Count; i++)
                    {
                        MenuItem newItem = new MenuItem();
                        CopyProperties(queueMenuScript.Items[i] as MenuItem, newItem);

                        newItem.DataContext = queue;
                        newItem.CommandParameter = queue;

                        // Same duplicate check as for the settings items, so repeated menu
                        // openings do not stack script entries.
                        if (!menu.Items.Cast<MenuItem>().Any(o => o.Header == newItem.Header)) 
                            menu.Items.Add(newItem);
                    }
                }
                
            }
        }

        /// <summary>
        /// 复制对象属性
        /// 将源对象的可读写属性复制到目标对象中，用于菜单项的克隆
        /// </summary>
        /// <typeparam name="T">对象类型</typeparam>
        /// <param name="source">源对象</param>
        /// <param name="destination">目标对象</param>
        private void CopyProperties<T>(T source, T destination)
        {
            // Properties come from the source's runtime type and are matched by name on the
            // destination's type.
            var properties = source.GetType().GetProperties();
            foreach (var property in properties)
            {
                // Read-only properties such as Items are skipped, so submenu children are not
                // copied; writable values are copied as current values, not as bindings.
                if (property.CanRead && property.CanWrite)
                    destination.GetType().GetProperty(property.Name).SetValue(destination, property.GetValue(source));
            }
        }

        /// <summary>
        /// 概览控制按钮点击事件处理
        /// 显示上下文菜单用于队列控制功能
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">路由事件参数</param>
        private void btnOverviewControls_Click(object sender, RoutedEventArgs e)
        {
            // Opens the enclosing Grid's context menu next to the clicked button, after refreshing
            // its entries for this queue.
            var button = sender as FrameworkElement;
            if (button != null)
            {
                // The menu comes from this control's direct parent, which is cast to Grid.
                ContextMenu menu = (this.Parent as Grid).ContextMenu;
                if (menu != null && menu.Items!=null)
                {
                    UpdateContextMenu(menu);

                    // The placement target anchors the menu at the button instead of the mouse
                    // position.
                    menu.Visibility = Visibility.Visible;
                    menu.PlacementTarget = button;
                    menu.IsOpen = true;

                    // Marking the click handled stops it from bubbling to parent handlers.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// 队列概览网格鼠标进入事件处理
        /// 当鼠标进入队列概览区域时显示控制按钮
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">鼠标事件参数</param>
        private void grdQueueOverview_MouseEnter(object sender, MouseEventArgs e)
        {
            // 如果交换台控件功能启用，显示控制按钮
            if (ViewModel.Settings.SwitchboardControls.GetValueOrDefault())
            {
                // A missing switchboard setting counts as off, so the buttons stay hidden.
                btnOverviewControls.Visibility = Visibility.Visible;
                btnOverviewControls2.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// 队列概览网格鼠标离开事件处理
        /// 当鼠标离开队列概览区域时隐藏控制按钮
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">鼠标事件参数</param>
        private void grdQueueOverview_MouseLeave(object sender, MouseEventArgs e)
        {
            // Hidden keeps the buttons' layout space, so the grid does not reflow as the mouse
            // enters and leaves.
            btnOverviewControls.Visibility = Visibility.Hidden;
            btnOverviewControls2.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// TreeView预览鼠标右键按下事件处理
        /// 处理树形视图中的右键点击事件
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">鼠标按钮事件参数</param>
        private void Treeview1_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The original source is the innermost element hit, such as text inside an item, so
            // the search walks up to the item that owns it.
            TreeViewItem treeViewItem = VisualUpwardSearch(e.OriginalSource as DependencyObject);
            if (treeViewItem != null)
            {
                // Focuses the item under the pointer; marking the press handled stops handlers
                // that skip handled events.
                treeViewItem.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// 可视化树向上搜索
        /// 从指定的依赖对象向上搜索，找到包含的TreeViewItem
        /// </summary>
        /// <param name="source">搜索起始的依赖对象</param>
        /// <returns>找到的TreeViewItem或null</returns>
        static TreeViewItem VisualUpwardSearch(DependencyObject source)
        {
            try
            {
                // 向上遍历可视化树，直到找到TreeViewItem或到达根元素
                while (source != null && !(source is TreeViewItem))
                {
                    // GetParent throws for objects that are not visuals, such as text content
                    // elements; the catch below covers that.
                    source = VisualTreeHelper.GetParent(source);
                }

                return source as TreeViewItem;
            }
            catch (Exception ex)
            {
                // Errors are logged and the method falls through to return null, as if no item
                // were found.
                Helpers.Logger.LogError(ex, "TreeViewItem VisualUpwardSearch(DependencyObject source)");
            }

            return null;
        }

    }
}
