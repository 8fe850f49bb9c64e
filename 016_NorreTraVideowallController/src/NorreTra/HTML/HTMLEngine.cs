/*
 * Wraps an offscreen CefGlue browser and passes each rendered frame on to subscribers of
 * OnImageReady. A static constructor loads and initializes the CEF runtime once per process,
 * before any instance exists, with windowless rendering and paths under the process directory.
 * Each instance builds windowless window info and a client sized to the requested width and
 * height, and relays the client's ImageReadyEvent. No browser exists until URI is first set: that
 * first set creates it, and later sets navigate it. Dispose, or the finalizer, closes the browser
 * and disposes the client.
 */
using NorreTra.Common;
using NorreTra.Common.Logging;
using System;
using System.IO;
using Xilium.CefGlue;

namespace NorreTra.HTML
{
    public class HTMLEngine : IDisposable
    {
        private static CefMainArgs cefMainArgs;
        private static SolvitraCefApp cefApp;
        private Uri uri;
        private CefBrowserSettings cefBrowserSettings;
        private SolvitraCefClient cefClient;
        private CefWindowInfo cefWindowInfo;
        private static ILogger log = null;
        /// <summary>
        /// Per-instance counter: the constructor raises it to one and Release lowers it, so a
        /// single Release call brings it to zero and detaches the frame handler.
        /// </summary>
        private int refCount = 0;
        /// <summary>
        /// Set from RenderingMode in the constructor; when false the browser gets an opaque white
        /// background.
        /// </summary>
        private bool isTransparent;

        static HTMLEngine()
        {
            log = LogManager.GetLogger<HTMLEngine>();
            log.Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            try
            {
                // Loads the native CEF library, which the CefRuntime calls below depend on.
                CefRuntime.Load();
            }
            catch (Exception e)
            {
            }
            
            cefMainArgs = new CefMainArgs(new string[0]);
           
            // CEF applications have multiple sub-processes (render, plugin, GPU, etc)
            if(CefRuntime.ExecuteProcess(cefMainArgs, cefApp, IntPtr.Zero) != -1)
            {
                Console.Error.WriteLine("CefRuntime could not the secondary process.");
            }
            // The multi-threaded message loop is used only on Windows. Windowless rendering lets
            // the client receive frames as images instead of drawing into a window. Locales,
            // resources, user data and the subprocess executable are all looked up in the process
            // directory.
            CefSettings cefSettings = new CefSettings {
                SingleProcess = false,
                MultiThreadedMessageLoop = CefRuntime.Platform == CefRuntimePlatform.Windows,
                WindowlessRenderingEnabled = true,
                LocalesDirPath = Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(), "locales"),
                ResourcesDirPath = NorreTraUtils.GetCurrentProcessDirectory(),
                UserDataPath = NorreTraUtils.GetCurrentProcessDirectory(),
                NoSandbox = true,
                BrowserSubprocessPath = Path.Combine(NorreTraUtils.GetCurrentProcessDirectory(), "cefclient")
            };

            cefApp = new SolvitraCefApp();
            CefRuntime.Initialize(cefMainArgs, cefSettings, cefApp, IntPtr.Zero);
          
            log.Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }
        public HTMLEngine(uint browserWidth, uint browserHeight, RenderingMode renderingMode)
        {
            log.Debug(String.Format("{0} - {1} - {2}", NorreTraUtils.GetCurrentMethodName(), "HTMLEngine(uint browserWidth, uint browserHeight, RenderingMode renderingMode)", "Entered"));
            log.Debug(String.Format("{0} - {1},{2},{3} - {4}", NorreTraUtils.GetCurrentMethodName(), browserWidth.ToString(), browserHeight.ToString(), renderingMode.ToString(), "Entered"));
            try
            {
                isTransparent = renderingMode == RenderingMode.Transparent ? true : false;
                refCount += 1;
                // Only window info and client are built here; the browser itself is created by the
                // URI setter.
                cefWindowInfo = CefWindowInfo.Create();
                cefWindowInfo.WindowlessRenderingEnabled = true;
                // The unsigned sizes are cast to int, so 1920 by 1080 pass through unchanged.
                cefClient = new SolvitraCefClient((int)browserWidth, (int)browserHeight);
                // This subscription lets CefClient_ImageReadyEvent relay each rendered image to
                // OnImageReady.
                cefClient.ImageReadyEvent += CefClient_ImageReadyEvent;
            }
            catch (Exception e)
            {

            }
            log.Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }
        /// <summary>
        /// Runs the same cleanup when the object is collected without an explicit Dispose call.
        /// </summary>
        ~HTMLEngine()
        {
            Dispose();
        }

        public void Dispose()
        {
            // A client that failed to construct stays null, and then only the finalizer
            // suppression runs.
            if(cefClient != null)
            {
                cefClient.ImageReadyEvent -= CefClient_ImageReadyEvent;
                cefClient.CloseBrowser();
                cefClient.Dispose();
            }

            GC.SuppressFinalize(this);
        }
        public event EventHandler<ImageReadyEventArgs> OnImageReady;
        public Uri URI
        {
            get
            {
                return uri;
            }
            set
            {
                uri = value;
                // The first assignment creates the browser with the stored window info and client
                // and loads uri directly; later assignments call LoadURL on the existing browser.
                if (!cefClient.isBrowserCreated())
                {
                    log.Debug(String.Format("{0} - {1}", "Set URI: CreateBrowser: ", uri.ToString()));
                    cefBrowserSettings = new CefBrowserSettings();
                    // Transparent mode keeps the default settings, so the page background is not
                    // painted over.
                    if (!isTransparent)
                    {
                        cefBrowserSettings.BackgroundColor = new CefColor(255, 255, 255, 255);
                    }
                    CefBrowserHost.CreateBrowser(cefWindowInfo, cefClient, cefBrowserSettings, uri.ToString());
                }
                else
                {
                    log.Debug(String.Format("{0} - {1}", "Set URI: Load URI: ", uri.ToString()));
                    cefClient.LoadURL(uri.ToString());
                }
            }
        }
        public void Release()
        {
            log.Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            // At zero the handler is removed, so frames stop reaching OnImageReady; Release itself
            // neither closes the browser nor disposes the client.
            refCount -= 1;
            if (refCount == 0)
            {
                cefClient.ImageReadyEvent -= CefClient_ImageReadyEvent;
            }
            log.Debug(String.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        private void CefClient_ImageReadyEvent(object sender, ImageReadyEventArgs e)
        {
            // Passes the client's sender along, and does nothing when there are no subscribers.
            OnImageReady?.Invoke(sender, e);     
        }
    }
}
