/*
 * Keeps one shared folder of display images, resolved for the current OS platform and created on
 * first use, then lists or deletes the PNG and BMP files in it. Every public operation reports a
 * NorreTraResult code rather than throwing. The lazily built Instance runs Initialize once, so the
 * folder path is fixed before any other call reads imagesLocation. ClearImage reuses
 * GetImagesNames to choose what to delete.
 */
using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NorreTra.VideowallController
{
    /// <summary>
    /// Process-wide singleton that owns the shared display-images folder and reports results as
    /// NorreTraResult codes.
    /// </summary>
    public class ImagesManager
    {
        private static ImagesManager instance = null;
        private static readonly object instanceLock = new object();
        private string imagesLocation;
        /// <summary>
        /// Only IOException is caught and logged, so any other exception escapes the constructor
        /// and the Instance getter.
        /// </summary>
        private void Initialize()
        {
            try
            {
                imagesLocation = NorreTraUtils.GetImagesDirLocation(Environment.OSVersion.Platform);
                if (!Directory.Exists(imagesLocation))
                {
                    Directory.CreateDirectory(imagesLocation);
                }
            }
            catch (IOException se)
            {
                Console.WriteLine("Error : " + NorreTraUtils.GetCurrentMethodName() + " " + se.Message);
            }
        }

        private ImagesManager()
        {
            Initialize();
        }

        public static ImagesManager Instance
        {
            get
            {
                // The same lock object also serializes deletions in ClearImage.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new ImagesManager();
                    }
                    return instance;
                }
            }
        }
        public NorreTraResult GetImagesLocation(out string imgLocation)
        {
            imgLocation = imagesLocation;
            return NorreTraResult.NORRETRA_SUCCESS;
        }
        /// <summary>
        /// On NO_IMAGES or FAIL, images stays null.
        /// </summary>
        public NorreTraResult GetImagesNames(out string[] images)
        {
            images = null;
            try
            {
                FileInfo[] fi = null;
                List<string> imgList = null;
                fi = new DirectoryInfo(imagesLocation).GetFiles();
                if (fi.Length > 0)
                {
                    imgList = new List<string>();
                    // Two passes put every .png before every .bmp, each group sorted by name, and
                    // other extensions are skipped. Example: b.png, a.bmp, a.png and c.txt give
                    // [a.png, b.png, a.bmp].
                    foreach (FileInfo file in fi.OrderBy(w => w.Name))
                    {
                        if (file.Extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase))
                        {
                            imgList.Add(file.Name);
                        }
                    }
                    foreach (FileInfo file in fi.OrderBy(w => w.Name))
                    {
                        if (file.Extension.Equals(".bmp", StringComparison.InvariantCultureIgnoreCase))
                        {
                            imgList.Add(file.Name);
                        }
                    }
                }
                // An empty folder leaves imgList null, and a folder with no PNG or BMP leaves it
                // empty. Both cases return NO_IMAGES.
                if (imgList != null && imgList.Count > 0)
                    images = imgList.ToArray();
                else
                    return NorreTraResult.NORRETRA_NO_IMAGES;
            }
            catch (Exception)
            {
                return NorreTraResult.NORRETRA_FAIL;
            }
            return NorreTraResult.NORRETRA_SUCCESS;
        }
        public NorreTraResult ClearImage()
        {
            string[] images;
            // The result code is ignored. A null list means nothing is deleted and SUCCESS is
            // returned.
            GetImagesNames(out images);
            lock (instanceLock)
            {
                string file_path;
                try
                {
                    if (images != null)
                    {
                        foreach (var img in images)
                        {
                            file_path = imagesLocation + Path.DirectorySeparatorChar + img;
                            // The first failed delete ends the loop with FAIL, and files already
                            // deleted stay deleted.
                            File.Delete(file_path);
                        }
                    }
                }
                catch (Exception)
                {
                    return NorreTraResult.NORRETRA_FAIL;
                }
            }
            return NorreTraResult.NORRETRA_SUCCESS;
        }
    }
}
