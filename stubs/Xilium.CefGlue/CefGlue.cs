// Stand-in for Xilium.CefGlue, the .NET binding of the Chromium Embedded Framework (CEF), which is
// not served. CEF is a renderer: this stand-in keeps the calls the video-wall controller makes
// (runtime load/initialise/message loop/shutdown, browser creation and navigation) and "renders"
// every page as one blank frame of the view size, handed to the client's render handler, so the
// controller's web-page source runs without Chromium.
using System;
using System.Runtime.InteropServices;

namespace Xilium.CefGlue
{
    public enum CefRuntimePlatform { Windows, Linux, MacOSX }

    public enum CefPaintElementType { View, Popup }

    public static class CefRuntime
    {
        private static bool initialized;

        public static CefRuntimePlatform Platform
        {
            get
            {
                switch (Environment.OSVersion.Platform)
                {
                    case PlatformID.Win32NT: return CefRuntimePlatform.Windows;
                    case PlatformID.MacOSX: return CefRuntimePlatform.MacOSX;
                    default: return CefRuntimePlatform.Linux;
                }
            }
        }

        /// <summary>
        /// Loads nothing, unlike CefGlue's Load, which loads the native libcef and checks its
        /// version.
        /// </summary>
        public static void Load() { }

        /// <summary>This process is never a CEF sub-process: -1 as CEF returns for the browser process.</summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application, IntPtr windowsSandboxInfo)
        {
            return -1;
        }

        /// <summary>
        /// Every argument is ignored, unlike CefGlue, which hands the settings and application to
        /// CEF; only a second call before Shutdown is refused.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            if (initialized)
                throw new InvalidOperationException("CEF runtime already initialized.");
            initialized = true;
        }

        /// <summary>
        /// Does nothing, unlike CEF, which runs queued browser work here; this stub paints
        /// synchronously instead.
        /// </summary>
        public static void DoMessageLoopWork() { }

        public static void Shutdown()
        {
            initialized = false;
        }
    }

    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args) { Args = args; }
        public string[] Args { get; private set; }
    }

    public sealed class CefSettings
    {
        public bool SingleProcess { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public string LocalesDirPath { get; set; }
        public string ResourcesDirPath { get; set; }
        public string UserDataPath { get; set; }
        public bool NoSandbox { get; set; }
        public string BrowserSubprocessPath { get; set; }
    }

    public struct CefColor
    {
        public CefColor(byte alpha, byte red, byte green, byte blue)
        {
            A = alpha; R = red; G = green; B = blue;
        }
        public byte A { get; private set; }
        public byte R { get; private set; }
        public byte G { get; private set; }
        public byte B { get; private set; }
    }

    public sealed class CefBrowserSettings
    {
        public CefColor BackgroundColor { get; set; }
    }

    public struct CefRectangle
    {
        public CefRectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }

    public sealed class CefWindowInfo
    {
        private CefWindowInfo() { }
        public static CefWindowInfo Create() { return new CefWindowInfo(); }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool TransparentPaintingEnabled { get; set; }
    }

    public abstract class CefApp
    {
    }

    public abstract class CefLifeSpanHandler
    {
        protected internal virtual void OnAfterCreated(CefBrowser browser) { }
        protected internal virtual void OnBeforeClose(CefBrowser browser) { }
    }

    public abstract class CefRenderHandler
    {
        protected internal abstract bool GetViewRect(CefBrowser browser, ref CefRectangle rect);
        protected internal abstract void OnPaint(CefBrowser browser, CefPaintElementType type, CefRectangle[] dirtyRects, IntPtr buffer, int width, int height);
    }

    public abstract class CefClient
    {
        protected internal virtual CefLifeSpanHandler GetLifeSpanHandler() { return null; }
        protected internal virtual CefRenderHandler GetRenderHandler() { return null; }
    }

    public sealed class CefFrame
    {
        private readonly CefBrowser browser;
        internal CefFrame(CefBrowser browser) { this.browser = browser; }
        public string Url { get; private set; }

        public void LoadUrl(string url)
        {
            Url = url;
            browser.Paint();
        }
    }

    public sealed class CefBrowser
    {
        private readonly CefFrame mainFrame;
        private readonly CefBrowserHost host;
        internal readonly CefClient Client;
        internal readonly CefBrowserSettings Settings;

        internal CefBrowser(CefClient client, CefBrowserSettings settings)
        {
            Client = client;
            Settings = settings ?? new CefBrowserSettings();
            mainFrame = new CefFrame(this);
            host = new CefBrowserHost(this);
        }

        public CefFrame GetMainFrame() { return mainFrame; }
        public CefBrowserHost GetHost() { return host; }

        /// <summary>Hands one frame of the view size, filled with the background colour, to the render handler.</summary>
        internal void Paint()
        {
            if (host.IsClosed)
                return;
            CefRenderHandler renderHandler = Client.GetRenderHandler();
            if (renderHandler == null)
                return;
            CefRectangle rect = new CefRectangle();
            if (!renderHandler.GetViewRect(this, ref rect) || rect.Width <= 0 || rect.Height <= 0)
                return;
            int size = rect.Width * rect.Height * 4;
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                CefColor c = Settings.BackgroundColor;
                byte[] line = new byte[rect.Width * 4];
                for (int i = 0; i < line.Length; i += 4)
                {
                    line[i] = c.B; line[i + 1] = c.G; line[i + 2] = c.R; line[i + 3] = c.A;
                }
                for (int y = 0; y < rect.Height; y++)
                    Marshal.Copy(line, 0, buffer + y * line.Length, line.Length);
                renderHandler.OnPaint(this, CefPaintElementType.View, new[] { rect }, buffer, rect.Width, rect.Height);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }

    public sealed class CefBrowserHost
    {
        private readonly CefBrowser browser;
        internal CefBrowserHost(CefBrowser browser) { this.browser = browser; }
        internal bool IsClosed { get; private set; }

        /// <summary>
        /// Creates the browser, calls OnAfterCreated and paints before returning, whereas CEF
        /// creates browsers asynchronously and calls OnAfterCreated later.
        /// </summary>
        public static void CreateBrowser(CefWindowInfo windowInfo, CefClient client, CefBrowserSettings settings, string url)
        {
            CefBrowser browser = new CefBrowser(client, settings);
            CefLifeSpanHandler lifeSpanHandler = client.GetLifeSpanHandler();
            if (lifeSpanHandler != null)
                lifeSpanHandler.OnAfterCreated(browser);
            browser.GetMainFrame().LoadUrl(url);
        }

        public CefBrowser GetBrowser() { return browser; }

        /// <summary>
        /// forceClose is ignored and OnBeforeClose runs at once, without CEF's asynchronous close
        /// sequence.
        /// </summary>
        public void CloseBrowser(bool forceClose = false)
        {
            if (IsClosed)
                return;
            IsClosed = true;
            CefLifeSpanHandler lifeSpanHandler = browser.Client.GetLifeSpanHandler();
            if (lifeSpanHandler != null)
                lifeSpanHandler.OnBeforeClose(browser);
        }

        /// <summary>
        /// Repaints at once, whereas CEF only schedules a view-rect query and a repaint.
        /// </summary>
        public void WasResized() { browser.Paint(); }
    }
}
