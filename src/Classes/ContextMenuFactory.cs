/*
 * Builds WPF context menus whose items are MainCommandsMenuItem objects. Each click is routed to
 * MainWindow's ContextMenuItem_Click, and IsEnabled is bound to the main window's binding for that
 * command. CreateMoreMenu adds fixed settings, language and about items plus the Ash_Inet2
 * AMT_MORE items. CreatePelmerelMenu adds feedback, a separator, and the AMT_TOOLBAR and
 * AMT_SUGGESTED items. A per-menu list of added commands makes repeated commands appear only once
 * in a menu.
 */
using Ash_Inet;
using Common.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media;

namespace BGR.classes
{
    public class ContextMenuFactory
    {
        private ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        public static ContextMenu CreateMoreMenu()
        {
            // Additional commands add to the context menu
            List<MainCommands> commandsInMenu = new List<MainCommands>();

            ContextMenu contextMenu = new ContextMenu();
            addContextMenuItem(contextMenu, MainCommands.settings, ref commandsInMenu);
            addContextMenuItem(contextMenu, MainCommands.language, ref commandsInMenu);
            addContextMenuItem(contextMenu, MainCommands.about, ref commandsInMenu);

            // Items are read by index 0 to count-1, and the count is queried again on each loop
            // pass.
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AMT_MORE) > 0)
            {
                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AMT_MORE); i++)
                {
                    AddAshInetMenuItem(
                        contextMenu,
                        Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AMT_MORE, i),
                        Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AMT_MORE, i),
                        Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AMT_MORE, i),
                        ref commandsInMenu
                    );
                }
            }

            return contextMenu;
        }

        public static ContextMenu CreatePelmerelMenu()
        {
            // Additional commands add to the context menu
            List<MainCommands> commandsInMenu = new List<MainCommands>();

            ContextMenu contextMenu = new ContextMenu();
            addContextMenuItem(contextMenu, MainCommands.feedback, ref commandsInMenu);
            addSeparator(contextMenu);

            // AMT_TOOLBAR
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AMT_TOOLBAR) > 0)
            {
                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AMT_TOOLBAR); i++)
                {
                    AddAshInetMenuItem(
                        contextMenu,
                        Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AMT_TOOLBAR, i),
                        Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AMT_TOOLBAR, i),
                        Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AMT_TOOLBAR, i),
                        ref commandsInMenu
                    );
                }
            }

            // AMT_SUGGESTED
            if (Ash_Inet.Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet.Ash_Inet2.AinetMenuType.AMT_SUGGESTED) > 0)
            {
                for (int i = 0; i < Ash_Inet2.ainet_GetMenuItemsCount(Ash_Inet2.AinetMenuType.AMT_SUGGESTED); i++)
                {
                    AddAshInetMenuItem(
                        contextMenu,
                        Ash_Inet2.ainet_GetMenuItemsID(Ash_Inet2.AinetMenuType.AMT_SUGGESTED, i),
                        Ash_Inet2.ainet_GetMenuItemsText(Ash_Inet2.AinetMenuType.AMT_SUGGESTED, i),
                        Ash_Inet2.ainet_GetMenuItemsImagePNG(Ash_Inet2.AinetMenuType.AMT_SUGGESTED, i),
                        ref commandsInMenu
                    );
                }
            }

            return contextMenu;
        }

        /// <summary>
        /// The separator gets the SeparatorStyle resource only if the main window finds it;
        /// otherwise the default style applies.
        /// </summary>
        private static void addSeparator(ContextMenu contextMenu)
        {
            Separator separator = new Separator();
            Style s = MainWindow.Instance.loadResource("SeparatorStyle") as System.Windows.Style;
            if (s != null)
            {
                separator.Style = s;
            }
            contextMenu.Items.Add(separator);
        }

        /// <summary>
        /// An AIMID_SEPARATOR id becomes a separator and an AIMID_TRIALVERSION id adds nothing. Any
        /// other id becomes a menu item whose caption and icon path are copied from the unmanaged
        /// wide strings and then freed. Any exception is swallowed, and the item is then not added.
        /// </summary>
        private static void AddAshInetMenuItem(
            ContextMenu contextMenu,
            Ash_Inet2.AinetMenuID nId,
            IntPtr pCaption,
            IntPtr IconPath,
            ref List<MainCommands> aCommmandsInMenu
        )
        {
            if (nId == Ash_Inet2.AinetMenuID.AIMID_SEPARATOR)
            {
                addSeparator(contextMenu);
                return;
            }

            try
            {
                if (nId == Ash_Inet2.AinetMenuID.AIMID_TRIALVERSION)
                {
                    return;
                }

                // The Ash_Inet id is offset by Globals.ainetprefix to form the MainCommands value,
                // so one id always maps to one command for the duplicate check and the enable
                // binding.
                MainCommands command = (MainCommands)(ulong)((long)Globals.ainetprefix + (int)nId);
                if (aCommmandsInMenu.Contains(command))
                {
                    // A duplicate adds no item, but both unmanaged strings are still released.
                    Ash_Inet2.ainet_FreeWideString(pCaption);
                    Ash_Inet2.ainet_FreeWideString(IconPath);
                    return;
                }
                aCommmandsInMenu.Add(command);

                string tmp = Marshal.PtrToStringUni(pCaption);
                Ash_Inet2.ainet_FreeWideString(pCaption);

                Controls.MainCommandsMenuItem menuItem = new Controls.MainCommandsMenuItem();
                menuItem.Header = tmp;
                menuItem.MainCommand = command;

                menuItem.Click += MainWindow.Instance.ContextMenuItem_Click;
                menuItem.SetBinding(UIElement.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));

                string path = Marshal.PtrToStringUni(IconPath);
                Ash_Inet2.ainet_FreeWideString(IconPath);
                // A null icon pointer yields a null path, and the item then has no icon. A
                // non-null path must be an absolute URI, or the Uri constructor throws.
                if (path != null)
                {
                    BitmapImage logo = new BitmapImage();
                    logo.BeginInit();
                    logo.UriSource = new Uri(path, UriKind.Absolute);
                    logo.EndInit();
                    System.Windows.Controls.Image img = new System.Windows.Controls.Image();
                    img.Source = logo;
                    menuItem.Icon = img;
                }

                contextMenu.Items.Add(menuItem);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Adds a built-in command unless it is already in the list. The header is a translation
        /// object tied to HeaderProperty, and the icon is a 16-pixel relative resource, for example
        /// "/Resources/icon_settings_16.png" for MainCommands.settings.
        /// </summary>
        private static void addContextMenuItem(ContextMenu contextMenu, MainCommands command, ref List<MainCommands> aCommmandsInMenu)
        {
            if (aCommmandsInMenu.Contains(command))
            {
                return;
            }
            aCommmandsInMenu.Add(command);

            Controls.MainCommandsMenuItem menuItem = new Controls.MainCommandsMenuItem();
            menuItem.Header = Globals.GetMainCommandsTranslationObject(command, menuItem, MenuItem.HeaderProperty);
            menuItem.MainCommand = command;
            menuItem.Click += MainWindow.Instance.ContextMenuItem_Click;
            menuItem.SetBinding(UIElement.IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(command));

            string img_path = "/Resources/icon_" + command.ToString() + "_16.png";
            menuItem.Icon = new System.Windows.Controls.Image()
            {
                Source = new BitmapImage(new Uri(img_path, UriKind.Relative)),
                Stretch = Stretch.Uniform,
                Width = 16
            };

            contextMenu.Items.Add(menuItem);
        }
    } // class
} // namespace
