/*
 * Renders a source's settings as CRLF-separated key/value text for terminal command output. The
 * entry point switches on the source's Type and hands off to a per-subtype builder, and each
 * builder starts its text with a type header line and then appends its own fields. For most types
 * the entry point then appends image-overlay and text-overlay lines to that builder. Every pair
 * goes through a local helper that adds a line break, and CleanResult trims the final break before
 * the string is returned.
 */
using System;
using System.Linq;
using System.Text;

using NorreTra.Common;
using System.Drawing;

using static NorreTra.TerminalCommands.Common.Messages;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    /// <summary>
    /// Extension methods on SourceInfo and its subtypes; the subtype builders return an open
    /// StringBuilder so the SourceInfo overload can keep appending to it.
    /// </summary>
    public static class SourceInfoExtension
    {
        /// <summary>
        /// Produces the full text for one source, including overlays for every type except Unknown
        /// and Application.
        /// </summary>
        public static String ToResult(this SourceInfo sourceInfo)
        {
            StringBuilder result = new StringBuilder();
            // Each `as` cast assumes Type matches the runtime subtype; a mismatch passes null, and
            // the builder fails on its first property read.
            switch (sourceInfo.Type)
            {
                // Unknown returns only the Unsupported code, with no header and no overlay lines.
                case SourceType.Unknown: return Messages.ReturnCodes.Unsupported;
                // Application returns straight after its own fields, so it never gets OverlayImage
                // or OverlayText lines.
                case SourceType.Application: result = ToResult(sourceInfo as SourceApplicationInfo); return CleanResult(result);
                case SourceType.Input: result = ToResult(sourceInfo as SourceInputInfo); break;
                case SourceType.Image: result = ToResult(sourceInfo as SourceImageInfo); break;
                case SourceType.VLC: result = ToResult(sourceInfo as SourceVLCInfo); break;
                case SourceType.Html: result = ToResult(sourceInfo as SourceHTMLInfo); break;
                case SourceType.IP: result = ToResult(sourceInfo as SourceIPInfo); break;
                // An unlisted type leaves the builder empty, so the output holds only the overlay
                // lines.
                default:
                    break;
            }

            if (sourceInfo.HasImageOverlayInfo)
            {
                // Masking with 0x00FFFFFF drops the top byte, and X8 still pads to eight digits,
                // so the first two digits are always zero; 0xFF112233 becomes "0x00112233".
                string srcColorKey = "0x" + ((sourceInfo.ImageOverlayInfo.SrcColorKey) & 0x00FFFFFF).ToString("X8");
                string dstColorKey = "0x" + ((sourceInfo.ImageOverlayInfo.DstColorKey) & 0x00FFFFFF).ToString("X8");

                // One line with seven comma-separated fields: offset X, offset Y, image name,
                // blending type, alpha, source key and destination key.
                AddKeyValuePair(result, Labels.OverlayImage, sourceInfo.ImageOverlayInfo.Offset.X.ToString()
                    + "," + sourceInfo.ImageOverlayInfo.Offset.Y.ToString() + "," + sourceInfo.ImageOverlayInfo.GetImageName()
                    + "," + sourceInfo.ImageOverlayInfo.BlendingType.ToString() + "," + sourceInfo.ImageOverlayInfo.Alpha.ToString()
                    + "," + srcColorKey.ToString() + "," + dstColorKey.ToString());

                // The source key range gets its own line, and only when
                // ShouldDisplaySrcColorKeyRange allows it.
                if (sourceInfo.ImageOverlayInfo.ShouldDisplaySrcColorKeyRange())
                {
                    AddKeyValuePair(result, Labels.OverlayImageSrcColorKeyRange, sourceInfo.ImageOverlayInfo.GetSrcColorKeyRange());
                }
            }
            else
            {
                // Without overlay info the OverlayImage key is still written, with the value
                // "None".
                AddKeyValuePair(result, Labels.OverlayImage, "None");
            }

            // A null list writes no text lines, and so does an empty one; otherwise each overlay
            // adds one OverlayText line, in list order.
            if (sourceInfo.TextOverlayInfoList != null)
            {
                foreach (var textOverlay in sourceInfo.TextOverlayInfoList)
                {
                    // Text and background colors go through ConvertARGBtoABGR before they are
                    // masked; the destination color key below is masked as stored.
                    Color textColor = NorreTraUtils.ConvertARGBtoABGR(textOverlay.TextColor);
                    Color backgroundColor = NorreTraUtils.ConvertARGBtoABGR(textOverlay.BackgroundColor);

                    string xTextColor = "0x" + ((textColor.ToArgb()) & 0x00FFFFFF).ToString("X8");
                    string xTextBackgroundColor = "0x" + ((backgroundColor.ToArgb()) & 0x00FFFFFF).ToString("X8");

                    // A null Blinking writes "0" for both blinking fields.
                    string blinkingX = textOverlay.Blinking != null ? textOverlay.Blinking.X.ToString() : "0";
                    string blinkingY = textOverlay.Blinking != null ? textOverlay.Blinking.Y.ToString() : "0";

                    string dstColorKey = "0x" + ((textOverlay.DstColorKey) & 0x00FFFFFF).ToString("X8");

                    // Fourteen comma-separated fields, with the message in double quotes; any
                    // quotes or commas inside the message are written unchanged.
                    AddKeyValuePair(result, Labels.OverlayText, 
                        "\"" + textOverlay.Message + "\"" + ","
                        + textOverlay.Alignment.ToString() + ","
                        + xTextColor + ","
                        + textOverlay.BackGroundMode.ToString() + ","
                        + xTextBackgroundColor + ","
                        + textOverlay.FaceName + ","
                        + textOverlay.FontSize.ToString() + ","
                        + textOverlay.ProportionalMode.ToString() + ","
                        + textOverlay.ScrollSpeed.ToString() + ","
                        + blinkingX + ","
                        + blinkingY + ","
                        + textOverlay.BlendingType.ToString() + ","
                        + textOverlay.Alpha.ToString() + ","
                        + dstColorKey.ToString());
                }
            }
            // Removes the CRLF left by the last AddKeyValuePair.
            return CleanResult(result);
        }

        /// <summary>
        /// Writes the header line "Application" and then the command.
        /// </summary>
        public static StringBuilder ToResult(this SourceApplicationInfo appInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("Application\r\n");

            AddKeyValuePair(result, Labels.Command, appInfo.Command);

            return result;
        }

        /// <summary>
        /// Builds the capture-input block. Unsupported features still get a line carrying the
        /// Unsupported code, so the set of keys stays the same whatever the input supports.
        /// </summary>
        public static StringBuilder ToResult(this SourceInputInfo sourceInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("Input\r\n");

            AddKeyValuePair(result, Labels.Status, sourceInfo.Active ? "Active" : "Inactive");

            // Width and Height appear only if at least one is set and non-zero, and then both are
            // written, with a null one as 0; Width 1920 and Height null give 1920 and 0.
            if ((sourceInfo.Width != null && sourceInfo.Width != 0) || (sourceInfo.Height != null && sourceInfo.Height != 0))
            {
                AddKeyValuePair(result, Labels.Width, ((uint)(sourceInfo.Width != null ? sourceInfo.Width: 0)).ToString());
                AddKeyValuePair(result, Labels.Height, ((uint)(sourceInfo.Height != null ? sourceInfo.Height : 0)).ToString());
            }

            // A zero refresh rate leaves the line out.
            if (sourceInfo.RefreshRate != 0)
            {
                AddKeyValuePair(result, Labels.RefreshRate, sourceInfo.RefreshRate.ToString());
            }

            // The connection type is written only for an active input, but Available below is
            // derived from Connection whatever Active is.
            if (sourceInfo.Active)
            {
                AddKeyValuePair(result, Labels.ConnectionType, sourceInfo.Connection.ToString());
            }

            AddKeyValuePair(result, Labels.Format, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.ColorDecimation, sourceInfo.ColorDecimation.ToString());
            AddKeyValuePair(result, Labels.StreamFiltering, sourceInfo.Filter.ToString());
            // A null rotation prints 0.
            AddKeyValuePair(result, Labels.Rotation, ((int)(sourceInfo.Rotation != null ? sourceInfo.Rotation : 0)).ToString());
            // Cropping prints as left,top,right,bottom; a null rectangle prints "0,0,0,0".
            AddKeyValuePair(result, Labels.CroppingRectangle, sourceInfo.Cropping != null
                ? sourceInfo.Cropping.Left.ToString() + "," + sourceInfo.Cropping.Top.ToString() + ","
                + sourceInfo.Cropping.Right.ToString() + "," + sourceInfo.Cropping.Bottom.ToString()
                : "0,0,0,0");

            // ProcAmps is read without a null check, so it must be set for this type.
            AddKeyValuePair(result, Labels.Brightness, sourceInfo.ProcAmps.Brightness.ToString());
            AddKeyValuePair(result, Labels.Contrast, sourceInfo.ProcAmps.Contrast.ToString());
            AddKeyValuePair(result, Labels.Hue, sourceInfo.ProcAmps.Hue.ToString());
            AddKeyValuePair(result, Labels.Saturation, sourceInfo.ProcAmps.Saturation.ToString());

            AddKeyValuePair(result, Labels.PhaseAdjustment, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.Available, sourceInfo.Connection != SourceInputInfo.ConnectionType.NONE ? Labels.Yes : Labels.No);
            AddKeyValuePair(result, Labels.Interlaced, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.AutoDetection, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.BoardID, sourceInfo.BoardID.ToString());
            AddKeyValuePair(result, Labels.InputID, sourceInfo.InputID.ToString());
            AddKeyValuePair(result, Labels.DetectionFilters, Messages.ReturnCodes.Unsupported);

            string inStreamActionParamStr = String.Empty;

            // The inactive-stream value is built only on Windows NT platforms; elsewhere it is the
            // Unsupported code.
            if (System.Environment.OSVersion.Platform == System.PlatformID.Win32NT)
            {
                string inactiveActionParamField = string.Empty;
                // With a null parameter the value is just "action,trigger". With a parameter set,
                // an action other than COLOR or IMAGE keeps only the leading comma, which gives
                // "action,trigger," with an empty third field.
                if (sourceInfo.InactiveActionParam != null)
                {
                    inactiveActionParamField = ",";
                    switch (sourceInfo.InactiveAction)
                    {
                        case SourceInputInfo.InactiveActionType.COLOR:
                            int color = 0;
                            // COLOR expects a decimal integer; "16711680" becomes ",0x00FF0000",
                            // while text that does not parse is appended as given.
                            bool resultB = Int32.TryParse(sourceInfo.InactiveActionParam, out color);

                            inactiveActionParamField = ",";
                            if (resultB)
                            {
                                inactiveActionParamField += "0x" + ((color) & 0x00FFFFFF).ToString("X8");
                            }
                            else
                            {
                                inactiveActionParamField += sourceInfo.InactiveActionParam;
                            }
                            break;
                        case SourceInputInfo.InactiveActionType.IMAGE:
                            inactiveActionParamField += sourceInfo.InactiveActionParam;
                            break;
                    }
                }

                inStreamActionParamStr = sourceInfo.InactiveAction.ToString() + "," +
                    sourceInfo.InactiveActionTrigger.ToString() + inactiveActionParamField;
            }
            else
            {
                inStreamActionParamStr = Messages.ReturnCodes.Unsupported;
            }

            AddKeyValuePair(result, Labels.InactiveStream, inStreamActionParamStr);
            AddKeyValuePair(result, Labels.CaptureOffset, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.ForceNoCopyProtect, Messages.ReturnCodes.Unsupported);

            // A null PrescaleSize leaves the default values of a new Size in both prescale lines.
            NorreTra.Common.Size prescaleSize = new NorreTra.Common.Size();
            if (sourceInfo.PrescaleSize != null)
            {
                prescaleSize.Width = sourceInfo.PrescaleSize.Width;
                prescaleSize.Height = sourceInfo.PrescaleSize.Height;
            }
            AddKeyValuePair(result, Labels.PrescaleWidth, prescaleSize.Width.ToString());
            AddKeyValuePair(result, Labels.PrescaleHeight, prescaleSize.Height.ToString());
            // Comparing with true makes a null AudioTrackExists print No.
            AddKeyValuePair(result, Labels.AudioTrack, (sourceInfo.AudioTrackExists == true) ? Labels.Yes : Labels.No);

            return result;
        }

        /// <summary>
        /// Writes the image header, its path, optional size and cropping. This block has no
        /// ProcAmps lines.
        /// </summary>
        public static StringBuilder ToResult(this SourceImageInfo imageInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("Image\r\n");

            AddKeyValuePair(result, Labels.SourcePath, imageInfo.Path);

            if ((imageInfo.Width != null && imageInfo.Width != 0) || (imageInfo.Height != null && imageInfo.Height != 0))
            {
                AddKeyValuePair(result, Labels.Width, ((uint)(imageInfo.Width != null ? imageInfo.Width : 0)).ToString());
                AddKeyValuePair(result, Labels.Height, ((uint)(imageInfo.Height != null ? imageInfo.Height : 0)).ToString());
            }

            AddKeyValuePair(result, Labels.CroppingRectangle, imageInfo.Cropping != null 
                ? imageInfo.Cropping.Left.ToString() + "," + imageInfo.Cropping.Top.ToString() + "," + imageInfo.Cropping.Right.ToString() + "," + imageInfo.Cropping.Bottom.ToString() 
                : "0,0,0,0");
            
            return result;
        }
        /// <summary>
        /// Writes the VLC header and URI, size and cropping as the other builders do, then
        /// ProcAmps, which must be non-null here.
        /// </summary>
        public static StringBuilder ToResult(this SourceVLCInfo vlcInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("VLC\r\n");

            AddKeyValuePair(result, Labels.SourcePath, vlcInfo.URI);

            if ((vlcInfo.Width != null && vlcInfo.Width != 0) || (vlcInfo.Height != null && vlcInfo.Height != 0))
            {
                AddKeyValuePair(result, Labels.Width, ((uint)(vlcInfo.Width != null ? vlcInfo.Width : 0)).ToString());
                AddKeyValuePair(result, Labels.Height, ((uint)(vlcInfo.Height != null ? vlcInfo.Height : 0)).ToString());
            }

            AddKeyValuePair(result, Labels.CroppingRectangle, vlcInfo.Cropping != null 
                ? vlcInfo.Cropping.Left.ToString() + "," + vlcInfo.Cropping.Top.ToString() + "," 
                + vlcInfo.Cropping.Right.ToString() + "," + vlcInfo.Cropping.Bottom.ToString() 
                : "0,0,0,0");

            AddKeyValuePair(result, Labels.Brightness, vlcInfo.ProcAmps.Brightness.ToString());
            AddKeyValuePair(result, Labels.Contrast, vlcInfo.ProcAmps.Contrast.ToString());
            AddKeyValuePair(result, Labels.Hue, vlcInfo.ProcAmps.Hue.ToString());
            AddKeyValuePair(result, Labels.Saturation, vlcInfo.ProcAmps.Saturation.ToString());

            // A null State, like a null VideoFormat below, prints 0 instead of a name.
            AddKeyValuePair(result, Labels.State, (vlcInfo.State != null ? vlcInfo.State : 0).ToString());
            // A null volume prints 0.
            AddKeyValuePair(result, Labels.AudioVolume, ((int)((vlcInfo.AudioVolume != null) ? vlcInfo.AudioVolume : 0)).ToString());

            AddKeyValuePair(result, Labels.VideoFormat, (vlcInfo.VideoFormat != null ? vlcInfo.VideoFormat : 0).ToString());
            AddKeyValuePair(result, Labels.ForceMultiCast, Messages.ReturnCodes.Unsupported);
            AddKeyValuePair(result, Labels.NetworkCaching, Messages.ReturnCodes.Unsupported);
            
            return result;
        }
        /// <summary>
        /// Writes the HTML header, the URI, size, cropping and rendering mode.
        /// </summary>
        public static StringBuilder ToResult(this SourceHTMLInfo htmlInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("HTML\r\n");

            AddKeyValuePair(result, Labels.SourcePath, htmlInfo.URI);

            if ((htmlInfo.Width != null && htmlInfo.Width != 0) || (htmlInfo.Height != null && htmlInfo.Height != 0))
            {
                AddKeyValuePair(result, Labels.Width, ((uint)(htmlInfo.Width != null ? htmlInfo.Width : 0)).ToString());
                AddKeyValuePair(result, Labels.Height, ((uint)(htmlInfo.Height != null ? htmlInfo.Height : 0)).ToString());
            }

            AddKeyValuePair(result, Labels.CroppingRectangle, htmlInfo.Cropping != null 
                ? htmlInfo.Cropping.Left.ToString() + "," + htmlInfo.Cropping.Top.ToString() + "," 
                + htmlInfo.Cropping.Right.ToString() + "," + htmlInfo.Cropping.Bottom.ToString() 
                : "0,0,0,0");

            // Casting to RenderingMode prints the enum name, and a null value prints the name for
            // 0.
            AddKeyValuePair(result, Labels.RenderingMode, ((RenderingMode)(htmlInfo.RenderingMode != null ? htmlInfo.RenderingMode : 0)).ToString());
            
            return result;
        }
        /// <summary>
        /// Writes the IP source block: the header "IPSource", connection state, video settings,
        /// recovery settings and stream options.
        /// </summary>
        public static StringBuilder ToResult(this SourceIPInfo ipInfo)
        {
            StringBuilder result = new StringBuilder();
            result.Append("IPSource\r\n");

            AddKeyValuePair(result, Labels.URL, ipInfo.URI);
            AddKeyValuePair(result, Labels.Connected, ipInfo.Active ? Labels.Yes : Labels.No);
            
            if((ipInfo.Width != null && ipInfo.Width != 0) || (ipInfo.Height != null && ipInfo.Height != 0))
            {
                AddKeyValuePair(result, Labels.Width, ((uint)(ipInfo.Width != null ? ipInfo.Width : 0)).ToString());
                AddKeyValuePair(result, Labels.Height, ((uint)(ipInfo.Height != null ? ipInfo.Height : 0)).ToString());
            }

            AddKeyValuePair(result, Labels.Rotation, ((int)(ipInfo.Rotation != null ? ipInfo.Rotation : 0)).ToString());
            AddKeyValuePair(result, Labels.CroppingRectangle, ipInfo.Cropping != null
                ? ipInfo.Cropping.Left.ToString() + "," + ipInfo.Cropping.Top.ToString() + ","
                + ipInfo.Cropping.Right.ToString() + "," + ipInfo.Cropping.Bottom.ToString()
                : "0,0,0,0");
            AddKeyValuePair(result, Labels.ColorDecimation, ipInfo.ColorDecimation.ToString());

            AddKeyValuePair(result, Labels.Brightness, ipInfo.ProcAmps.Brightness.ToString());
            AddKeyValuePair(result, Labels.Contrast, ipInfo.ProcAmps.Contrast.ToString());
            AddKeyValuePair(result, Labels.Hue, ipInfo.ProcAmps.Hue.ToString());
            AddKeyValuePair(result, Labels.Saturation, ipInfo.ProcAmps.Saturation.ToString());
            
            AddKeyValuePair(result, Labels.AutoRecovery, (ipInfo.AutoRecovery) ? "Enabled" : "Disabled");
            // In each of these three recovery settings, zero is written as "Default" instead of
            // the number.
            AddKeyValuePair(result, Labels.RecoveryAttempts, (ipInfo.RecoveryAttempts != 0) ? ipInfo.RecoveryAttempts.ToString() : "Default");
            AddKeyValuePair(result, Labels.AttemptDelay, (ipInfo.AttemptDelay != 0) ? ipInfo.AttemptDelay.ToString() : "Default");
            AddKeyValuePair(result, Labels.RecoveryStartDelay, (ipInfo.RecoveryStartDelay != 0) ? ipInfo.RecoveryStartDelay.ToString() : "Default");

            NorreTra.Common.Size prescaleSize = new NorreTra.Common.Size();
            if (ipInfo.PrescaleSize != null)
            {
                prescaleSize.Width = ipInfo.PrescaleSize.Width;
                prescaleSize.Height = ipInfo.PrescaleSize.Height;
            }
            AddKeyValuePair(result, Labels.PrescaleWidth, prescaleSize.Width.ToString());
            AddKeyValuePair(result, Labels.PrescaleHeight, prescaleSize.Height.ToString());

            // A null value in this and the next three tri-state options prints the name of
            // State.Off.
            AddKeyValuePair(result, Labels.MultiCast, (ipInfo.Multicast == null) ? State.Off.ToString() : ipInfo.Multicast.ToString());
            AddKeyValuePair(result, Labels.LowLatency, (ipInfo.LowLatency == null) ? State.Off.ToString() : ipInfo.LowLatency.ToString());
            // A null extra latency prints 0.
            AddKeyValuePair(result, Labels.ExtraLatency, ((uint)(ipInfo.ExtraLatency != null ? ipInfo.ExtraLatency : 0)).ToString());
            AddKeyValuePair(result, Labels.RTSPInterleave, (ipInfo.RTSPInterleave == null) ? State.Off.ToString() : ipInfo.RTSPInterleave.ToString());
            AddKeyValuePair(result, Labels.IPSTARTCONNECTIONMODE, (ipInfo.EndlessInitialConnectionAttempts == null) ? State.Off.ToString() : ipInfo.EndlessInitialConnectionAttempts.ToString());

            // A null value leaves out the LargePacket line, and the ExtendedStreaming line below,
            // instead of printing Off.
            if (ipInfo.LargePacket != null)
            {
                AddKeyValuePair(result, Labels.LargePacket, ipInfo.LargePacket.ToString());
            }
            if (ipInfo.ExtendedMediaStreaming != null)
            {
                AddKeyValuePair(result, Labels.ExtendedStreaming, ipInfo.ExtendedMediaStreaming.ToString());
            }
            
            // As in the input block, a null AudioTrackExists prints No.
            AddKeyValuePair(result, Labels.AudioTrack, (ipInfo.AudioTrackExists == true) ? Labels.Yes : Labels.No);

            return result;
        }

        /// <summary>
        /// Adds CRLF after each pair written by CommandOutputUtil, so each pair is followed by a
        /// line break, including the last one, which CleanResult removes.
        /// </summary>
        private static void AddKeyValuePair(StringBuilder result, String key, String value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }

        private static String CleanResult(StringBuilder result)
        {
            // TrimEnd removes every trailing CR and LF, so a line break at the end of the last
            // value is dropped as well.
            return result.ToString().TrimEnd('\r', '\n');
        }
    }
}
