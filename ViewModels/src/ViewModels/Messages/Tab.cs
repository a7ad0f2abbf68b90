/*
 * Settings tabs, each carrying a Description attribute that supplies its display text.
 */
using System.ComponentModel;

namespace ViewModels.Messages
{
	public enum Tab
	{
		[Description("Advanced")]
		Advanced,
		[Description("Busy light")]
		BusyLight,
		[Description("Chat")]
		Chat,
		[Description("Click Function")]
		ClickFunction,
		[Description("General")]
		General,
		[Description("Messages")]
		Messages,
		/// <summary>
		/// Display text differs from the member name here: RunProgram shows as Programs.
		/// </summary>
		[Description("Programs")]
		RunProgram,
		[Description("Show or hide")]
		ShowOrHide,
		[Description("Softphone")]
		Softphone,
		/// <summary>
		/// The display text for State is State1.
		/// </summary>
		[Description("State1")]
		State,
		[Description("Visual")]
		Visual,
		/// <summary>
		/// Watch shows as Notification.
		/// </summary>
		[Description("Notification")]
		Watch,
		[Description("Hotkeys")]
		Hotkeys,
	}
}
