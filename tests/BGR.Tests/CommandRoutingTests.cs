/*
 * Checks through Globals how MainCommands values split into groups by bit prefix, which raw ids
 * map back to declared commands, and what label each command gets. A command counts as part of a
 * group when every bit of the group's prefix is set in its value. The label tests first compare
 * the object form of each label with its text form for every enum value. They then switch the
 * language manager to German and back, so the language state is shared with every other test that
 * reads labels.
 */
using System;
using System.IO;
using BGR.classes;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The command groups that MainWindow.doMainCommand and the menus route on, and the command
    /// labels the buttons and menus show.
    /// </summary>
    public class CommandRoutingTests
    {
        /// <summary>
        /// True when all bits of nPrefix are set in the command's value; a prefix of 0 would match
        /// every command.
        /// </summary>
        private static bool hasPrefix(MainCommands command, ulong nPrefix)
        {
            return ((ulong)command & nPrefix) == nPrefix;
        }

        [Fact]
        public void EditorCommandsCarryTheEditorPrefixOnly()
        {
            MainCommands[] aEditorCommands =
            {
                MainCommands.ovl_mirror_h, MainCommands.ovl_mirror_v, MainCommands.ovl_rotate_l, MainCommands.ovl_rotate_r,
                MainCommands.col_normal, MainCommands.col_sepia, MainCommands.col_blackwhite, MainCommands.col_noir,
                MainCommands.upscale,
            };
            // The command name is passed as the assertion message, so a failure names the command
            // that broke the rule.
            foreach (MainCommands command in aEditorCommands)
            {
                Assert.True(hasPrefix(command, Globals.editorcommandprefix), command.ToString());
                Assert.False(hasPrefix(command, Globals.ainetprefix), command.ToString());
                Assert.False(Globals.IsGroupMenuCommand(command), command.ToString());
            }
        }

        [Fact]
        public void OnlyEditorModesAreGroupMenuCommands()
        {
            // Runs over every declared value, so any new enum member other than the two editor
            // modes must stay out of the group menus and off the online-service prefix.
            foreach (MainCommands command in Enum.GetValues(typeof(MainCommands)))
            {
                bool bEditorMode = command == MainCommands.editor_maskedit || command == MainCommands.editor_changeBackground;
                Assert.Equal(bEditorMode, Globals.IsGroupMenuCommand(command));
                Assert.False(hasPrefix(command, Globals.ainetprefix), command.ToString());
            }
        }

        [Fact]
        public void ValidMainCommandKeepsDeclaredIdsOnly()
        {
            Assert.Equal(MainCommands.zoom_fit, Globals.GetValidMainCommand((long)MainCommands.zoom_fit));
            Assert.Equal(MainCommands.upscale, Globals.GetValidMainCommand((long)MainCommands.upscale));
            // An online-service menu id (prefix + 17, the problem report) is no declared command.
            Assert.Equal(MainCommands.none, Globals.GetValidMainCommand((long)(Globals.ainetprefix + 17)));
            // A raw 3 is expected to fall back to none as well.
            Assert.Equal(MainCommands.none, Globals.GetValidMainCommand(3));
        }

        /// <summary>
        /// Smallest dependency object that gives GetMainCommandsTranslationObject a property to
        /// write the label into.
        /// </summary>
        private class LabelTarget : System.Windows.DependencyObject
        {
            public static readonly System.Windows.DependencyProperty LabelProperty =
                System.Windows.DependencyProperty.Register("Label", typeof(object), typeof(LabelTarget));
        }

        [Fact]
        public void LabelObjectsAgreeWithLabelTexts()
        {
            foreach (MainCommands command in Enum.GetValues(typeof(MainCommands)))
            {
                LabelTarget target = new LabelTarget();
                // The test expects this call both to return the label and, when there is one, to
                // store its text on target's Label property.
                object label = Globals.GetMainCommandsTranslationObject(command, target, LabelTarget.LabelProperty);
                // A null label must go with an empty text, as for none, whose text is "".
                Assert.Equal(Globals.GetCommandTranslation(command), label == null ? "" : label.ToString());
                // When no label object comes back, the property must stay unset, so it reads null.
                Assert.Equal(label == null ? null : Globals.GetCommandTranslation(command), target.GetValue(LabelTarget.LabelProperty));
            }
        }

        [Fact]
        public void CommandLabelsFollowTheCurrentLanguage()
        {
            // Without any language switch the labels are English.
            Assert.Equal("", Globals.GetCommandTranslation(MainCommands.none));
            Assert.Equal("Zoom in", Globals.GetCommandTranslation(MainCommands.zoom_plus));
            Assert.Equal("Zoom out", Globals.GetCommandTranslation(MainCommands.zoom_minus));
            Assert.Equal("Settings", Globals.GetCommandTranslation(MainCommands.more));
            Assert.Equal("MyPelmerel", Globals.GetCommandTranslation(MainCommands.pelmerel));
            Assert.Equal("Next", Globals.GetCommandTranslation(MainCommands.wizard_next));

            // The language file the program ships is copied next to the build output.
            string sLangFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang");
            // The trailing separator makes the URI name the Lang folder itself rather than a file
            // called Lang in the output folder.
            Ash_Lang2.AshLangManager.AddEx(new Uri(sLangFolder + Path.DirectorySeparatorChar).AbsoluteUri, "BGRemoverCS");
            try
            {
                // Labels are looked up on each call, so the next lookup after a language switch
                // already returns the new text.
                Ash_Lang2.AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID("de-de");
                Assert.Equal("Vergrößern", Globals.GetCommandTranslation(MainCommands.zoom_plus));
                Assert.Equal("Weiter", Globals.GetCommandTranslation(MainCommands.wizard_next));
                Assert.Equal("Schwarzweiß", Globals.GetCommandTranslation(MainCommands.col_blackwhite));
            }
            finally
            {
                // Restoring English in finally keeps later tests that expect English labels
                // correct even when an assertion above fails.
                Ash_Lang2.AshLangManager.CurrentLanguage = new LangID2.Interop.LanguageID("en-us");
            }
            // Confirms that the switch back took effect.
            Assert.Equal("Zoom in", Globals.GetCommandTranslation(MainCommands.zoom_plus));
        }
    }
}
