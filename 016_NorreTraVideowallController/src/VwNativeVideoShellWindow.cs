/*
 * Shows a video wall window inside a WinForms form that can be moved and sized on the desktop. The
 * constructor builds the form on the UI thread, places it at wall position plus the wall's desktop
 * offset and registers its handle with the wall. Moves from code are applied with the form's
 * change handler detached, while changes made on the form are converted back to wall coordinates
 * and raised through OnNativeWindowChanged.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NorreTra.Common;
using NorreTra.VideowallController.Windows;

namespace NorreTra.VideowallController
{
    public class VwNativeVideoShellWindow : VideoShellWindowBase
    {

        /// <summary>
        /// Created on the UI thread in the constructor; every later change goes through
        /// form.Invoke.
        /// </summary>
        private FormNativeWindow form = null;

        /// <summary>
        /// Creates a VwNativeVideoShellWindow with the specified WindowInfo and SourceInfo.
        /// </summary>
        public VwNativeVideoShellWindow(SynchronizationContext uiThread, WindowInfo info, SourceBase source, IVideoWallAPILib videowall)
            : base(source, videowall)
        {
            UniqueID = info.UniqueID;
            // Send runs synchronously, so form, WindowID and ZIndex are set before the constructor
            // returns.
            uiThread.Send(_ =>
                {
                    form = new FormNativeWindow();
                    form.Height = (int)info.Size.Height;
                    form.Width = (int)info.Size.Width;
                    form.Top = info.Location.Y + this.videowall.DesktopOffset.Y;
                    form.Left = info.Location.X + this.videowall.DesktopOffset.X;
                    form.TopMost = videowall.StartOptions.WindowsAlwaysOnTop;

                    // Forms bound to SourceNone keep no title.
                    if (source.GetType() != typeof(SourceNone))
                    {
                        form.Text = Source.CurrentInfo.SourceName;
                    }

                    // Reading form.Handle here gives the wall the form's window handle.
                    WindowID = videowall.CreateNativeVideoWindow(form.Handle, info, source.StreamID);

                    ZIndex = info.ZIndex;

                    form.OnWindowChanged += OnFormChanged;
                    form.Show();
                }, null);
        }

        public FormNativeWindow NativeWindow
        {
            get { return form; }
        }

        /// <summary>
        /// Event fires if edges, size/or/ position of window changed.
        /// </summary>
        public EventHandler<NativeWindowChangedEventArgs> OnNativeWindowChanged { get; set; }

        #region Public Methods

        /// <summary>
        /// Removes this VwNativeVideoShellWindow from the VideoWall.
        /// </summary>
        public override void Remove()
        {
            Source.UnregisterWindow(this);
            base.Remove();
            // Waits 100 ms on the calling thread before the form is detached and disposed on its
            // own thread.
            Thread.Sleep(100);
            form.Invoke(new Action(() =>
            {
                form.OnWindowChanged -= OnFormChanged;
                form.Dispose();
            }));
        }

        /// <summary>
        /// Positions a Window on the screen using the WindowInformation in the provided WindowInfo struct.
        /// </summary>
        public override void SetWindow(WindowInfo info, SourceBase source)
        {
            SetWindowLocation(info.Location, info.Size);
            base.SetWindow(info, source);
        }

        public void SetWindowLocation(Point<int> location, Size size)
        {
            // Compares in wall coordinates: with offset X 1920 and form.Left 2020, a location X of
            // 100 counts as unchanged.
            if (location.Y != form.Top - videowall.DesktopOffset.Y || location.X != form.Left - videowall.DesktopOffset.X || size.Width != form.Width || size.Height != form.Height)
            {
                // Detached so the handler is not run while the form is moved from code; any
                // exception from Invoke is swallowed and the handler is still reattached.
                form.OnWindowChanged -= OnFormChanged;
                try
                {
                    form.Invoke(new Action(() =>
                    {
                        form.Top = location.Y + videowall.DesktopOffset.Y;
                        form.Left = location.X + videowall.DesktopOffset.X;
                        form.Width = (int)size.Width;
                        form.Height = (int)size.Height;
                    }));
                }
                catch (Exception){}
                form.OnWindowChanged += OnFormChanged;
            }
        }

        /// <summary>
        /// Runs on the form's thread; any exception from Invoke is ignored.
        /// </summary>
        public void BringWindowToFront()
        {
            try
            {
                form.Invoke(new Action(() =>
                {
                    form.BringToFront();
                }));
            }
            catch (Exception) { }
        }

        #endregion

        /// <summary>
        /// Event fires if edges, size/or/ position of window changed.
        /// </summary>
        private void OnFormChanged(object sender, EventArgs e)
        {
            // Converts the form's desktop position back to wall coordinates, for example Left 2020
            // with offset 1920 gives X 100, and sends the window index as WindowID.
            if (OnNativeWindowChanged != null)
            {
                var window = new WindowInfo();
                window.Location = new Point<int>(form.Location.X, form.Location.Y);
                window.Location.X -= videowall.DesktopOffset.X;
                window.Location.Y -= videowall.DesktopOffset.Y;
                window.Size = new Size(form.Width, form.Height);
                OnNativeWindowChanged(sender, new NativeWindowChangedEventArgs(window, GetWindowIndex()));
            }
        }
    }
}
