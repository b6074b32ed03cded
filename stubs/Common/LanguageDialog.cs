// Stand-in for the maker's shared WPF framework: the dialog that picks the program's language.
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Ash_Lang2;
using Ash_Lang2.Interop;
using LangID2.Interop;

namespace Common
{
    /// <summary>
    /// Lists English and every language with a file "&lt;module&gt;.&lt;language id&gt;.lng" in the application's
    /// language folder; OK makes the selected one the current language.
    /// </summary>
    public class LanguageDialog : ChromelessWindow
    {
        private const string DefaultLanguageId = "en-us";

        private readonly ContentControl m_HeaderHost = new ContentControl();
        private readonly ListBox m_LanguageList = new ListBox();
        private bool m_bResult;

        /// <summary>
        /// Builds the list for the module. The two further strings are the framework's options; this
        /// stand-in has no use for them.
        /// </summary>
        public LanguageDialog(string sModule, string sOption1, string sOption2)
        {
            Title = Lang._("Common.Language.Title", "Language");
            Width = 360;
            SizeToContent = SizeToContent.Height;
            Init();

            m_LanguageList.Margin = new Thickness(8);
            m_LanguageList.MinHeight = 80;
            m_LanguageList.MaxHeight = 300;
            fillLanguageList(sModule);

            Button okButton = createButton(Lang._("Common.Language.OK", "OK"));
            okButton.IsDefault = true;
            okButton.Click += (s, e) =>
            {
                ListBoxItem item = m_LanguageList.SelectedItem as ListBoxItem;
                if (item != null)
                {
                    AshLangManager.CurrentLanguage = new LanguageID((string)item.Tag);
                }
                m_bResult = true;
                Close();
            };

            Button cancelButton = createButton(Lang._("Common.Language.Cancel", "Cancel"));
            cancelButton.Click += (s, e) => Close();

            StackPanel buttonPanel = new StackPanel();
            buttonPanel.Orientation = Orientation.Horizontal;
            buttonPanel.HorizontalAlignment = HorizontalAlignment.Right;
            buttonPanel.Children.Add(okButton);
            buttonPanel.Children.Add(cancelButton);

            DockPanel root = new DockPanel();
            DockPanel.SetDock(m_HeaderHost, Dock.Top);
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            root.Children.Add(m_HeaderHost);
            root.Children.Add(buttonPanel);
            root.Children.Add(m_LanguageList);
            Content = root;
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
        /// Shows the dialog modally; true when it was closed with OK.
        /// </summary>
        public bool HandleShowModal()
        {
            m_bResult = false;
            ShowDialog();
            return m_bResult;
        }

        private void fillLanguageList(string sModule)
        {
            addLanguage(DefaultLanguageId);

            string sFolder = ((AshApplication)Application.Current).LanguagePath;
            if (Directory.Exists(sFolder))
            {
                string sPrefix = sModule + ".";
                foreach (string sFile in Directory.GetFiles(sFolder, sPrefix + "*.lng"))
                {
                    string sName = Path.GetFileNameWithoutExtension(sFile);
                    string sId = sName.Substring(sPrefix.Length).ToLowerInvariant();
                    if (sId.Length > 0 && sId != DefaultLanguageId)
                    {
                        addLanguage(sId);
                    }
                }
            }

            string sCurrentId = AshLangManager.CurrentLanguage.FullID;
            foreach (ListBoxItem item in m_LanguageList.Items)
            {
                if ((string)item.Tag == sCurrentId)
                {
                    m_LanguageList.SelectedItem = item;
                    break;
                }
            }
        }

        private void addLanguage(string sId)
        {
            string sDisplayName = sId;
            try
            {
                sDisplayName = CultureInfo.GetCultureInfo(sId).NativeName;
            }
            catch (CultureNotFoundException)
            {
            }

            ListBoxItem item = new ListBoxItem();
            item.Content = sDisplayName;
            item.Tag = sId;
            m_LanguageList.Items.Add(item);
        }

        private static Button createButton(string sText)
        {
            Button button = new Button();
            button.Content = sText;
            button.MinWidth = 80;
            button.Margin = new Thickness(0, 0, 8, 8);
            return button;
        }
    }
}
