/*
 * Initialises VwLib, renders the IPv4 address of the first network adapter VwLib can resolve into
 * one image resource, and shows that image in a Top z-order window centred on each connected video
 * output. ActivateShow runs InitVwLib first and draws only when it succeeds. Release ends the
 * VwLib session through ReleaseVwLib without destroying the windows or the image first.
 * Enumerating the outputs also switches each connected output to its optimal video parameters.
 * GetOpxSerialNumber is a separate query that reads the serial number of the board behind adapter
 * index 0.
 */
using System;
using System.Drawing;
using NorreTra;
using NorreTra.Common.Logging;
using NorreTra.VideoWall.Native.VWLib;
using NorreTra.VideoWall.Native.VWLib.Types;
using System.Collections.Generic;

namespace NorreTra.Common
{
    public class ShowIPOnStartUp
    {
        public ShowIPOnStartUp() { }

        public void ActivateShow()
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Init VWLib"));
            if (InitVwLib())
            {
                ShowIPOnAllDisplays();
            }
        }

        public void Release()
        {
            ReleaseVwLib();
        }

        private void ShowIPOnAllDisplays()
        {
            uint width = 0;
            uint height = 0;
            // One image resource is created and shared as the source of every window. When
            // rendering fails it is 0, width and height stay 0, and the windows are still created.
            uint resourceId = GetVwLibImageResourceID(ref width, ref height);
            List<Rectangle> rectList = GetConnectedOutputs();
            foreach (Rectangle rect in rectList)
            {
                uint ipWindowHandle = 0;
                // Window handles are local to this loop; nothing in this class keeps or destroys
                // them later.
                if (VwLib.VwWindow_Create(ref ipWindowHandle) == VwStatus.Ok)
                {
                    VwLib.VwWindow_SetZOrderAttribute(ipWindowHandle, VwWindowZOrderAttribute.VwWindowZOrderAttribute_Top);
                    VwPointF pos;
                    // Centres on the output.
                    pos.fX = rect.Left + rect.Width / 2 - width / 2;
                    pos.fY = rect.Top + rect.Height / 2 - height / 2;
                    VwLib.VwWindow_SetPosition(ipWindowHandle, ref pos);
                    VwSizeF dimensions;
                    dimensions.fWidth = width;
                    dimensions.fHeight = height;
                    VwLib.VwWindow_SetDimension(ipWindowHandle, ref dimensions);
                    VwLib.VwWindow_SetSource(ipWindowHandle, resourceId);
                }
            }
        }

        /// <summary>
        /// Get the list of resolutions for all connected outputs.
        /// </summary>
        /// <returns></returns>
        private List<Rectangle> GetConnectedOutputs()
        {
            List<Rectangle> outputList = new List<Rectangle>();
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                uint avOutCount = 0;
                // If the count query fails, the list stays empty and no window is shown.
                if (VwLib.VwAvOut_GetCount(ref avOutCount) == VwStatus.Ok)
                {
                    for (uint i = 0; i < avOutCount; i++)
                    {
                        uint avOutId = 0;
                        if (VwLib.VwAvOut_GetID(i, ref avOutId) == VwStatus.Ok)
                        {
                            uint connectionStatus = 0;
                            // The call's status is not checked. connectionStatus starts at 0, so
                            // an output is listed only when the call leaves the value 1.
                            VwLib.VwAvOut_GetConnectionStatus(avOutId, ref connectionStatus);
                            if (connectionStatus == 1)
                            {
                                // set the optimal mode for the mosaic object that you are connecting. 
                                VwVideoParams vwConfig = new VwVideoParams();
                                // Applying the optimal parameters changes the output's active
                                // mode. The same vwConfig then supplies the resolution used for
                                // the rectangle.
                                VwLib.VwAvOut_GetOptimalVideoParameters(avOutId, ref vwConfig);
                                VwLib.VwAvOut_SetActiveVideoParameters(avOutId, ref vwConfig);
                                VwPoint pos = new VwPoint();
                                VwLib.VwAvOut_GetPosition(avOutId, ref pos);
                                // The third and fourth Rectangle arguments are the position plus
                                // the resolution, so Width and Height equal uX + width and uY +
                                // height. At position (0, 0) they are just the resolution.
                                outputList.Add(new Rectangle((Int32)pos.uX, (Int32)pos.uY, (Int32)(pos.uX + vwConfig.oMode.oResolution.uWidth), (Int32)(pos.uY + vwConfig.oMode.oResolution.uHeight)));
                            }
                        }
                    }
                }
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            }
            catch (Exception ex)
            {
                // Any exception ends the scan, and the outputs already added are still returned.
                this.Log().Error(string.Format("{0} : {1}.", "Application crashed. Call stack", ex.StackTrace));
            }
            return outputList;
        }

        private uint GetVwLibImageResourceID(ref uint width, ref uint height)
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            System.Drawing.Text.InstalledFontCollection fontCollection = new System.Drawing.Text.InstalledFontCollection();

            // At least one font should be installed in the OS.
            string defaultFont = fontCollection.Families[0].ToString();
            // Size 24 here, against 12 in the identification window.
            Font font = new Font(defaultFont, 24);

            if (font == null)
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "No default font found"));
                return 0;
            }

            // A null image returns 0 and leaves width and height unchanged.
            Image img = NorreTraUtils.DrawText(GetIPAddress(), font, Color.FromArgb(0, 0, 0), Color.FromArgb(255, 255, 255), null, OverlayAlignment.MiddleCenter);

            if (img == null) {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "DrawText Failed"));
                return 0;
            }

            Bitmap bmp = new Bitmap(img);
            //lock down the bitmap Due to using an unsafe function
            System.Drawing.Imaging.BitmapData bmpData = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

            uint resId = 0;
            VwImageBufFmt mFmt = new VwImageBufFmt();
            mFmt.uiHeight = (uint)bmpData.Height;
            mFmt.uiWidth = (uint)bmpData.Width;
            mFmt.uiPitchBytes = (uint)bmpData.Stride; //we are storing ARGB as internal type so stride is 4 times width. This is the bitmap raw yet with padding
            mFmt.ePixelFormat = VwPixelFormat.VwPixelFormat_RGBA8888;
            // These report the bitmap's pixel size, which ShowIPOnAllDisplays uses for centring
            // and as the window size.
            width = (uint)bmpData.Width;
            height = (uint)bmpData.Height;
            // Must run before UnlockBits, since Scan0 is valid only while the bits are locked.
            VwLib.VwImage_Create(ref resId, ref mFmt, bmpData.Scan0);
            bmp.UnlockBits(bmpData);
            img.Dispose();
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return resId;
        }

        /// <summary>
        /// Returns ip address in 32 bit format.
        /// </summary>
        /// <returns></returns>
        public string GetIPAddress()
        {
            this.Log().Debug(string.Format("{0}", NorreTraUtils.GetCurrentMethodName()));
            uint count = 0;
            VwLib.VwNetAdapter_GetCount(ref count);
            // Returns from inside the loop on the first adapter whose ID lookup succeeds, so later
            // adapters are never read. A failed count leaves count at 0 and falls through to the
            // fallback text.
            for (uint i = 0; i < count; i++)
            {
                uint adapterId = 0;
                if (VwLib.VwNetAdapter_GetID(i, ref adapterId) == VwStatus.Ok)
                {
                    VwLib.VwNetAdapterIpConfig config = new VwLib.VwNetAdapterIpConfig();
                    uint flags = 0;
                    String ipAddressString = String.Empty;
                    int readAttempts = 0;
                    int maxRetryCount = 11;
                    // Polls the adapter's IPv4 field up to 11 times, sleeping 2000 ms before every
                    // read but the first. An adapter with no address therefore blocks for ten
                    // sleeps, about 20 seconds.
                    do
                    {
                        if (readAttempts > 0)
                        {
                            this.Log().Debug(string.Format("Calling sleep_ms(2000)"));
                            // On Unix the wait goes through NorreTraUtils.sleep_ms; elsewhere it
                            // uses Thread.Sleep.
                            if (Environment.OSVersion.Platform == PlatformID.Unix)
                            {
                                NorreTraUtils.sleep_ms(2000);
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(2000);
                            }
                            this.Log().Debug(string.Format("Called sleep_ms(2000)"));
                        }
                        readAttempts++;
                        VwLib.VwNetAdapter_GetIpConfig(adapterId, ref config, ref flags);
                        ipAddressString = NorreTraUtils.ConvertCharArrayToString(config.szIpv4Address);
                    } while (string.IsNullOrEmpty(ipAddressString) && readAttempts < maxRetryCount);
                    if (string.IsNullOrEmpty(ipAddressString) || string.IsNullOrWhiteSpace(ipAddressString)){
                        ipAddressString = "No IP Available";
                    }
                    this.Log().Debug(string.Format("{0} - {1} - {2}", NorreTraUtils.GetCurrentMethodName(), "IP Address found",ipAddressString));
                    return ipAddressString;
                }
            }
            return "No IP Available";
        }

        public string GetOpxSerialNumber()
        {
            uint adapterId = 0;
            // Looks only at adapter index 0. Any failed step, or a parent device that is not a
            // board, yields an empty string.
            if (VwLib.VwNetAdapter_GetID(0, ref adapterId) == VwStatus.Ok)
            {
                uint deviceId = 0;
                if (VwLib.VwNetAdapter_GetParentDevice(adapterId, ref deviceId) == VwStatus.Ok)
                {
                    VwLib.VwDeviceType deviceType = VwLib.VwDeviceType.VwDeviceType_Node;
                    if (VwLib.VwDevice_GetType(deviceId, ref deviceType) == VwStatus.Ok)
                    {
                        if (deviceType == VwLib.VwDeviceType.VwDeviceType_Board)
                        {
                            VwLib.VwBoardInfo boardInfo = new VwLib.VwBoardInfo();
                            // The status of VwBoard_GetInfo is not checked; the serial is read
                            // from whatever boardInfo holds afterwards.
                            VwLib.VwBoard_GetInfo(deviceId, ref boardInfo);
                            return NorreTraUtils.ConvertCharArrayToString(boardInfo.szSerialNumber);
                        }
                    }
                }
            }
            return string.Empty;
        }

        public bool InitVwLib()
        {
            try
            {
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
                VwStatus status = VwStatus.Ok;
                VwLibOptions options = new VwLibOptions();
                options.eBkgFlags = VwInitBkgFlag.Gui;
                // The value 104 is passed unchanged as the version argument of VwApi_Init.
                uint version = 104;
                status = VwLib.VwApi_Init(version, ref options);
                // AlreadyInitialized counts as success, so calling InitVwLib again still returns
                // true.
                if (status != VwStatus.Ok && status != VwStatus.AlreadyInitialized)
                {
                    this.Log().Error(() => string.Format("Call to VwApi_Init failed with status {0}", status.ToString()));
                    return false;
                }
                else
                {
                    this.Log().Debug(() => string.Format("Call to VwApi_Init succeeded."));
                    this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception yields false, with only a debug log entry and no stack trace.
                this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "FAILED with Exception"));
                return false;
            }
        }


        public bool ReleaseVwLib()
        {
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered"));
            // Only calls VwApi_Release, without destroying windows or image resources first. The
            // result is true only for Ok.
            VwStatus status = VwLib.VwApi_Release();
            if (status == VwStatus.Ok)
            {
                this.Log().Debug(() => string.Format("Call to VwApi_Release succeeded."));
            }
            else
            {
                this.Log().Error(() => string.Format("Call to VwApi_Release failed with status {0}", status.ToString()));
            }
            this.Log().Debug(string.Format("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited"));
            return status == VwStatus.Ok;
        }
    }
}
