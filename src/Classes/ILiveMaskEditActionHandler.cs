namespace BGR.classes
{
    /// <summary>
    /// Callback which the maskedit uses to communicate changes and was initialited in the
    /// </summary>
    public interface ILiveMaskEditActionHandler
    {
        /// <summary>
        /// Control interface, if the maskEditor is changes the editing MaskMode
        /// </summary>
        void Update_MaskMode(Globals.MaskEditMode MaskMode);

        /// <summary>
        /// Control interface, if the maskEditor is changed the Brush width
        /// </summary>
        void Update_BrushWidth(int nWidth);

        /// <summary>
        /// Control interface, if the maskEditor is changed the background transparency
        /// </summary>
        void Update_BG_Transparency(int nValue);

        /// <summary>
        /// Control interface, if the maskEditor has change: apply the change permanently (as the undo stack call for 
        /// UI lock and unlock)
        /// </summary>
        /// <summary>
        /// Control interface, if the maskEditor has change: break the changes and restore the old state (as the undo stack call for 
        /// UI lock and unlock)
        /// </summary>
        void ApplyMaskEditChanges(bool bBreak);

        /// <summary>
        /// Reset all changes done to a mask
        /// </summary>
        void ResetMaskEditChanges();
    }
}
