/*
 * Renders a WindowInfo as the multi-line text reply of the Window command, one key-value line per
 * property in a fixed order. Some lines appear only when their conditions hold: the source color
 * key range, the overlay image key range, each overlay text and the geometry options. Because of
 * this, line positions vary from window to window. Every line passes through the private
 * AddKeyValuePair, which appends CRLF, and ToResult removes the final CRLF. Colors are masked to
 * their low 24 bits and printed as eight hex digits.
 */
namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    using System.Drawing;
    using System.Text;
    using NorreTra.Common;
        public static class WindowInfoExtension
    {
        /// <summary>
        /// Converts the window info to string.
        /// <para>Remarks: Use for Window command.</para>
        /// </summary>
        public static string ToResult(this WindowInfo windowInfo)
        {
            StringBuilder result = new StringBuilder();

            // Printed as left,top,right,bottom, where right and bottom add the size to the
            // location. For example, Location (100,50) with Size 640x480 gives 100,50,740,530.
            string position = windowInfo.Location.X + "," + windowInfo.Location.Y + "," +
                    (windowInfo.Size.Width + windowInfo.Location.X) + "," + (windowInfo.Size.Height + windowInfo.Location.Y);
            AddKeyValuePair(result, Messages.Labels.Position, position);

            string strBorder = string.Empty;
            // A missing BorderInfo and a border type of NONE both print None; otherwise the value
            // is type,thickness,color.
            if (null == windowInfo.BorderInfo || windowInfo.BorderInfo.borderType == BorderType.NONE)
            {
                strBorder = "None";
            }
            else
            {
                // Masking with 0xFFFFFF drops the top byte and X8 pads to eight digits, so a color
                // of 0xFF336699 prints as 0x00336699.
                strBorder = windowInfo.BorderInfo.borderType.ToString() + "," +
                windowInfo.BorderInfo.borderThickness + "," +
                "0x" + (windowInfo.BorderInfo.borderColor & 0xFFFFFF).ToString("X8");
            }
            AddKeyValuePair(result, Messages.Labels.VideoBorder, strBorder);

            AddKeyValuePair(result, Messages.Labels.Source, windowInfo.Source);

            // A window without a streaming region (Region null: the whole source) prints 0,0,0,0.
            NorreTra.Common.Rectangle region = windowInfo.Region ?? new NorreTra.Common.Rectangle(0, 0, 0, 0);
            // Unlike Position, the rectangle's own Right and Bottom are printed as they are, with
            // nothing added to them.
            AddKeyValuePair(result, Messages.Labels.StreamingRegion,
                string.Format("{0},{1},{2},{3}",
                                region.Left.ToString(),
                                region.Top.ToString(),
                                region.Right.ToString(),
                                region.Bottom.ToString()));

            AddKeyValuePair(result, Messages.Labels.Caption, windowInfo.Caption);
            AddKeyValuePair(result, Messages.Labels.ZOrder, windowInfo.ZIndex.ToString());

            string strBackGroundColor = string.Empty;
            // Without a background color the value is None. With one, it uses the same masked
            // eight-digit hex form as the border color.
            if (!windowInfo.HasBackColor) // No window background color assigned.
            {
                strBackGroundColor = "None";
            }
            else
            {
                strBackGroundColor = "0x" + (windowInfo.BackColor & 0xFFFFFF).ToString("X8");
            }
            AddKeyValuePair(result, Messages.Labels.BackgroundColor, strBackGroundColor);

            string blendOptions = string.Empty;
            // Written as type,alpha,src,dst. The source key carries a 0x prefix, while the
            // destination key is eight hex digits with no prefix.
            blendOptions = windowInfo.BlendingType.ToString() + "," +
                           windowInfo.Alpha.ToString() + "," +
                            "0x" + (windowInfo.SrcColorKey & 0xFFFFFF).ToString("X8") + "," +
                            (windowInfo.DstColorKey & 0xFFFFFF).ToString("X8");
            AddKeyValuePair(result, Messages.Labels.BlendingOptions, blendOptions);

            // The SrcColorKeyRange line is added only for these eight range blending types; any
            // other type writes no range line.
            if (windowInfo.BlendingType == BlendingType.GlobalSrcColorKeyRangeBlend ||
                windowInfo.BlendingType == BlendingType.GlobalSrcColorKeyRangeBlendWithLightSaber ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlend ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlendWithLightSaber ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlendWithLightSaber2Frames ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlendWithLightSaber2FramesGlobalSaberColor ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlendLightSaber2Frames ||
                windowInfo.BlendingType == BlendingType.SrcColorKeyRangeBlendLightSaber2FramesGlobalSaberColor)
            {
                string strSrcColorKeyRange = string.Empty;
                strSrcColorKeyRange = "0x" + (windowInfo.SrcColorKeyLow & 0xFFFFFF).ToString("X8") + "," + "0x" + (windowInfo.SrcColorKeyHigh & 0xFFFFFF).ToString("X8");
                AddKeyValuePair(result, Messages.Labels.SrcColorKeyRange, strSrcColorKeyRange);
            }
            AddKeyValuePair(result, Messages.Labels.WindowFiltering, windowInfo.WindowFiltering.ToString());

            // The four ProcAmps values follow in the order brightness, contrast, hue, saturation.
            AddKeyValuePair(result, Messages.Labels.Brightness, windowInfo.ProcAmps.Brightness.ToString());

            AddKeyValuePair(result, Messages.Labels.Contrast, windowInfo.ProcAmps.Contrast.ToString());

            AddKeyValuePair(result, Messages.Labels.Hue, windowInfo.ProcAmps.Hue.ToString());

            AddKeyValuePair(result, Messages.Labels.Saturation, windowInfo.ProcAmps.Saturation.ToString());

            // With an image overlay the value is x,y,name,blending,alpha,srcKey,dstKey. Without
            // one, the OverlayImage line still appears, with the value None.
            if (windowInfo.HasImageOverlayInfo)
            {
                string srcColorKey = "0x" + (windowInfo.ImageOverlayInfo.SrcColorKey & 0xFFFFFF).ToString("X8");
                string dstColorKey = "0x" + (windowInfo.ImageOverlayInfo.DstColorKey & 0xFFFFFF).ToString("X8");

                AddKeyValuePair(result, Messages.Labels.OverlayImage, windowInfo.ImageOverlayInfo.Offset.X.ToString() + "," + windowInfo.ImageOverlayInfo.Offset.Y.ToString() + "," +
                    windowInfo.ImageOverlayInfo.GetImageName() + "," +
                    windowInfo.ImageOverlayInfo.BlendingType.ToString() + "," +
                    windowInfo.ImageOverlayInfo.Alpha.ToString() + "," +
                    srcColorKey.ToString() + "," + dstColorKey.ToString());

                // The image key range line follows only when the overlay reports that it should be
                // shown.
                if (windowInfo.ImageOverlayInfo.ShouldDisplaySrcColorKeyRange())
                {
                    AddKeyValuePair(result, Messages.Labels.OverlayImageSrcColorKeyRange, windowInfo.ImageOverlayInfo.GetSrcColorKeyRange());
                }
            }
            else
            {
                AddKeyValuePair(result, Messages.Labels.OverlayImage, Messages.Labels.None);
            }

            // A null list writes no OverlayText lines, and so does an empty one. Otherwise each
            // entry gets its own line, so three entries write three lines.
            if (windowInfo.TextOverlayInfoList != null)
            {
                foreach (var text in windowInfo.TextOverlayInfoList)
                {
                    // Text and background colors go through NorreTraUtils.ConvertARGBtoABGR and
                    // Color.ToArgb before the 24-bit mask. The window colors above are masked
                    // directly instead.
                    Color textColor = NorreTraUtils.ConvertARGBtoABGR(text.TextColor);
                    Color backgroundColor = NorreTraUtils.ConvertARGBtoABGR(text.BackgroundColor);
                    string strTextColor = "0x" + (textColor.ToArgb() & 0xFFFFFF).ToString("X8");
                    string strBackgroundColor = "0x" + (backgroundColor.ToArgb() & 0xFFFFFF).ToString("X8");
                    // A null Blinking value prints 0 for both blinking fields, so the line keeps
                    // its fixed field count.
                    string strBlinkingX = text.Blinking != null ? text.Blinking.X.ToString() : "0";
                    string strBlinkingY = text.Blinking != null ? text.Blinking.Y.ToString() : "0";
                    string strDstColorKey = "0x" + (text.DstColorKey & 0xFFFFFF).ToString("X8");

                    // The message is wrapped in double quotes. The remaining fields follow
                    // comma-separated in a fixed order, ending with the destination color key.
                    AddKeyValuePair(result, Messages.Labels.OverlayText, "\"" + text.Message + "\"" + "," +
                        text.Alignment.ToString() + "," +
                        strTextColor + "," +
                        text.BackGroundMode.ToString() + "," +
                        strBackgroundColor + "," +
                        text.FaceName + "," +
                        text.FontSize.ToString() + "," +
                        text.ProportionalMode.ToString() + "," +
                        text.ScrollSpeed.ToString() + "," +
                        strBlinkingX + "," +
                        strBlinkingY + "," +
                        text.BlendingType.ToString() + "," +
                        text.Alpha.ToString() + "," +
                        strDstColorKey);
                }
            }

            //Geometry info
            if (windowInfo.UseGeometryOptions())
            {
                // The three geometry lines are written only when UseGeometryOptions returns true.
                AddKeyValuePair(result, Messages.Labels.GeoPosition, windowInfo.GeometricCoordinates.Left + "," +
                        windowInfo.GeometricCoordinates.Top + "," + windowInfo.GeometricCoordinates.Right + "," +
                        windowInfo.GeometricCoordinates.Bottom);

                // float.MaxValue marks a centered rotation point and prints as the Center label.
                // Any other value prints as its number, checked separately for X and Y.
                string rotation_center_x = windowInfo.GeometricRotationCenter.X == float.MaxValue ? Messages.Labels.Center : windowInfo.GeometricRotationCenter.X.ToString();
                string rotation_center_y = windowInfo.GeometricRotationCenter.Y == float.MaxValue ? Messages.Labels.Center : windowInfo.GeometricRotationCenter.Y.ToString();

                AddKeyValuePair(result, Messages.Labels.GeoRotationCenter, rotation_center_x + "," + rotation_center_y);
                AddKeyValuePair(result, Messages.Labels.GeoRotationAngle, windowInfo.GeometricRotationAngle.ToString());
            }

            // Removes the CRLF after the last line. The unconditional Position line guarantees
            // that Length is at least 2.
            return result.Remove(result.Length - 2, 2).ToString();
        }

        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
