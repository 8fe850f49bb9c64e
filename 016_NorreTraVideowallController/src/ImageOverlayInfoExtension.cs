/*
 * Keeps one shared, lock-guarded list that maps image file names (compared ignoring case) to a
 * numeric ID, a pixel size and a reference count, and exposes it as extension methods on
 * ImageOverlayInfo. SetImageID adds an entry with a count of 1, addRefToImageID raises the count,
 * and ReleaseImageID lowers it and removes the entry at 0. GetImageID and GetSize read the list.
 * ID 0 means "no ID": SetImageID ignores it and GetImageID returns it when nothing matches. Every
 * method reaches the list through the ImagesListLock getter, which creates the lock and the list
 * on first use.
 */
using System;
using System.Collections.Generic;

namespace NorreTra.VideowallController
{
    public static class ImageOverlayInfoExtension
    {
        /// <summary>
        /// One list entry: the file name, the ID given to it, how many holders use it, and the
        /// image's pixel size, read from the file when it is registered.
        /// </summary>
        private class ImageInfo
        {
            public string ImageName { get; set; }
            public UInt32 ImageId { get; set; }
            public int refCount { get; set; }

            public NorreTra.Common.Size size { get; set; }

            public ImageInfo()
            {
                ImageName = string.Empty;
                ImageId = 0;
                refCount = 0;
                size = new Common.Size(0, 0);
            }
        }

        static private List<ImageInfo> imagesInfoList;
        static private object imageListLock;

        /// <summary>
        /// Code must read this getter before using imagesInfoList, because the getter also creates
        /// the list; the methods below do this by locking on it first.
        /// </summary>
        static private object ImagesListLock
        {
            get
            {
                if (imageListLock == null)
                {
                    imageListLock = new object();
                }
                if (imagesInfoList == null)
                {
                    imagesInfoList = new List<ImageInfo>();
                }
                return imageListLock;
            }
        }

        /// <summary>
        /// Returns 0 for a null overlay, an empty name or a name with no entry; otherwise returns
        /// the first matching entry's ID.
        /// </summary>
        static public UInt32 GetImageID(this Common.ImageOverlayInfo imgOverlayInfo)
        {
            lock (ImagesListLock)
            {

                if (imgOverlayInfo != null && !string.IsNullOrEmpty(imgOverlayInfo.ImageName))
                {
                    foreach (ImageInfo info in ImageOverlayInfoExtension.imagesInfoList)
                    {
                        if (String.Equals(info.ImageName, imgOverlayInfo.ImageName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            return info.ImageId;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Registers the overlay's file under imageID. It opens the file with System.Drawing to
        /// record its width and height, then adds the entry under the lock. It does nothing for ID
        /// 0, a null overlay or an empty name.
        /// </summary>
        static public void SetImageID(this Common.ImageOverlayInfo imgOverlayInfo, UInt32 imageID)
        {
            if (imageID == 0)
            {
                return;
            }
            if (imgOverlayInfo != null && !string.IsNullOrEmpty(imgOverlayInfo.ImageName))
            {
                if (imgOverlayInfo.GetImageID() != 0)
                {
                    // A name that already has an ID cannot be registered a second time; callers
                    // take another reference with addRefToImageID instead.
                    throw new Exception();
                }

                ImageInfo info = new ImageInfo();
                System.Drawing.Image image = System.Drawing.Image.FromFile(imgOverlayInfo.ImageName);
                info.ImageName = imgOverlayInfo.ImageName;
                info.ImageId = imageID;
                info.size.Width = image.Width;
                info.size.Height = image.Height;
                // The count starts at 1 because the caller that registers the image holds the
                // first reference.
                info.refCount += 1;
                lock (ImagesListLock)
                {
                    imagesInfoList.Add(info);
                }
                image.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when the name has no entry, so the count only grows for registered images.
        /// </summary>
        static public void addRefToImageID(this Common.ImageOverlayInfo imgOverlayInfo)
        {
            lock (ImagesListLock)
            {
                ImageInfo info = imagesInfoList.Find(i => String.Equals(i.ImageName, imgOverlayInfo.ImageName, StringComparison.CurrentCultureIgnoreCase));
                if (info != null)
                {
                    info.refCount += 1;
                }
            }
        }

        /// <summary>
        /// Returns -1 when the name has no entry, otherwise the new count. Example: register (1),
        /// addRef (2), release returns 1, release returns 0 and removes the entry, and a further
        /// release returns -1.
        /// </summary>
        static public int ReleaseImageID(this Common.ImageOverlayInfo imgOverlayInfo)
        {
            int ret = -1;
            lock (ImagesListLock)
            {
                ImageInfo info = imagesInfoList.Find(i => String.Equals(i.ImageName, imgOverlayInfo.ImageName, StringComparison.CurrentCultureIgnoreCase));
                if (info != null)
                {
                    ret = info.refCount -= 1;
                    if (info.refCount == 0)
                    {
                        imagesInfoList.Remove(info);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// For a registered name this returns the entry's own Size object, so changing it changes
        /// the stored size. For an unknown name it reads the file under the lock on every call and
        /// does not store the result.
        /// </summary>
        static public Common.Size GetSize(this Common.ImageOverlayInfo imgOverlayInfo)
        {
            if (imgOverlayInfo == null)
            {
                return null;
            }
            Common.Size imgSize = null;
            lock (ImagesListLock)
            {
                var retInfo = imagesInfoList.Find(t => t.ImageName.Equals(imgOverlayInfo.ImageName, StringComparison.InvariantCultureIgnoreCase));
                if (retInfo != null)
                {
                    imgSize = retInfo.size;
                }
                else
                {
                    System.Drawing.Image image = System.Drawing.Image.FromFile(imgOverlayInfo.ImageName);
                    imgSize = new Common.Size(0, 0);
                    imgSize.Width = image.Width;
                    imgSize.Height = image.Height;
                    image.Dispose();
                }
            }
            return imgSize;
        }
    }
}
