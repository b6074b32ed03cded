using System.Windows;
using System.Windows.Controls;
using Ash_Lang2.Interop;

namespace BGR.Controls
{
    /// <summary>
    /// Start screen shown while no image is open: a hint to drop files and an add button. The
    /// window handles the drop and the button's click.
    /// </summary>
    public partial class DragFilesHereCtrl : UserControl
    {
        public DragFilesHereCtrl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the control exactly while no file is available.
        /// </summary>
        public void Init()
        {
            Lang._to("BGR.StartScreen.DropHint", "Drag and drop an image here", hintTextBlock, TextBlock.TextProperty);

            System.Windows.Data.Binding binding = MainWindow.Instance.GetStartScreenVisibilityBinding();
            binding.Converter = new BooleanToVisibilityConverter();
            SetBinding(VisibilityProperty, binding);
        }
    }
}
