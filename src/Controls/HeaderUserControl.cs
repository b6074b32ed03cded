using System.Windows;
using System.Windows.Controls;

namespace BGR.Controls
{
    /// <summary>
    /// The product name shown at the top of the About and Language dialogs.
    /// </summary>
    public class HeaderUserControl : UserControl
    {
        public HeaderUserControl()
        {
            Content = new TextBlock
            {
                Text = BGRemover.Codeman.ApplicationName,
                FontSize = 20,
                Margin = new Thickness(8)
            };
        }
    }
}
