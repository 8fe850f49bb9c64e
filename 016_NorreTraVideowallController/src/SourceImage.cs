/*
 * Puts a still image file on the wall: InitializeSource resolves the path, decodes the file to
 * 32-bit ARGB pixels and creates a wall image from them, recording the image size in the info.
 * When the file is missing, the source stays inactive with no stream. SetSettings rebuilds a
 * loaded image so that its windows switch to the new one.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using NorreTra.Common;
using NorreTra.Common.Logging;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Source showing a still image file: the file is loaded into a wall image whose ID is the
    /// stream the windows show. A path without a folder is looked up in the images folder.
    /// </summary>
    public class SourceImage : SourceBase
    {
        public SourceImage(SourceImageInfo info, IVideoWallAPILib videowall) : base(videowall)
        {
            this.CurrentInfo = info;
        }

        public override bool IsSettable
        {
            get { return true; }
        }

        public SourceImageInfo Info
        {
            get { return this.CurrentInfo as SourceImageInfo; }
        }

        public override SourceInfo SetSettings(SourceInfo info)
        {
            if (!(info is SourceImageInfo))
                throw new Exception("The object info is not of the Type SourceImageInfo");

            this.Info.Update(info);
            // A new path takes effect at once on the windows that show this source.
            if (this.StreamID != 0)
            {
                this.DisposeSource();
                this.InitializeSource();
                lock (this.Windows)
                {
                    foreach (var window in this.Windows.ToArray())
                        window.SetStream(this);
                }
            }
            return this.Info;
        }

        protected override void InitializeSource()
        {
            string path = GetImagePath();
            // Empty or missing file: a warning is logged and the source is marked inactive without
            // creating an image.
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                this.Log().Warn(() => string.Format("{0} - image {1} not found", NorreTraUtils.GetCurrentMethodName(), this.Info.Path));
                this.Info.Active = false;
                return;
            }

            using (Image img = Image.FromFile(path))
            using (Bitmap bmp = new Bitmap(img))
            {
                // Asking LockBits for Format32bppArgb gives 4 bytes per pixel, whatever format the
                // file stored.
                BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                try
                {
                    // The stride comes from the locked data; for 32-bit pixels it is width x 4,
                    // e.g. 7680 for a 1920-wide image.
                    this.StreamID = this.Videowall.CreateImage(data.Width, data.Height, data.Stride, data.Scan0);
                }
                finally
                {
                    // In finally so the bits are unlocked even if CreateImage throws.
                    bmp.UnlockBits(data);
                }
                this.Info.Width = (uint)bmp.Width;
                this.Info.Height = (uint)bmp.Height;
            }
            this.Info.Active = this.StreamID != 0;
        }

        protected override void DisposeSource()
        {
            if (this.StreamID != 0)
            {
                this.Videowall.DestroyImage(this.StreamID);
                this.StreamID = 0;
            }
            this.Info.Active = false;
        }

        private string GetImagePath()
        {
            if (string.IsNullOrEmpty(this.Info.Path))
                return null;
            // E.g. logo.png becomes the images folder joined with logo.png; a rooted path is
            // returned unchanged.
            if (Path.IsPathRooted(this.Info.Path))
                return this.Info.Path;
            string imagesLocation;
            ImagesManager.Instance.GetImagesLocation(out imagesLocation);
            return Path.Combine(imagesLocation, this.Info.Path);
        }
    }
}
