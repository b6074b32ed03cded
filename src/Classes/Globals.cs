/*
 * Collects the enums, command bit masks, key strings and numeric ids shared across the
 * application, plus static helpers for MainCommands values. A command's group is read from single
 * high bits of its numeric value: IsGroupMenuCommand tests bit 62, and EnableStateMonitor tests
 * bit 60. GetValidMainCommand turns a raw integer id back into a declared command. The two
 * translation methods map each command to the same key and English text through Lang, one
 * returning a plain string and the other a TranslationObject tied to a target property.
 */
using Ash_Lang2.Interop;
using BGR.Interop.classes;
using Common.Logging;
using System;
using System.Windows;

namespace BGR.classes
{
    public class Globals
    {
        /// <summary>
        /// Members are numbered 0 to 3 in declaration order, so inserting or reordering a member
        /// changes the number every existing use stands for. Normal is 0 and is the value of an
        /// unset bgColorMode.
        /// </summary>
        public enum bgColorMode
        {
            //do not modify(!)
            Normal,
            Sepia,
            BlackWhite,
            BlackSilver,
        };

        /// <summary>
        /// Also numbered by position. Transparent is 0 and is what an unset bgMode holds.
        /// </summary>
        public enum bgMode
        {
            Transparent,
            Blur,
            Original,
            OwnImage,

        };

        /// <summary>
        /// em_normal is 0 and is the value of an unset editorMode.
        /// </summary>
        public enum editorMode
        {
            em_normal,
            em_unchanged,
            em_EditMask,
            em_ChangeBackground,
        };

        /// <summary>
        /// None is 0 and is the value of an unset EditorMessage.
        /// </summary>
        public enum EditorMessage
        {
            None,
            MouseWheelUp, 
            MouseWheelDown, 
            RightMouseButton, 
            AutoCutoutFinished,
         }

        
        /// <summary>
        /// Bit flags: Remove is 1, Add is 2 and Frame is 4. Modes can be combined with | and tested
        /// with &amp;, and None (0) means no bit is set.
        /// </summary>
        public enum MaskEditMode
        {
            None = 0,
            Remove = 1 << 0,
            Add = 1 << 1,
            Frame = 1 << 2,
        }

        /// <summary>
        /// Each prefix is a single bit of a 64-bit command value: 1&lt;&lt;60, 1&lt;&lt;61 and
        /// 1&lt;&lt;62. They are tested with (value &amp; prefix) == prefix, so only that bit
        /// matters, and one value can carry several prefixes.
        /// </summary>
        public static readonly ulong ainetprefix = 1ul << 60;
        public static readonly ulong editorcommandprefix = 1ul << 61;
        public static readonly ulong groupmenuprefix = 1ul << 62;

        /// <summary>
        /// Callers use the string value, not the field name, so editing a value changes which key
        /// is used while the code still compiles.
        /// </summary>
        public static readonly string REG_FIRSTSTART = "firstStart";
        public static readonly string REG_EXAMPLE_FOLDER = "exampleFolder";
        public static readonly string REG_OPENFILE_LASTFOLDER = "openfileLastFolder";
        public static readonly string REG_CHANGEBACKGROUND_LASTFOLDER = "lastchangeBGFolder";
        public static readonly string REG_CURRENT_LANGUAGE = "langID";
        public static readonly string REG_JPEGQUALITY = "jpegQuality";
        public static readonly string REG_INVERTMOUSEWHEEL = "invertMousewheel";
        public static readonly string REG_LAST_SAVEAS_DIRECTORY = "lastSaveAsDirectory";

        public static readonly string REG_WINDOW_RECT_X = "window_rect_x";
        public static readonly string REG_WINDOW_RECT_Y = "window_rect_y";
        public static readonly string REG_WINDOW_RECT_WIDTH = "window_rect_width";
        public static readonly string REG_WINDOW_RECT_HEIGHT = "window_rect_height";
        public static readonly string REG_WINDOW_MAXIMIZED = "window_maximized";

        public static readonly string REG_ForegroundThreshold= "od_fgthreshold";
        public static readonly string REG_BackgroundThreshold= "od_bgthreshold";
        public static readonly string REG_ErodeSize = "od_erodesize";

        /// <summary>
        /// These are plain integer constants with distinct values: 1, 11 to 13, and 21 to 22.
        /// </summary>
        public const int PictureIdModified = 1;
        public const int PictureIdMaskEditBackground = 11;
        public const int PictureIdMaskEditForeground = 12;
        public const int PictureIdMaskEditUserMask = 13;
        public const int PictureIdChangeBackgroundBG = 21;
        public const int PictureIdChangeBackgroundFG = 22;

        public static readonly string HelpIDContents = "";
        public static readonly string HelpIDUninstallInstructions = "TOC_8";
        public static readonly string HelpIDEditmask = "TOC_2";
        public static readonly string HelpIDChangeBackgroundImage = "TOC_4";
        public static readonly string HelpIDSettings = "bgr_settings";

        public static readonly UInt64 MaskEditCircleWidth = 3;

        /// <summary>
        /// Returns true when bit 62 (groupmenuprefix) is set in the command's value, regardless of
        /// its other bits.
        /// </summary>
        public static bool IsGroupMenuCommand(MainCommands command)
        {
          return ((((ulong)command) & Globals.groupmenuprefix) == Globals.groupmenuprefix);
        }

        /// <summary>
        /// Maps a raw id to a declared MainCommands value by a linear scan over Enum.GetValues. An
        /// id that matches no member returns none rather than an undeclared enum value. The cast
        /// through UInt64 keeps the bit pattern, so a negative Int64 becomes a large unsigned value
        /// with bit 63 set, and ids carrying prefix bits 60 to 62 compare directly with prefixed
        /// members.
        /// </summary>
        public static MainCommands GetValidMainCommand(Int64 nId)
        {
            // Enum.GetValues allocates a new array on every call, so each lookup also passes over
            // all declared commands.
            Array aCommands = Enum.GetValues(typeof(MainCommands));
            MainCommands command = (MainCommands)((UInt64)nId);

            foreach (MainCommands declaredCommand in aCommands)
            {
                if (declaredCommand == command)
                {
                    return command;
                }
            }
         
            return MainCommands.none;
        }

        /// <summary>
        /// Returns the string Lang._ gives for the command's key and English text. The none command
        /// and any command without a case give an empty string. The cases and key/text pairs match
        /// GetMainCommandsTranslationObject one for one, so a new command needs an entry in both
        /// switches.
        /// </summary>
        public static string GetCommandTranslation(MainCommands command)
        {
            switch (command)
            {
                case MainCommands.none:
                    // The none command returns an empty string without calling Lang._.
                    return "";

                case MainCommands.exitprogram:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.ExitProgram", "Exit");

                case MainCommands.wizard_next:
                    return Ash_Lang2.Interop.Lang._("BGR.Wizard.Next", "Next");

                case MainCommands.wizard_back:
                    return Ash_Lang2.Interop.Lang._("BGR.Wizard.Back", "Back");

                case MainCommands.settings:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuSettings.Settings", "General options...");

                case MainCommands.language:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuSettings.Language", "Language...");

                case MainCommands.openfile:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.AddFile", "Add file...");

                case MainCommands.feedback:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.Feedback", "Feedback");

                case MainCommands.about:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.About", "About...");

                case MainCommands.zoom_plus:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomIn", "Zoom in");

                case MainCommands.zoom_minus:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomOut", "Zoom out");

                case MainCommands.zoom_fit:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuView.ZoomAll", "Zoom all");

                case MainCommands.exportas:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.SaveFileAs", "Save copy");

                case MainCommands.clipboard:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuFile.Clipboard", "Copy image to clipboard");

                case MainCommands.help:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuHelp.Help", "Help");

                case MainCommands.more:
                    // The more command uses the BGR.MenuSettings key with the text Settings, not a
                    // key named after the command.
                    return Ash_Lang2.Interop.Lang._("BGR.MenuSettings", "Settings");

                case MainCommands.pelmerel:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MenuMyPelmerel", "MyPelmerel");

                case MainCommands.ovl_mirror_h:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MirrorHorz", "Mirror horizontally");

                case MainCommands.ovl_mirror_v:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.MirrorVert", "Mirror vertically");


                case MainCommands.ovl_rotate_l:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.RotateL", "Rotate left");

                case MainCommands.ovl_rotate_r:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.RotateR", "Rotate right");


                case MainCommands.col_normal:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.ColorNormal", "Normal");


                case MainCommands.col_sepia:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.ColorSepia", "Sepia");

                case MainCommands.col_blackwhite:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.ColorBlackWhite", "Black & White");
                    
                case MainCommands.col_noir:
                    return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.ColorNoir", "Noir");
                    
                case MainCommands.upscale:
                     return Ash_Lang2.Interop.Lang._("BGR.CMainWindow.Upscaling", "Upscaling");

                 case MainCommands.editor_maskedit:
                    return Ash_Lang2.Interop.Lang._("BGR.Toolmenu.Edit", "Edit");

                case MainCommands.editor_changeBackground:
                    return Ash_Lang2.Interop.Lang._("BGR.Toolmenu.Background", "Background");
              
                // Commands with no case here get an empty string rather than an exception.
                default:
                    return "";
            }
        }

        /// <summary>
        /// Uses the same command-to-key mapping as GetCommandTranslation, but goes through
        /// Lang._to, passing the given target object and dependency property, and returns a
        /// TranslationObject. The none command and unlisted commands give null, so callers must
        /// check for null before using the result.
        /// </summary>
        public static TranslationObject GetMainCommandsTranslationObject(MainCommands command, DependencyObject target, DependencyProperty property)
        {       
            string strReset = Ash_Lang2.Interop.Lang._("BGR.Reset", "Reset");

            switch (command)
            {
                case MainCommands.none:
                    // The none command returns null without calling Lang._to.
                    return null;

                case MainCommands.exitprogram:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.ExitProgram", "Exit", target, property);

                case MainCommands.wizard_next:
                    return Ash_Lang2.Interop.Lang._to("BGR.Wizard.Next", "Next", target, property);

                case MainCommands.wizard_back:
                    return Ash_Lang2.Interop.Lang._to("BGR.Wizard.Back", "Back", target, property);

                case MainCommands.settings:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuSettings.Settings", "General options...", target, property);

                case MainCommands.language:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuSettings.Language", "Language...", target, property);

                case MainCommands.zoom_plus:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomIn", "Zoom in", target, property);

                case MainCommands.zoom_minus:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomOut", "Zoom out", target, property);

                case MainCommands.zoom_fit:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuView.ZoomAll", "Zoom all", target, property);

                case MainCommands.openfile:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.AddFile", "Add file...", target, property);

                case MainCommands.exportas:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.SaveFileAs", "Save copy", target, property);

                case MainCommands.clipboard:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuFile.Clipboard", "Copy image to clipboard", target, property);

                case MainCommands.feedback:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.Feedback", "Feedback", target, property);

                case MainCommands.about:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.About", "About...", target, property);

                case MainCommands.help:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuHelp.Help", "Help", target, property);

                case MainCommands.more:
                    return Ash_Lang2.Interop.Lang._to("BGR.MenuSettings", "Settings", target, property);

                case MainCommands.pelmerel:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MenuMyPelmerel", "MyPelmerel", target, property);


                case MainCommands.ovl_mirror_h:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MirrorHorz", "Mirror horizontally", target, property);

                case MainCommands.ovl_mirror_v:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.MirrorVert", "Mirror vertically", target, property);

                case MainCommands.ovl_rotate_l:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.RotateL", "Rotate left", target, property);

                case MainCommands.ovl_rotate_r:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.RotateR", "Rotate right", target, property);


                case MainCommands.col_normal:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.ColorNormal", "Normal", target, property);


                case MainCommands.col_sepia:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.ColorSepia", "Sepia", target, property);

                case MainCommands.col_blackwhite:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.ColorBlackWhite", "Black & White", target, property);
                    
                case MainCommands.col_noir:
                    return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.ColorNoir", "Noir", target, property);
                    
                case MainCommands.upscale:
                     return Ash_Lang2.Interop.Lang._to("BGR.CMainWindow.Upscaling", "Upscaling", target, property);

                 case MainCommands.editor_maskedit:
                    return Ash_Lang2.Interop.Lang._to("BGR.Toolmenu.Edit", "Edit", target, property);

                case MainCommands.editor_changeBackground:
                    return Ash_Lang2.Interop.Lang._to("BGR.Toolmenu.Background", "Background", target, property);
              
                // Unlisted commands return null, matching the none case.
                default:
                    return null;
            }
        }
    }
}
