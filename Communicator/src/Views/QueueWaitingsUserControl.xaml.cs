/*
 * Grid-based panel whose code-behind loads its markup and sets rendering hints on itself before
 * initialization completes: ClearType text, cached content and low-quality bitmap scaling.
 */
using System;
using System.Windows.Media;

namespace Communicator.Views
{
    /// <summary>
    /// Lógica de interacción para QueueWaitingsUserControl.xaml
    /// </summary>
    public partial class QueueWaitingsUserControl : System.Windows.Controls.Grid
	{
		public QueueWaitingsUserControl()
		{
			InitializeComponent();
		}

		protected override void OnInitialized(EventArgs e)
		{
			RenderOptions.SetEdgeMode(this, EdgeMode.Unspecified);
			RenderOptions.SetClearTypeHint(this, ClearTypeHint.Enabled);
			RenderOptions.SetCachingHint(this, CachingHint.Cache);
			RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);

			// The hints are set before the base call, so they are already in place when the
			// Initialized event is raised.
			base.OnInitialized(e);
		}
	}
}
