/*
 * Gives each main program command a fixed 64-bit code built from bit shifts plus small offsets, so
 * related commands share their high bits. toolMenu compares these codes to choose which editor
 * panel to show and to bind its two radio buttons.
 */
namespace BGR.classes
{
    public enum MainCommands : ulong
    {
        none = 0,
        exitprogram = 1,
        /// <summary>
        /// wizard_back is wizard_next plus one: 32 + 1 = 33, so both share bit 5.
        /// </summary>
        wizard_next = (1UL << 5),
        wizard_back = (1UL << 5) + 1,
        settings = (1UL << 8) + (1UL << 2),
        language = (1UL << 8) + (1UL << 3),
        about = (1UL << 8) + (1UL << 4),
        feedback = (1UL << 8) + (1UL << 4) + 1,
        zoom_plus = (1UL << 11) + 1,                /// 0x0801
        zoom_minus = (1UL << 11) + 2,               /// 0x0802
        zoom_fit = (1UL << 11) + 4,                 /// 0x0804
        openfile = (1UL << 12) + 1,                 /// 0x1001
        exportas = (1UL << 12) + 2,                 /// 0x1002
        clipboard = (1UL << 12) + 8,                /// 0x1008
        help = (1UL << 12) + 16,                    /// 0x1010
        more = (1UL << 12) + 16 + 1,
        pelmerel = (1UL << 12) + 16 + 2,
        /// <summary>
        /// Each ovl, col and upscale value sets bit 61 and bit 12 on top of its own group bit, so a
        /// test on bit 61 separates all of them from the values above.
        /// </summary>
        ovl_mirror_h = (1UL << 61) + (1UL << 12) + (1UL << 9) + 1,             /// 0x2000 0000 0000 1201
        ovl_mirror_v = (1UL << 61) + (1UL << 12) + (1UL << 9) + 2,             /// 0x2000 0000 0000 1202
        ovl_rotate_l = (1UL << 61) + (1UL << 12) + (1UL << 9) + 4,             /// 0x2000 0000 0000 1204
        ovl_rotate_r = (1UL << 61) + (1UL << 12) + (1UL << 9) + 8,             /// 0x2000 0000 0000 1208
        col_normal = (1UL << 61) + (1UL << 12) + (1UL << 10) + 1,  /// 0x2000 0000 0000 1401
        col_sepia = (1UL << 61) + (1UL << 12) + (1UL << 10) + 2,   /// 0x2000 0000 0000 1402
        col_blackwhite = (1UL << 61) + (1UL << 12) + (1UL << 10) + 4,/// 0x2000 0000 0000 1404
        col_noir = (1UL << 61) + (1UL << 12) + (1UL << 10) + 8,      /// 0x2000 0000 0000 1408
        upscale = (1UL << 61) + (1UL << 12) + (1UL << 10) + (1UL << 4) + 1,     /// 0x2000 0000 0000 1411
        ///editormode command
        editor_maskedit = (1UL << 62) + (1UL << 13) + 1,          /// 0x4000 0000 0000 2001
        /// <summary>
        /// Both editor values set bit 62 plus bit 13; toolMenu maps exactly these two to the mask
        /// edit and change background panels.
        /// </summary>
        editor_changeBackground = (1UL << 62) + (1UL << 13) + 2,   /// 0x4000 0000 0000 2002
    }
}
