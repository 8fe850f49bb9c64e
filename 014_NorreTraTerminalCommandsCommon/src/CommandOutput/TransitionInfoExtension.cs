/*
 * Serializes a window transition into CRLF-separated label/value lines in a compact comma format.
 * The window index, start and end lines are always attempted. If the start or end trigger lacks
 * the data it needs, or a z-order change that needs a reference window has none, the method
 * returns the internal-error return code text instead of partial output. Every later line is
 * written only when its start and stop values, or its single value, are present. The last line
 * break is trimmed before returning.
 */
using System.Text;
using NorreTra.Common;
using System.Linq;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{
    public static class TransitionInfoExtension
    {
        public static string ToResult(this TransitionInfo transitionInfo)
        {
            StringBuilder resultString = new StringBuilder();

            // The window index is the first line, but any early error return below discards it
            // along with everything else.
            AddKeyValuePair(resultString, Messages.Labels.WindowIndex, transitionInfo.WindowIndex.ToString());

            // Starttrigger/offset
            string start = string.Empty;
            if (transitionInfo.StartTrigger == TransitionTrigger.Immediate)
            {
                start = @"I,";
            }
            else if (transitionInfo.StartTrigger == TransitionTrigger.Frame && transitionInfo.StartID != null)
            {
                start = @"S:" + transitionInfo.StartID + @",";
            }
            else if (transitionInfo.StartTrigger == TransitionTrigger.ElapsedTimeInSeconds && transitionInfo.StartID != null)
            {
                start = @"E:" + transitionInfo.StartID + @",";
            }
            else
            {
                // Any other trigger, or a frame or elapsed trigger without StartID, replaces the
                // whole result with the error code text.
                return Messages.ReturnCodes.InternalError.ToString();
            }

            // The offset is always appended, with 0 when unset, so a frame trigger on ID 12
            // without an offset gives "S:12,0".
            if (transitionInfo.StartOffset != null)
            {
                start += transitionInfo.StartOffset.ToString();
            }
            else
            {
                start += "0";
            }

            AddKeyValuePair(resultString, Messages.Labels.Start, start);

            // Endtrigger/offset
            string end = string.Empty;
            // An immediate stop is written as D: followed by the offset and needs StopOffset.
            // Frame and elapsed stops need StopID and add the offset only if it is set, so an
            // elapsed stop with ID 30 and offset 2 gives "E:30,2".
            if (transitionInfo.StopTrigger == TransitionTrigger.Immediate && transitionInfo.StopOffset != null)
            {
                end = @"D:" + transitionInfo.StopOffset.Value;
            }
            else if (transitionInfo.StopTrigger == TransitionTrigger.Frame && transitionInfo.StopID != null)
            {
                end = @"S:" + transitionInfo.StopID;
                if (transitionInfo.StopOffset != null)
                {
                    end += @"," + transitionInfo.StopOffset.Value;
                }
            }
            else if (transitionInfo.StopTrigger == TransitionTrigger.ElapsedTimeInSeconds && transitionInfo.StopID != null)
            {
                end = @"E:" + transitionInfo.StopID;
                if (transitionInfo.StopOffset != null)
                {
                    end += @"," + transitionInfo.StopOffset.Value;
                }
            }
            else
            {
                // Unlike the start, an immediate stop without an offset is rejected here.
                return Messages.ReturnCodes.InternalError.ToString();
            }
            
            AddKeyValuePair(resultString, Messages.Labels.End, end);

            if (transitionInfo.StartPosition != null && transitionInfo.StopPosition != null)
            {
                // Eight values in order: start left, top, right, bottom, then stop left, top,
                // right, bottom. The line is skipped unless both rectangles exist.
                string position = (transitionInfo.StartPosition.Left.ToString()) + "," + (transitionInfo.StartPosition.Top.ToString()) + "," + (transitionInfo.StartPosition.Right.ToString()) + "," + (transitionInfo.StartPosition.Bottom.ToString()) + "," + (transitionInfo.StopPosition.Left.ToString()) + "," + (transitionInfo.StopPosition.Top.ToString()) + "," + (transitionInfo.StopPosition.Right.ToString()) + "," + (transitionInfo.StopPosition.Bottom.ToString());
                AddKeyValuePair(resultString, Messages.Labels.Position, position);
            }

            if (!string.IsNullOrEmpty(transitionInfo.SourceName))
            {
                AddKeyValuePair(resultString, Messages.Labels.Source, transitionInfo.SourceName);
            }

            if (transitionInfo.StartCropping != null && transitionInfo.StopCropping != null)
            {
                // Uses the same eight-value, start-then-stop order as the position line, applied
                // to the cropping rectangles.
                string zOrder = transitionInfo.StartCropping.Left.ToString() + "," + transitionInfo.StartCropping.Top.ToString() + "," + transitionInfo.StartCropping.Right.ToString() + "," + transitionInfo.StartCropping.Bottom.ToString() + "," + transitionInfo.StopCropping.Left.ToString() + "," + transitionInfo.StopCropping.Top.ToString() + "," + transitionInfo.StopCropping.Right.ToString() + "," + transitionInfo.StopCropping.Bottom.ToString();
                AddKeyValuePair(resultString, Messages.Labels.CroppingRectangle, zOrder);
            }

            if (transitionInfo.ZOrderChange != null)
            {
                // The value begins with the enum name of the change type.
                string zOrder = transitionInfo.ZOrderChange.ToString();
                // For None and Send_to_back the reference window index is appended, so window 3
                // gives "None,3". If that index is missing, the error code text is returned.
                if ((transitionInfo.ZOrderChange == TransitionZOrderChangeType.None) || (transitionInfo.ZOrderChange == TransitionZOrderChangeType.Send_to_back))
                {
                    if (transitionInfo.ZWindowIndex == null)
                    {
                        return Messages.ReturnCodes.InternalError.ToString();
                    }

                    zOrder += "," + transitionInfo.ZWindowIndex.Value.ToString();
                }

                AddKeyValuePair(resultString, Messages.Labels.ZOrder, zOrder);
            }

            // Each paired line from here on is written as start,stop and appears only when both
            // ends are set, so alpha 0 and 255 gives "0,255".
            if (transitionInfo.StartAlpha != null && transitionInfo.StopAlpha != null)
            {
                string alpha = transitionInfo.StartAlpha.ToString() + "," + transitionInfo.StopAlpha.ToString();
                // This label alone is uppercased before it is written.
                AddKeyValuePair(resultString, Messages.Labels.Alpha.ToUpper(), alpha);
            }

            if (transitionInfo.StartBrightness != null && transitionInfo.StopBrightness != null)
            {
                string brightness = transitionInfo.StartBrightness.ToString() + "," + transitionInfo.StopBrightness.ToString();
                AddKeyValuePair(resultString, Messages.Labels.Brightness, brightness);
            }

            if (transitionInfo.StartContrast != null && transitionInfo.StopContrast != null)
            {
                string Contrast = transitionInfo.StartContrast.ToString() + "," + transitionInfo.StopContrast.ToString();
                AddKeyValuePair(resultString, Messages.Labels.Contrast, Contrast);
            }

            if (transitionInfo.StartHue != null && transitionInfo.StopHue != null)
            {
                string Hue = transitionInfo.StartHue.ToString() + "," + transitionInfo.StopHue.ToString();
                AddKeyValuePair(resultString, Messages.Labels.Hue, Hue);
            }

            if (transitionInfo.StartSaturation != null && transitionInfo.StopSaturation != null)
            {
                string Saturation = transitionInfo.StartSaturation.ToString() + "," + transitionInfo.StopSaturation.ToString();
                AddKeyValuePair(resultString, Messages.Labels.Saturation, Saturation);
            }

            // StartAfter is written as given whenever it is non-null, even when it is empty.
            if (transitionInfo.StartAfter != null)
            {
                AddKeyValuePair(resultString, Messages.Labels.StartAfter, transitionInfo.StartAfter);
            }
            
            // A status of unknown is left out rather than printed.
            if (transitionInfo.Status != TransitionStatus.unknown)
            {
                AddKeyValuePair(resultString, Messages.Labels.Status, transitionInfo.Status.ToString());
            }

            if (transitionInfo.GeoNonRotatedDesktopRectStart != null && transitionInfo.GeoNonRotatedDesktopRectStop != null)
            {
                // Uses the same eight-value, start-then-stop order as the position line, built
                // from the non-rotated desktop rectangles.
                string geoposition = (transitionInfo.GeoNonRotatedDesktopRectStart.Left.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStart.Top.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStart.Right.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStart.Bottom.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStop.Left.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStop.Top.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStop.Right.ToString()) + "," + (transitionInfo.GeoNonRotatedDesktopRectStop.Bottom.ToString());
                AddKeyValuePair(resultString, Messages.Labels.GeoPosition, geoposition);
            }

            if (transitionInfo.GeoRotationAngleStart.HasValue && transitionInfo.GeoRotationAngleStop.HasValue)
            {
                string georotationangle = transitionInfo.GeoRotationAngleStart.Value.ToString() + "," + transitionInfo.GeoRotationAngleStop.Value.ToString();
                AddKeyValuePair(resultString, Messages.Labels.GeoRotationAngle, georotationangle);
            }

            if (transitionInfo.GeoRotationCenterStart.HasValue && transitionInfo.GeoRotationCenterStop.HasValue)
            {
                // Four values: start X, start Y, stop X, stop Y.
                string georotationcenter = (transitionInfo.GeoRotationCenterStart.Value.X.ToString()) + "," + (transitionInfo.GeoRotationCenterStart.Value.Y.ToString()) + "," + (transitionInfo.GeoRotationCenterStop.Value.X.ToString()) + "," + (transitionInfo.GeoRotationCenterStop.Value.Y.ToString());
                AddKeyValuePair(resultString, Messages.Labels.GeoRotationCenter, georotationcenter);
            }

            // Remove the last newline. This is a workaround for CommandOutputUtil.CheckForMoreText()
            if (resultString.ToString().EndsWith("\r\n"))
            {
                // The window index, start and end lines are always present on this path, so the
                // text ends in CRLF and exactly two characters are removed.
                resultString = resultString.Remove(resultString.Length - 2, 2);
            }

            return resultString.ToString();
        }

        /// <summary>
        /// Each pair is followed by CRLF so that pairs form separate lines.
        /// </summary>
        private static void AddKeyValuePair(StringBuilder result, string key, string value)
        {
            CommandOutputUtil.AddKeyValuePair(result, key, value);
            result.Append("\r\n");
        }
    }
}
