/*
 * Describes one layout change: the layout, the affected window and its index, an active flag, and
 * flags for what changed, all set by the constructor and left writable.
 */
namespace NorreTra.VideowallController.Layouts
{
    public class LayoutInfoChangeItem
    {
        public LayoutInfoChangeItem(NorreTra.Common.LayoutInfo info, NorreTra.Common.WindowInfo windowInfo, int windowIndex, bool isActive, LayoutChangesFlags changeFlags)
        {
            this.Layout = info;
            this.WindowInfo = windowInfo;
            this.WindowIndex = windowIndex;
            this.IsActive = isActive;
            this.ChangeFlags = changeFlags;
        }
        public NorreTra.Common.LayoutInfo Layout { get; set; }
        public NorreTra.Common.WindowInfo WindowInfo { get; set; }
        public int WindowIndex { get; set; }
        public bool IsActive { get; set; }
        public LayoutChangesFlags ChangeFlags { get; set; }
    }
}
