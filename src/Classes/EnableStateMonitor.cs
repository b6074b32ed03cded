/*
 * Keeps the enable and visibility flags for commands and editor controls, and hands out WPF
 * Bindings whose source is this instance. getBindingFromCommand picks which flag a command's
 * control binds to. UpdateEnableState recomputes the image-dependent flags from the editor's state
 * and raises change notifications for them. Init should run first, because until then every flag
 * is false, so commands bound to Enabled would read false.
 */
using System;
using Common.Logging;
using Common.Logging.Classes;
using System.ComponentModel;
using System.Windows.Data;

namespace BGR.classes
{
    public class EnableStateMonitor : INotifyPropertyChanged
    {
        private Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();


        /// <summary>
        /// Enabled and Disabled are assigned here and nowhere else in this class. They are also not
        /// among the names UpdateEnableState notifies, so bindings to them depend on these values
        /// being set before the binding reads them.
        /// </summary>
        public void Init()
        {
            Disabled = false;
            Enabled = true;
            FileAvailable = false;
            FileNotAvailable = true;
            HasUnsavedChanges = false;

            MaskEditorHasChanges = false;
            MaskEditorHasResetEnabled = false;
        }

        public bool Disabled { get; set; }
        public bool Enabled { get; set; }
        public bool FileAvailable { get; set; }
        public bool FileNotAvailable { set; get; }
        public bool HasUnsavedChanges { get; set; }
        public bool MaskEditorHasChanges { set; get; }
        public bool MaskEditorHasResetEnabled { set; get; }

        public event PropertyChangedEventHandler PropertyChanged;

        private void notifyPropertyChanged(String name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Each Binding path is the property name given as a string. Renaming a property without
        /// changing the string leaves the binding unresolved, and WPF raises no exception for that.
        /// </summary>
        public Binding GetMaskEditorHasResetEnabledBinding()
        {
            Binding b = new Binding("MaskEditorHasResetEnabled");
            b.Source = this;

            return b;
        }

        public Binding GetMaskEditorHasChangesBinding()
        {
            Binding b = new Binding("MaskEditorHasChanges");
            b.Source = this;

            return b;
        }

        /// <summary>
        /// The start screen follows FileNotAvailable, which UpdateEnableState sets to true exactly
        /// when the image is not valid.
        /// </summary>
        public Binding GetStartScreenVisibilityBinding()
        {
            Binding b = new Binding("FileNotAvailable");
            b.Source = this;

            return b;
        }

        public Binding getBindingFromCommand(MainCommands command)
        {
            Binding b = null;

            // Any command with the ainetprefix bit (bit 60) set binds to Enabled before the switch
            // is consulted, so such commands need no case of their own.
            if ((((ulong)command) & Globals.ainetprefix) == Globals.ainetprefix)
            {
                b = new Binding("Enabled");
            }
            else
            {
                switch (command)
                {
                    case MainCommands.none:
                        b = new Binding("Disabled");
                        break;
                    case MainCommands.exitprogram:
                    case MainCommands.wizard_back:
                    case MainCommands.wizard_next:

                    case MainCommands.settings:
                    case MainCommands.language:
                    case MainCommands.about:
                    case MainCommands.feedback:

                    case MainCommands.openfile:
                    case MainCommands.help:
                    case MainCommands.more:
                    case MainCommands.pelmerel:
                    case MainCommands.ovl_mirror_h:
                    case MainCommands.ovl_mirror_v:

                    case MainCommands.ovl_rotate_l:
                    case MainCommands.ovl_rotate_r:
                    case MainCommands.col_normal:
                    case MainCommands.col_sepia:

                    case MainCommands.col_blackwhite:
                    case MainCommands.col_noir:
                    case MainCommands.upscale:
                        b = new Binding("Enabled");
                        break;
                    case MainCommands.zoom_plus:
                    case MainCommands.zoom_minus:
                    case MainCommands.zoom_fit:
                    case MainCommands.editor_maskedit:
                    case MainCommands.editor_changeBackground:
                        b = new Binding("FileAvailable");
                        break;
                    case MainCommands.exportas:
                    case MainCommands.clipboard:
                        b = new Binding("HasUnsavedChanges");
                        break;

                    default:
                        break;
                }

            }

            // The none command and any command without a case fall back to Disabled, which Init
            // keeps false.
            if(b == null)
            {
                b = new Binding("Disabled");
            }

            b.Source = this;

            return b;
        }


        public void UpdateEnableState(bool bHasUnsavedChanges, bool bHasUnsavedEdits, bool HasUnsavedMaskEditorEdits, bool MaskEditorResetEnabled, bool bImageIsvalid)
        {
            FileAvailable = (bImageIsvalid);
            FileNotAvailable = !bImageIsvalid;
            // Every derived flag is gated by image validity. For example, bImageIsvalid true with
            // only bHasUnsavedEdits true gives HasUnsavedChanges true, while bImageIsvalid false
            // forces it false whatever the other arguments are.
            HasUnsavedChanges = bImageIsvalid && (bHasUnsavedChanges || bHasUnsavedEdits || HasUnsavedMaskEditorEdits);

            MaskEditorHasChanges = bImageIsvalid & HasUnsavedMaskEditorEdits;
            MaskEditorHasResetEnabled = bImageIsvalid & MaskEditorResetEnabled;

            // Notifications are raised only after all five fields are assigned, so a listener
            // reacting to one name already sees the others in their new state.
            notifyPropertyChanged("FileAvailable");
            notifyPropertyChanged("FileNotAvailable");
            notifyPropertyChanged("HasUnsavedChanges");
            notifyPropertyChanged("MaskEditorHasChanges");
            notifyPropertyChanged("MaskEditorHasResetEnabled");
        }


    }
}
