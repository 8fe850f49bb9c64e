/*
 * Declares what a video wall shell window exposes: its wall window ID, z-order, last frame rates
 * and overlay IDs, plus placing, re-sourcing and removing it.
 */
using NorreTra.Common;
using NorreTra.VideowallController;

namespace NorreTra.VideowallController
{
    public interface IVideoShellWindow
    {
        FrameRates LastFrameRates { get; set; }
        int ZIndex { get; set; }
        uint WindowID { get; set; }
        uint ShowRatesSubWindowID { get; set; }
        uint ShowRatesOverlayID { get; set; }

        void Remove();

        void SetWindow(WindowInfo info, SourceBase source);
        void SetStream(SourceBase source);
        int GetWindowIndex();
    }
}
