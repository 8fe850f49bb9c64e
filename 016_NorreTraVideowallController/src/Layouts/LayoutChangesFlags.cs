namespace NorreTra.VideowallController.Layouts
{
    using System;

    /// <summary>
    /// Each member holds one bit, so several changes combine with | and are tested with HasFlag or
    /// &amp;. A new member must take the next unused power of two, since reusing a bit merges two
    /// changes.
    /// </summary>
    [Flags]
    public enum LayoutChangesFlags
    {
        /// <summary>
        /// Zero means nothing changed; HasFlag(None) is always true, so test for it with ==
        /// instead.
        /// </summary>
        None = 0,
        WINDOW_ADDED = 1,
        WINDOW_DELETED = 2,
        WINDOW_POSITION_CHANGED = 4,
        WINDOW_SOURCE_CHANGED = 8,
        WINDOW_IMAGE_OVERLAY_CHANGED = 0x10,
        WINDOW_OVERLAYS_DELETED = 0x20,
        WINDOW_TEXT_OVERLAY_ADDED = 0x40,
        WINDOW_BORDER_CHANGED = 0x80,
        WINDOW_ZINDEX_CHANGED = 0x100,
        WINDOW_PROCAMPS_CHANGED = 0x200,
        WINDOW_FILTERING_CHANGED = 0x400,
        WINDOW_BACKGROUND_COLOR_CHANGED = 0x800,
        WINDOW_SOURCE_REGION_CHANGED = 0x1000,
        WINDOW_BLENDING_TYPE_CHANGED = 0x2000,
        WINDOW_BLENDING_ALPHA_CHANGED = 0x4000,
        WINDOW_COLOR_KEY_CHANGED = 0x8000,
        WINDOW_COLOR_KEY_RANGE_CHANGED = 0x10000,
        WINDOW_INVERSESCKFLAG_CHANGED = 0x20000,
        WINDOW_GEOMETRIC_OPTION_CHANGED = 0x40000,
        WINDOW_SOURCE_INACTIVEACTION_CHANGED = 0x80000,
        LAYOUT_RENAMED = 0x100000,
        LAYOUT_DELETED = 0x200000,
        LAYOUT_BACKGROUND_COLOR_CHANGED = 0x400000,
        LAYOUT_BACKGROUND_IMAGE_SET = 0x800000,
        LAYOUT_BACKGROUND_IMAGE_REMOVED = 0x1000000,
        LAYOUT_BORDER_CHANGED = 0x2000000,
        LAYOUT_DATETIME_ADDED = 0x4000000,
        LAYOUT_DATETIME_REMOVED = 0x8000000,
        /// <summary>
        /// LAYOUT_ADDED is 0x10000000; bits up to 0x40000000 remain before the sign bit of the int
        /// backing type.
        /// </summary>
        LAYOUT_ADDED = 0x10000000
    }
}
