using System;
using System.ComponentModel;
using System.Windows.Controls;
using BGR.classes;

namespace BGR.Controls
{
    /// <summary>
    /// A button that carries a main command. Without content it shows the command's label, and at
    /// run time its enable state follows the command's binding.
    /// </summary>
    public class MainCommandsButton : Button
    {
        public MainCommands MainCommand { get; set; }

        /// <summary>
        /// Runs after the XAML attributes are set, so MainCommand is known here.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (Content == null)
            {
                Globals.GetMainCommandsTranslationObject(MainCommand, this, ContentProperty);
            }

            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(MainCommand));
            }
        }
    }

    /// <summary>
    /// A radio button that carries a main command and, without content, shows its label.
    /// </summary>
    public class MainCommandsRadioButton : RadioButton
    {
        public MainCommands MainCommand { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            if (Content == null)
            {
                Globals.GetMainCommandsTranslationObject(MainCommand, this, ContentProperty);
            }
        }
    }

    /// <summary>
    /// A menu item that carries the main command its click runs.
    /// </summary>
    public class MainCommandsMenuItem : MenuItem
    {
        public MainCommands MainCommand { get; set; }
    }
}
