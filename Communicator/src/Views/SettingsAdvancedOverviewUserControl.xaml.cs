/*
 * Links the overview view model's import and export requests to file dialogs. When the data
 * context becomes an overview view model, the control stores it and gives it two callbacks. Each
 * callback runs on the UI thread through Dispatcher.Invoke, shows a Windows Forms dialog and
 * passes the choice back to the view model. Import reports a cancelled dialog by passing null,
 * while a cancelled export calls nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ViewModels;
using ViewModels.Handlers;
using Models;

namespace Communicator.Views
{
    /// <summary>
    /// 高级概览设置用户控件
    /// 提供概览系统的高级配置功能，包括导入和导出概览配置
    /// 用户控件，提供概览的导入导出功能和用户界面交互
    /// </summary>
    public partial class SettingsAdvancedOverviewUserControl : UserControl
    {
        /// <summary>
        /// Set only by the data context handler; while null, both callbacks do nothing.
        /// </summary>
        private OverviewViewModel ViewModel = null;

        public SettingsAdvancedOverviewUserControl()
        {
            this.DataContextChanged += SettingsAdvancedOverviewUserControl_DataContextChanged;

            InitializeComponent();
        }

        /// <summary>
        /// 设置高级概览用户控件数据上下文变化事件处理
        /// 初始化导入导出功能的回调函数
        /// </summary>
        /// <param name="sender">事件发送者</param>
        /// <param name="e">依赖属性变更事件参数</param>
        private void SettingsAdvancedOverviewUserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Other data context values leave the previous view model and its callbacks in place.
            if(this.DataContext!=null && this.DataContext is OverviewViewModel)
            {
                this.ViewModel = this.DataContext as OverviewViewModel;

                if (this.ViewModel!=null)
                {
                    // 设置导出和导入操作的回调函数
                    this.ViewModel.ExportOverviewAction = new Action(ExportOverview);
                    // Assigning a new view model does not clear the callbacks on the previous one.
                    this.ViewModel.ImportOverviewAction = new Action(ImportOverview);
                }
            }
        }

        /// <summary>
        /// 导入概览操作
        /// 打开文件选择对话框，选择要导入的概览配置文件
        /// </summary>
        private void ImportOverview()
        {
            if(this.ViewModel != null)
            {
                // Invoke blocks the calling thread until the dialog closes and the view model has
                // handled the result.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A cancelled or closed dialog still calls ImportOverview, passing null
                    // instead of a path.
                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
                    // 如果用户选择了文件，导入该概览文件
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        this.ViewModel.ImportOverview(openFileDialog.FileName);
                    else this.ViewModel.ImportOverview(null);
                }));
            }
        }

        /// <summary>
        /// 导出概览操作
        /// 打开文件夹选择对话框，选择要保存概览配置的位置
        /// </summary>
        private void ExportOverview()
        {
            if (this.ViewModel != null)
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The using block disposes the folder dialog once the export call returns.
                    using (System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        // 设置文件夹浏览器属性
                        folderBrowserDialog.ShowNewFolderButton = true;
                        // The prompt is passed through the translation lookup before it is shown.
                        folderBrowserDialog.Description = StaticTranslations.Instance.Translate("Select which folder to save the overview at");
                        // 如果用户选择了文件夹，执行导出
                        if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            this.ViewModel.ExportOverview(folderBrowserDialog.SelectedPath);
                    }
                }));
            }
        }
    }
}
