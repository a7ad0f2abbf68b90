/*
 * Lets a user drop an editable contact onto a queue's agent panel. DragEnter offers a copy effect
 * only for editable IContactNode data, and Drop repeats that check, then opens a window holding
 * the panel's DataContext as a QueueAgentsGroup, with the node as the window's DataContext. Render
 * hints are set at initialization.
 */
using Models;
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Communicator.Views
{
    public partial class QueueAgentsUserControl : StackPanel
    {
        public QueueAgentsUserControl()
        {
            InitializeComponent();

            // Handlers are attached after InitializeComponent, so they apply to every instance
            // built through this constructor.
            this.DragEnter += QueuAgentsUserControl_DragEnter;
            this.Drop += QueuAgentsUserControl_Drop;

        }

        private void QueuAgentsUserControl_Drop(object sender, System.Windows.DragEventArgs e)
        {
            
            if (e.Data.GetDataPresent(typeof(IContactNode)))
            {

                var node = (IContactNode)e.Data.GetData(typeof(IContactNode));

                //Must be editable, cannot add read-only contacts
                if (node == null || !node.Editable)
                    return;

                QueueAgentsGroup agentsGroup = this.DataContext as QueueAgentsGroup;
                // The group is a constructor argument and the contact is the DataContext. If
                // DataContext is not a QueueAgentsGroup, the window receives null.
                DragChooseNumbersWindow c = new DragChooseNumbersWindow(agentsGroup);
                c.DataContext = node;
                // Show is non-modal, so the drop handler returns while the window stays open.
                c.Show();

                
            }
        }

        private void QueuAgentsUserControl_DragEnter(object sender, System.Windows.DragEventArgs e)
        {

            if (e.Data.GetDataPresent(typeof(IContactNode)))
            {
                var node = e.Data.GetData(typeof(IContactNode)) as IContactNode;

                //Must be editable, cannot add read-only contacts
                if (node == null || !node.Editable)
                    return;

                e.Effects = System.Windows.DragDropEffects.Copy;
            }

        }

        protected override void OnInitialized(EventArgs e)
        {
            
            // These hints are set before base.OnInitialized, so they are already in place when
            // Initialized handlers run.
            RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
            RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
            RenderOptions.SetCachingHint(this, CachingHint.Cache);
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
            base.OnInitialized(e);

        }
    }
}
