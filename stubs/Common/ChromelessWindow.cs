// Stand-in for the maker's shared WPF framework: the borderless window its dialogs are built on.
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Common
{
    /// <summary>
    /// A window without a title bar and with a thin border; the derived XAML supplies the content.
    /// </summary>
    public class ChromelessWindow : Window
    {
        /// <summary>
        /// Sets the borderless look; the content comes from the derived XAML.
        /// </summary>
        public ChromelessWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            BorderBrush = Brushes.Gray;
            BorderThickness = new Thickness(1);
            // Sized by the content, wrapped text no wider than MaxWidth, unless the XAML says otherwise.
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 600;
        }

        /// <summary>
        /// Lets the window be dragged with the left mouse button.
        /// </summary>
        public void Init()
        {
            MouseLeftButtonDown -= onMouseLeftButtonDown;
            MouseLeftButtonDown += onMouseLeftButtonDown;
        }

        /// <summary>
        /// Makes the parent the owner and opens the window centred on it.
        /// </summary>
        public void CenterOnParent(Window parent)
        {
            Owner = parent;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void onMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ButtonState == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
