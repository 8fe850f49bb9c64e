/*
 * Renders a LayoutInfo as terminal text with one key-value line per setting: background color,
 * background image, video border, an optional audio track and an optional date-time overlay, then,
 * on request, each window's own text. Every keyed line goes through the private AddKeyValuePair,
 * which adds CRLF after the shared mask. A final CRLF is trimmed before the text is returned.
 */
using NorreTra.Common;
using System.Drawing;
using System.Text;
using System;

namespace NorreTra.TerminalCommands.Common.CommandOutput
{

	public static class LayoutInfoExtension
	{
		public static string ToResult(this LayoutInfo layoutInfo, bool showWindows)
		{
			StringBuilder result = new StringBuilder();

			// Colors drop the alpha byte and are padded to eight hex digits, so 0xFF336699 is
			// written as 0x00336699.
			AddKeyValuePair(result, Messages.Labels.BackgroundColor, "0x" + (layoutInfo.BackgroundColor & 0x00FFFFFF).ToString("X8"));

			// An image counts as present only when it exists and has a non-empty name; otherwise
			// the line reads None.
			if ((layoutInfo.BackgroundImage != null) && (!string.IsNullOrEmpty(layoutInfo.BackgroundImage.ImageName)))
			{
				string backgroundImagesrcColorKeyString = "0x" + (layoutInfo.BackgroundImage.SrcColorKey & 0x00FFFFFF).ToString("X8");

				AddKeyValuePair(result, Messages.Labels.BackgroundImage,
					layoutInfo.BackgroundImage.Offset.X.ToString() + "," +
					layoutInfo.BackgroundImage.Offset.Y.ToString() + ",\"" +
					layoutInfo.BackgroundImage.GetImageName() + "\"," +
					layoutInfo.BackgroundImage.BlendingType.ToString() + "," +
					layoutInfo.BackgroundImage.Alpha.ToString() + "," +
					backgroundImagesrcColorKeyString);

				if (layoutInfo.BackgroundImage.ShouldDisplaySrcColorKeyRange())
				{
					AddKeyValuePair(result, Messages.Labels.OverlayImageSrcColorKeyRange,
					layoutInfo.BackgroundImage.GetSrcColorKeyRange());
				}

			}
			else
			{
				AddKeyValuePair(result, Messages.Labels.BackgroundImage, Messages.Labels.None);
			}

			var borderInfoValue = string.Empty;
			// A missing border and BorderType.None both print None; otherwise the type, thickness
			// and masked color are joined by commas.
			if (layoutInfo.BorderInfo == null || layoutInfo.BorderInfo.borderType == BorderType.None)
			{
				borderInfoValue = Messages.Labels.None;

			}
			else
			{
				borderInfoValue = layoutInfo.BorderInfo.borderType.ToString() + "," +
					layoutInfo.BorderInfo.borderThickness.ToString() + "," +
					"0x" + (layoutInfo.BorderInfo.borderColor & 0x00FFFFFF).ToString("X8");
			}
			AddKeyValuePair(result, Messages.Labels.VideoBorder, borderInfoValue);

			if (!string.IsNullOrEmpty(layoutInfo.AudioTrackName))
			{
				AddKeyValuePair(result, Messages.Labels.AudioTrack, layoutInfo.AudioTrackName);
			}


			if (layoutInfo.DateTimeOverlayInfo != null)
			{
				// Overlay colors pass through ConvertARGBtoABGR before the same masking, unlike
				// the layout colors above; in the joined value only the date and time formats are
				// quoted.
				Color foreColor = NorreTraUtils.ConvertARGBtoABGR(layoutInfo.DateTimeOverlayInfo.TextColor);
				Color BackColor = NorreTraUtils.ConvertARGBtoABGR(layoutInfo.DateTimeOverlayInfo.BackgroundColor);

				string foreColorString = "0x" + (foreColor.ToArgb() & 0x00FFFFFF).ToString("X8");

				string BackColorString = "0x" + (BackColor.ToArgb() & 0x00FFFFFF).ToString("X8");

				var alignment = layoutInfo.DateTimeOverlayInfo.Alignment.ToString();
				var mode = layoutInfo.DateTimeOverlayInfo.BackGroundMode.ToString();


				var info = string.Format("\"{0}\",\"{1}\",{2},{3},{4},{5},{6},{7}", 
					layoutInfo.DateTimeOverlayInfo.DateFormat, 
					layoutInfo.DateTimeOverlayInfo.TimeFormat, 
					alignment, 
					foreColorString, 
					mode, 
					BackColorString, 
					layoutInfo.DateTimeOverlayInfo.FaceName, 
					System.Convert.ToString(layoutInfo.DateTimeOverlayInfo.FontSize));
				AddKeyValuePair(result, Messages.Labels.DateTimeWindow, info);
			}


			if (showWindows)
			{
				if (layoutInfo.Windows != null && layoutInfo.Windows.Count > 0)
				{
					// Windows are numbered from zero, and a bare CRLF goes before every header
					// after the first, which separates the window blocks.
					int i = 0;

					foreach (WindowInfo window in layoutInfo.Windows)
					{
						if (i > 0)
						{
							result.Append("\r\n");
						}

						result.Append("Window " + i.ToString() + "\r\n");
						result.Append(window.ToResult());
						++i;
					}
				}
				else
				{
					result.Append("NoWindow\r\n");
				}
			}
			
			// Only one trailing CRLF is removed, so output made only of keyed lines does not end
			// with a line break.
			if (result.ToString().EndsWith("\r\n"))
			{
				result = result.Remove(result.Length - 2, 2);
			}
			
			return result.ToString();
		}

		private static void AddKeyValuePair(StringBuilder result, string key, string value)
		{
			CommandOutputUtil.AddKeyValuePair(result, key, value);
			result.Append("\r\n");
		}
	}
}
