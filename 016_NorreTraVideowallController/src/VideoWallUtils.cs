/*
 * Extension helpers that write a layout to disk as UTF-8 JSON with ServiceStack.Text and read it
 * back. They also convert points and sizes into the native float structs.
 */
using System.Drawing;
using System.IO;
using System.Text;
using Bitmap = System.Drawing.Bitmap;
using NorreTra.Common;
using NorreTra.VideoWall;
using NorreTra.VideoWall.Native.VWLib.Types;
using Size = NorreTra.Common.Size;


namespace NorreTra.VideowallController
{
  public static class LayoutInfoExtension
  {
    public static bool SaveToDisk(this LayoutInfo info, string location)
    {
      string SerializedLayout = ServiceStack.Text.JsonSerializer.SerializeToString(info);
      // WriteAllText replaces any existing file. I/O errors propagate as exceptions, so the method
      // only returns true once the write has completed.
      System.IO.File.WriteAllText(location, SerializedLayout, System.Text.Encoding.UTF8);
      return true;
    }

    public static LayoutInfo LoadFromDisk(string location)
    {
      LayoutInfo layout = new LayoutInfo();
      string content = System.IO.File.ReadAllText(location);
      // The object created above is replaced by the deserialized result.
      layout = ServiceStack.Text.JsonSerializer.DeserializeFromString<LayoutInfo>(content);
      return layout;
    }
  }
  public static class PointExtension
  {
    public static VwPointF ToVwPointF(this Point<int> p)
    {
      VwPointF vwPF;
      // The int-to-float conversion is exact up to 16,777,216 in magnitude; larger coordinates may
      // round.
      vwPF.fX = p.X;
      vwPF.fY = p.Y;
      return vwPF;
    }
  }
  public static class SizeExtension
  {
    public static VwSizeF ToVwSizeF(this Size s)
    {
      VwSizeF vwSZ;
      vwSZ.fWidth = (float)s.Width;
      vwSZ.fHeight = (float)s.Height;
      return vwSZ;
    }
  }
}
