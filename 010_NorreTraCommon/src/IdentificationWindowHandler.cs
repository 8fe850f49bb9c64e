/*
 * Renders the machine's host name and its IPv4 and IPv6 addresses into an image, uploads it to
 * VwLib as an image resource, and shows it in a window with the Top z-order attribute, centred on
 * a given monitor rectangle. ShowID creates the window and records its handle and resource id in
 * the two fields. DeleteID destroys both, either when called directly or from a one-shot timer
 * that ShowID starts unless noLayout is set. GetVwLibImageResourceID draws the text from
 * GetIdentificationWindowInfo and returns the image size that ShowID uses for placement and
 * dimension.
 */
using System;
using System.Dynamic;
using System.Linq;
using System.Net;
using System.Drawing;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using NorreTra.Common.Logging;
using System.Timers;
using NorreTra;
using System.Net.Sockets;

namespace NorreTra.Common
{
    public class IdentificationWindowHandler
    {
        /// <summary>
        /// Resource id of the image shown now, or -1 when none. DeleteID swaps it to -1 atomically,
        /// so only one of the timer callback and a direct call destroys the window and image.
        /// </summary>
        int currentResourceId = -1;
        /// <summary>
        /// Handle of the window created by the latest successful ShowID. DeleteID reads it only
        /// after claiming a resource id that is not -1.
        /// </summary>
        uint currentWindowHandle = 0;
        public IdentificationWindowHandler()
        {

        }
        // Creates Identification window centered on the given monitor
        public void ShowID(System.Drawing.Rectangle monitorRect, bool noLayout)
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            uint width = 0;
            uint height = 0;
            uint resId = GetVwLibImageResourceID(ref width, ref height);
            uint idWindowHandle = 0;
            if (VwLib.VwWindow_Create(ref idWindowHandle) == VwStatus.Ok)
            {
                VwLib.VwWindow_SetZOrderAttribute(idWindowHandle, VwWindowZOrderAttribute.VwWindowZOrderAttribute_Top);
                VwPointF pos;
                // int minus uint is evaluated as long, so an image wider than the monitor gives a
                // negative offset instead of wrapping. Example: Left 1920, Width 1920 and an image
                // 400 wide give 1920 + (960 - 200) = 2680.
                pos.fX = monitorRect.Left + (monitorRect.Width / 2 - width / 2);
                pos.fY = monitorRect.Top + (monitorRect.Height / 2 - height / 2);
                VwLib.VwWindow_SetPosition(idWindowHandle, ref pos);
                VwSizeF dimensions;
                dimensions.fWidth = width;
                dimensions.fHeight = height;
                VwLib.VwWindow_SetDimension(idWindowHandle, ref dimensions);
                VwLib.VwWindow_SetSource(idWindowHandle, resId);
                // The fields are set only when the window was created. A later ShowID overwrites
                // them, so DeleteID acts on the latest window.
                currentWindowHandle = idWindowHandle;
                currentResourceId = (int)resId;
            }
            // With noLayout set, no timer is started and the window stays until DeleteID is
            // called.
            if (!noLayout)
            {
                System.Timers.Timer showIdTimer = new System.Timers.Timer();
                // Twenty seconds. AutoReset is false, so DeleteID runs once and the timer is then
                // disposed by the callback.
                showIdTimer.Interval = 20000;
                showIdTimer.AutoReset = false;
                // Elapsed binds to the private two-argument DeleteID overload. System.Timers.Timer
                // raises it on a thread-pool thread, which can race a direct DeleteID call; the
                // Interlocked swap settles that race.
                showIdTimer.Elapsed += DeleteID;
                showIdTimer.Start();
            }

            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
        }

        /// <summary>
        /// Delete identification window.
        /// </summary>
        /// <returns></returns>
        public bool DeleteID()
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            bool IDDeleted = false;
            int resourceId = System.Threading.Interlocked.Exchange(ref currentResourceId, -1);
            // -1 means nothing is shown or another call already claimed the resource. That case
            // counts as success.
            if (resourceId >= 0)
            {
                // The window showing the image is destroyed before the image resource.
                VwLib.VwWindow_Destroy(currentWindowHandle);
                // Only the image destroy status decides the result; the window destroy status is
                // not checked.
                IDDeleted = VwStatus.Ok == VwLib.VwImage_Destroy((uint)resourceId);
            }
            else
            {
                IDDeleted = true;
            }
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return IDDeleted;

        }

        /// <summary>
        /// Delete Identification window - used in callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteID(object sender, ElapsedEventArgs e)
        {
            ((System.Timers.Timer)sender).Dispose();
            DeleteID();
        }

        /// <summary>
        /// Gets the resource id of the display to be shown as Identification window.
        /// </summary>
        /// <param name="identificationWindowWidth"></param>
        /// <param name="identificationWindowHeight"></param>
        /// <returns></returns>
        private uint GetVwLibImageResourceID(ref uint identificationWindowWidth, ref uint identificationWindowHeight)
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            // Font 
            System.Drawing.Text.InstalledFontCollection fontCollection = new System.Drawing.Text.InstalledFontCollection();
            string defaultFont = fontCollection.Families[0].ToString();
            Font font = new Font(defaultFont, 12);
            if (font == null)
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "No default font found"));
                return 0;
            }

            // On a null image the method returns 0 and leaves width and height as passed in.
            // ShowID then sets resource 0 as the source and keeps the zero size.
            Image img = NorreTraUtils.DrawText(GetIdentificationWindowInfo(), font, Color.FromArgb(255, 255, 255), Color.FromArgb(0, 0, 0), null, OverlayAlignment.MiddleCenter);

            if (img == null) {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "DrawText Failed"));
                return 0;
            }

            Bitmap bmp = new Bitmap(img);

            //lock down the bitmap Due to using an unsafe function
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            uint resId = 0;
            VwImageBufFmt mFmt = new VwImageBufFmt()
            {
                uiHeight = (uint)bmpData.Height,
                uiWidth = (uint)bmpData.Width,
                uiPitchBytes = (uint)bmpData.Stride, //we are storing ARGB as internal type so stride is 4 times width. This is the bitmap raw yet with padding
                ePixelFormat = VwPixelFormat.VwPixelFormat_RGBA8888
            };

            identificationWindowWidth = (uint)bmpData.Width;
            identificationWindowHeight = (uint)bmpData.Height;

            // Scan0 points into the locked bitmap and stays valid only until UnlockBits, so the
            // image resource has to be created before the unlock on the next line.
            VwLib.VwImage_Create(ref resId, ref mFmt, bmpData.Scan0);
            bmp.UnlockBits(bmpData);
            img.Dispose();
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return resId;
        }
        private string GetIdentificationWindowInfo()
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            string IDWindow = string.Empty;
            string strHostName = System.Net.Dns.GetHostName();
            // Builds three lines: the host name, then the IPv4 addresses, then the IPv6 addresses.
            // Each address list is written back to back with no separator, and with no IPv4
            // address the second line is only its label.
            IDWindow = "System Name: " + strHostName + System.Environment.NewLine;
            IPAddress[] addr = System.Net.Dns.GetHostAddresses(strHostName);
            IDWindow += "IP address 0: ";
            foreach (IPAddress ip in addr.Where(ip => ip.AddressFamily == AddressFamily.InterNetwork))
            {
                IDWindow += ip.ToString();
            }
            IDWindow += System.Environment.NewLine;
            IDWindow += "IP address 1: ";
            bool ipv6Found = false;
            foreach (IPAddress ip in addr.Where(ip => ip.AddressFamily == AddressFamily.InterNetworkV6))
            {
                // Cuts any zone or prefix suffix from the last '%' or '/', so fe80::1%3 becomes
                // fe80::1. lastIndex is -1 when neither character occurs, and the whole text is
                // then kept.
                int lastIndex = ip.ToString().LastIndexOfAny(new char[] { '%', '/' });
                IDWindow += ip.ToString().Substring(0, lastIndex >=0 ? lastIndex: ip.ToString().Length);
                ipv6Found = true;
            }
            if (!ipv6Found)
            {
                IDWindow += "Not found";
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "No IPv6 found"));
            }
            IDWindow += System.Environment.NewLine;
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return IDWindow;
        }
    }
}
