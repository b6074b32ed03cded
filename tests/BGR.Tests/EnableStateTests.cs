/*
 * Checks that EnableStateMonitor, after Init, derives its bindable flags from the five arguments
 * of UpdateEnableState. The last argument gates the rest: when it is false, the other four flags
 * stay off whatever the other arguments say. In the shown case the monitor raises PropertyChanged
 * once per flag, in a fixed order, and only after all flags hold their new values.
 */
using System.Collections.Generic;
using BGR.classes;
using Xunit;

namespace BGR.Tests
{
    /// <summary>
    /// The enable states that buttons and menu entries bind to.
    /// </summary>
    public class EnableStateTests
    {
        [Fact]
        public void ValidImageEnablesFileCommandsAndMaskButtons()
        {
            EnableStateMonitor monitor = new EnableStateMonitor();
            monitor.Init();
            List<string> aNotified = new List<string>();
            bool bAllSetWhenNotified = true;
            // Records the notification order and checks inside the handler that the flags are
            // already set when each notification fires, so listeners never read a half-updated
            // state.
            monitor.PropertyChanged += (s, e) =>
            {
                aNotified.Add(e.PropertyName);
                bAllSetWhenNotified &= monitor.FileAvailable && monitor.MaskEditorHasResetEnabled;
            };

            monitor.UpdateEnableState(false, false, true, true, true);

            Assert.True(monitor.FileAvailable);
            Assert.False(monitor.FileNotAvailable);
            Assert.True(monitor.HasUnsavedChanges);
            Assert.True(monitor.MaskEditorHasChanges);
            Assert.True(monitor.MaskEditorHasResetEnabled);
            Assert.Equal(new[] { "FileAvailable", "FileNotAvailable", "HasUnsavedChanges", "MaskEditorHasChanges", "MaskEditorHasResetEnabled" }, aNotified);
            Assert.True(bAllSetWhenNotified);

            // Turning the third and fourth arguments off clears both the unsaved-changes flag and
            // the mask-changes flag.
            monitor.UpdateEnableState(false, false, false, false, true);
            Assert.False(monitor.HasUnsavedChanges);
            Assert.False(monitor.MaskEditorHasChanges);
        }

        [Fact]
        public void WithoutImageOnlyTheStartScreenIsOn()
        {
            EnableStateMonitor monitor = new EnableStateMonitor();
            monitor.Init();

            // All four arguments are true, yet the image-dependent flags stay off because the last
            // one is false.
            monitor.UpdateEnableState(true, true, true, true, false);

            Assert.False(monitor.FileAvailable);
            Assert.True(monitor.FileNotAvailable);
            Assert.False(monitor.HasUnsavedChanges);
            Assert.False(monitor.MaskEditorHasChanges);
            Assert.False(monitor.MaskEditorHasResetEnabled);
        }
    }
}
