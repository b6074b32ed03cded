namespace BGR.classes
{
    /// <summary>
    /// provides a callback for the slider changes at the Changebackground panel, when it becomes active
    /// </summary>
    public interface ILiveChangebackgroundActionHandler
    {
        /// <summary>
        /// Update function, if a change was done in changebackground mode
        /// should be called with switches off/on
        /// </summary>
        /// <param name="Mode">which background choice to use</param>
        /// <param name="bForceBGUpdate">force a background deletion and re-creation (otherweise the BG is reused for performance reasons)</param>
        /// <returns>-2 if error</returns>
        int UpdatebackgroundAction(Globals.bgMode Mode, Globals.bgColorMode colorMode, string backgroundImagePath, int nTransparency, int nBlurFactor, bool bKeepAspectRatio, bool bForceBGUpdate);
    }

}
