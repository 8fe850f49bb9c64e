/*
 * Renders a page without a window through CEF at a fixed size and passes each painted view frame
 * to subscribers. CEF reaches the client through two nested handlers that point back at it: the
 * life-span one stores the browser once it is created and clears it before close, and the render
 * one reports the client's size and forwards view paints to ImageReadyEvent. LoadURL and
 * CloseBrowser do nothing until the browser is stored.
 */
using System;
using Xilium.CefGlue;

namespace NorreTra.HTML
{
    /// <summary>
    /// Windowless CEF client: keeps the browser it creates and raises ImageReadyEvent with every
    /// frame CEF paints at the client's size.
    /// </summary>
    public class SolvitraCefClient : CefClient, IDisposable
    {
        /// <summary>
        /// Fixed at construction and reported by GetViewRect, so a 1920 x 1080 client asks CEF for
        /// 1920 x 1080 frames.
        /// </summary>
        private readonly int width;
        private readonly int height;
        private readonly LifeSpanHandler lifeSpanHandler;
        private readonly RenderHandler renderHandler;
        private CefBrowser browser;

        public SolvitraCefClient(int width, int height)
        {
            this.width = width;
            this.height = height;
            lifeSpanHandler = new LifeSpanHandler(this);
            renderHandler = new RenderHandler(this);
        }

        public event EventHandler<ImageReadyEventArgs> ImageReadyEvent;

        public bool isBrowserCreated()
        {
            return browser != null;
        }

        public void LoadURL(string url)
        {
            if (browser != null)
                browser.GetMainFrame().LoadUrl(url);
        }

        /// <summary>
        /// Forced close; OnBeforeClose then sets browser back to null.
        /// </summary>
        public void CloseBrowser()
        {
            if (browser != null)
                browser.GetHost().CloseBrowser(true);
        }

        public void Dispose()
        {
            browser = null;
        }

        protected override CefLifeSpanHandler GetLifeSpanHandler()
        {
            return lifeSpanHandler;
        }

        protected override CefRenderHandler GetRenderHandler()
        {
            return renderHandler;
        }

        private class LifeSpanHandler : CefLifeSpanHandler
        {
            private readonly SolvitraCefClient client;
            public LifeSpanHandler(SolvitraCefClient client) { this.client = client; }

            protected override void OnAfterCreated(CefBrowser browser)
            {
                client.browser = browser;
            }

            protected override void OnBeforeClose(CefBrowser browser)
            {
                client.browser = null;
            }
        }

        private class RenderHandler : CefRenderHandler
        {
            private readonly SolvitraCefClient client;
            public RenderHandler(SolvitraCefClient client) { this.client = client; }

            protected override bool GetViewRect(CefBrowser browser, ref CefRectangle rect)
            {
                rect = new CefRectangle(0, 0, client.width, client.height);
                return true;
            }

            protected override void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height)
            {
                // Popup paints are dropped, and the buffer is only valid during this call, so
                // handlers must copy it before returning.
                if (type == CefPaintElementType.View)
                    client.ImageReadyEvent?.Invoke(client, new ImageReadyEventArgs(buffer, width, height));
            }
        }
    }
}
