// Stand-in for the maker's shared WPF framework: the start-up splash window that fades in.
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Common.Controls
{
    /// <summary>
    /// A borderless, topmost window centred on the screen that shows the product name and fades in.
    /// </summary>
    public class SplashDialog : Window
    {
        /// <summary>
        /// Handles the end of the fade-in.
        /// </summary>
        public delegate void OnFadeInCompletedEventHandler(SplashDialog sender);

        /// <summary>
        /// Raised on the dispatcher when the fade-in has finished.
        /// </summary>
        public event OnFadeInCompletedEventHandler OnFadeInComplete;

        /// <summary>
        /// Builds the splash window. The flag is the framework's option; this stand-in has no use for it.
        /// </summary>
        public SplashDialog(bool bOption)
        {
            // A splash is not the application's main window; the StartupUri window becomes it.
            if (Application.Current != null && Application.Current.MainWindow == this)
            {
                Application.Current.MainWindow = null;
            }

            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Background = Brushes.White;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            Opacity = 0;

            TextBlock productText = new TextBlock();
            productText.Text = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            productText.FontSize = 28;
            productText.TextWrapping = TextWrapping.Wrap;
            productText.TextAlignment = TextAlignment.Center;
            productText.HorizontalAlignment = HorizontalAlignment.Center;
            productText.VerticalAlignment = VerticalAlignment.Center;
            Content = productText;
        }

        /// <summary>
        /// Shows the window and fades it in over half a second; OnFadeInComplete follows.
        /// </summary>
        public void ShowSplash()
        {
            Show();

            DoubleAnimation fadeIn = new DoubleAnimation(0.0, 1.0, new Duration(TimeSpan.FromMilliseconds(500)));
            fadeIn.Completed += (s, e) =>
            {
                if (OnFadeInComplete != null)
                {
                    OnFadeInComplete(this);
                }
            };
            BeginAnimation(OpacityProperty, fadeIn);
        }

        /// <summary>
        /// Hides the window.
        /// </summary>
        public void HideSplash()
        {
            Hide();
        }
    }
}
