namespace BGR.classes
{
    /// <summary>
    /// Layer ids of the mask editor, as the image processor names them (see Globals.PictureId*).
    /// </summary>
    public enum ImageLayer
    {
        IL_BACKGROUND_IMAGE = 11,
        IL_KNOWLEDGE_MASK_IMAGE = 12,
        IL_USER_MASK_IMAGE = 13,
    }
}
