/*
 * A dialpad window docked to the right edge of its owner, 20 units below the owner's top, and
 * moved again whenever the dialpad is resized or the owner moves or resizes. The view model shows
 * or hides the window through a delegate handed over when the DataContext changes. Key and text
 * sizes are scaled to the current button and textbox sizes. The owner event handlers are attached
 * on Loaded and detached on closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Helpers;
using Switchboard;
using ViewModels;
using Models.Settings;

namespace Communicator.Views.Softphone
{
    /// <summary>
    /// Interaction logic for DialpadWindow.xaml
    /// </summary>
    public partial class DialpadWindow : Window
    {
        bool isInPlace = false;

        public DialpadWindow()
        {
            Loaded += DialpadWindow_Loaded;
            DataContextChanged += DialpadWindow_DataContextChanged;
            SizeChanged += DialpadWindow_SizeChanged;
            InitializeComponent();
        }

        private void DialpadWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetWindowLocationFromOwner(Owner);
        }

        private void DialpadWindow_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var vm = DataContext as SoftphoneViewModel;
            if (vm != null)
            {
                // Hands the view model a callback, so it can show or hide this window without
                // holding a reference to it.
                vm.ShowHideDialpad = ShowHide;
            }
        }

        private void ShowHide(bool show)
        {
            if(show)
            {
                Visibility = Visibility.Visible;
            }
            else
            {
                // Hidden rather than Collapsed; the window stays open, so the owner handlers
                // remain attached.
                Visibility = Visibility.Hidden;
            } 
        }

        private void DialpadWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Owner must be set before the window loads, because its events are subscribed here.
            SetWindowLocationFromOwner(Owner);

            Owner.LocationChanged += Owner_LocationChanged;
            Owner.SizeChanged += Owner_SizeChanged;
        }
        private void Owner_LocationChanged(object sender, EventArgs e)
        {
            var owner = sender as Window;
            SetWindowLocationFromOwner(owner);
        }

        private void SetWindowLocationFromOwner(Window owner)
        {
            double ownerTop = owner.Top;
            double ownerWidth = owner.Width;
            double ownerLeft = owner.Left;
            Top = ownerTop + 20;
            // Left uses the owner's Width, not ActualWidth. For example, an owner at Left 100 with
            // Width 400 puts the dialpad at Left 500.
            Left = ownerLeft + ownerWidth;
        }

        private void Owner_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var owner = sender as Window;
            SetWindowLocationFromOwner(owner);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                var otherControls = GridMain.Children.OfType<Button>();

                foreach (var item in otherControls)
                {
                    double value;

                    // Font size is half of the button's smaller side; a 60×40 button gets size 20.
                    if (item.ActualWidth > item.ActualHeight)
                    {
                        value = item.ActualHeight;
                    }
                    else
                    {
                        value = item.ActualWidth;
                    }
                    item.FontSize = value / 2;
                }

                TextboxDial.FontSize = TextboxDial.ActualHeight / 2;

            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Window_SizeChanged(object sender, SizeChangedEventArgs e)");
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            SetDialpadWindowSettings();
            base.OnClosing(e);

            // Detached so the owner does not keep references to handlers of this closed window.
            Owner.LocationChanged -= Owner_LocationChanged;
            Owner.SizeChanged -= Owner_SizeChanged;
        }

        private void TextboxDial_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Moving the caret to the end and scrolling to the right edge of that character keeps
            // the last digit typed in view. Math.Max keeps the scroll from moving back to the
            // left.
            TextboxDial.CaretIndex = TextboxDial.Text.Length;
            Rect rect = TextboxDial.GetRectFromCharacterIndex(TextboxDial.CaretIndex);
            TextboxDial.ScrollToHorizontalOffset(Math.Max(rect.Right, TextboxDial.HorizontalOffset));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OnLocationChangedEvent(object sender, EventArgs e)
        {
            if (isInPlace)
            {
                SetDialpadWindowSettings();
            }
        }

        private void PlaceDialpadWindow()
        {
        }

        private void SetDialpadWindowSettings()
        {
        }

        private void SetWindowFromSettings(Window window, WindowPosition setting)
        {
            // Null values become 0 or false, which would give a zero-sized window.
            window.Top = setting.Top.GetValueOrDefault();
            window.Height = setting.Height.GetValueOrDefault();
            window.Left = setting.Left.GetValueOrDefault();
            window.Topmost = setting.Topmost.GetValueOrDefault();
            window.Width = setting.Width.GetValueOrDefault();
            var tWindwState = System.Windows.WindowState.Normal;
            // When the text cannot be parsed, TryParse leaves the enum's zero value, Normal for
            // window state and Visible for visibility.
            Enum.TryParse(setting.WindowState, out tWindwState);
            window.WindowState = tWindwState;
            var tVisibility = Visibility.Visible;
            Enum.TryParse(setting.Visibility, out tVisibility);
            window.Visibility = tVisibility;
        }
        private void SetSettingsFromWindow(WindowPosition setting, Window window)
        {
            // Positions are truncated to whole numbers, so 100.7 is stored as 100. The state and
            // visibility are stored as enum names, which SetWindowFromSettings parses back.
            setting.Top = (int)window.Top;
            setting.Height = (int)window.Height;
            setting.Left = (int)window.Left;
            setting.Topmost = window.Topmost;
            setting.Width = (int)(window.Width);
            setting.WindowState = window.WindowState.ToString();
            setting.Visibility = window.Visibility.ToString();
        }
    }
}
