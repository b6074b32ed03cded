// Stand-in for the maker's shared WPF framework: the About dialog with product text, notices and legal links.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Ash_Lang2.Interop;

namespace Common
{
    /// <summary>
    /// Shows a header, the product name and copyright, added text blocks, three links and an OK button.
    /// </summary>
    public class AboutDialog : ChromelessWindow
    {
        /// <summary>
        /// The links the dialog offers.
        /// </summary>
        public enum LinkType { uninstall, Eula, PrivacyPolicy }

        /// <summary>
        /// Handles a click on one of the links.
        /// </summary>
        public delegate void LinkClickedEventHandler(LinkType type);

        /// <summary>
        /// Raised when the user clicks a link.
        /// </summary>
        public event LinkClickedEventHandler OnLinkClicked;

        private readonly ContentControl m_HeaderHost = new ContentControl();
        private readonly TextBlock m_ProductTextBlock = new TextBlock();
        private readonly TextBlock m_CopyrightTextBlock = new TextBlock();
        private readonly StackPanel m_TextPanel = new StackPanel();

        /// <summary>
        /// Builds the dialog. The flag is the framework's option; this stand-in has no use for it.
        /// </summary>
        public AboutDialog(bool bOption)
        {
            Title = Lang._("Common.About.Title", "About");
            Width = 520;
            Init();

            ContentGrid = new Grid();

            m_ProductTextBlock.FontWeight = FontWeights.Bold;
            m_ProductTextBlock.TextWrapping = TextWrapping.Wrap;
            m_CopyrightTextBlock.TextWrapping = TextWrapping.Wrap;
            m_CopyrightTextBlock.Margin = new Thickness(0, 0, 0, 8);
            m_TextPanel.Children.Add(m_ProductTextBlock);
            m_TextPanel.Children.Add(m_CopyrightTextBlock);

            StackPanel linkPanel = new StackPanel();
            linkPanel.Margin = new Thickness(0, 8, 0, 0);
            linkPanel.Children.Add(createLink(Lang._("Common.About.Eula", "End user license agreement"), LinkType.Eula));
            linkPanel.Children.Add(createLink(Lang._("Common.About.PrivacyPolicy", "Privacy policy"), LinkType.PrivacyPolicy));
            linkPanel.Children.Add(createLink(Lang._("Common.About.UninstallHelp", "Uninstall help"), LinkType.uninstall));

            StackPanel contentPanel = new StackPanel();
            contentPanel.Children.Add(m_TextPanel);
            contentPanel.Children.Add(linkPanel);
            ContentGrid.Children.Add(contentPanel);

            Button okButton = new Button();
            okButton.Content = Lang._("Common.About.OK", "OK");
            okButton.IsDefault = true;
            okButton.MinWidth = 80;
            okButton.Margin = new Thickness(8);
            okButton.HorizontalAlignment = HorizontalAlignment.Right;
            okButton.Click += (s, e) => Close();

            DockPanel root = new DockPanel();
            DockPanel.SetDock(m_HeaderHost, Dock.Top);
            DockPanel.SetDock(okButton, Dock.Bottom);
            root.Children.Add(m_HeaderHost);
            root.Children.Add(okButton);
            root.Children.Add(ContentGrid);
            Content = root;
        }

        /// <summary>
        /// The grid holding the texts and links; the caller sets its Margin.
        /// </summary>
        public Grid ContentGrid { get; private set; }

        /// <summary>
        /// The product name and version, shown in bold.
        /// </summary>
        public string ProductText
        {
            get { return m_ProductTextBlock.Text; }
            set { m_ProductTextBlock.Text = value; }
        }

        /// <summary>
        /// The copyright line, shown under the product text.
        /// </summary>
        public string ProductCopyright
        {
            get { return m_CopyrightTextBlock.Text; }
            set { m_CopyrightTextBlock.Text = value; }
        }

        /// <summary>
        /// The element shown at the top of the dialog.
        /// </summary>
        public object Header
        {
            get { return m_HeaderHost.Content; }
            set { m_HeaderHost.Content = value; }
        }

        /// <summary>
        /// Adds a wrapped text block under the product texts.
        /// </summary>
        public void addStaticTextBlock(string sText)
        {
            TextBlock textBlock = new TextBlock();
            textBlock.Text = sText;
            textBlock.TextWrapping = TextWrapping.Wrap;
            textBlock.Margin = new Thickness(0, 0, 0, 4);
            m_TextPanel.Children.Add(textBlock);
        }

        private TextBlock createLink(string sText, LinkType type)
        {
            Hyperlink link = new Hyperlink(new Run(sText));
            link.Click += (s, e) =>
            {
                if (OnLinkClicked != null)
                {
                    OnLinkClicked(type);
                }
            };
            return new TextBlock(link);
        }
    }
}
