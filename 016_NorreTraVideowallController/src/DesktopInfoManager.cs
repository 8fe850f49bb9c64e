/*
 * Stores a DesktopInfo layout as UTF-8 JSON in a file under the database location, reads it back,
 * and compares video timing parameters. One shared instance is created lazily on first access, and
 * its constructor fixes the file path. Saving and loading both use that path, so a saved layout is
 * what GetSavedDesktopInfo later returns.
 */
using NorreTra.Common;
using NorreTra.VideoWall.Native.VWLib.Types;
using ServiceStack.Text;
using System.IO;
using System.Text;

namespace NorreTra.VideowallController
{
    public class DesktopInfoManager
    {
        private static DesktopInfoManager instance = null;
        private static readonly object instanceLock = new object();

        private string desktopInfoFile;

        private void Initialize()
        {
            // The path is built once when the instance is created, so a later change to
            // Database.DatabaseLocation does not move the file.
            desktopInfoFile = Path.Combine(Database.DatabaseLocation, "DesktopLayout.Output");
        }

        private DesktopInfoManager()
        {
            Initialize();
        }

        public static DesktopInfoManager Instance
        {
            get
            {
                // The lock ensures that threads racing on first access all get the same single
                // instance.
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new DesktopInfoManager();
                    }
                    return instance;
                }
            }
        }

        // Save the output layout
        public void SaveOutputLayout(DesktopInfo desktopInfo)
        {
            string jsonLayout = JsonSerializer.SerializeToString(desktopInfo);
            // WriteAllText replaces any existing file, so only the most recently saved layout is
            // kept.
            File.WriteAllText(desktopInfoFile, jsonLayout, Encoding.UTF8);

        }

        //Does the saved output layout file exist
        public bool DoesSavedOutputLayoutExist()
        {
            return File.Exists(desktopInfoFile);
        }

        // Get the saved desktop info from the file
        public DesktopInfo GetSavedDesktopInfo()
        {
            // When no file exists, this default-constructed object is returned, so callers get an
            // empty layout instead of null.
            DesktopInfo desktopInfo = new DesktopInfo();
            if (DoesSavedOutputLayoutExist())
            {
                // Read out the contents of the desktop layout file; deserialise the contents into a desktop info object
                string jsonContents = File.ReadAllText(desktopInfoFile);
                desktopInfo = JsonSerializer.DeserializeFromString<DesktopInfo>(jsonContents);
            }

            return desktopInfo;
        }

        // Determine if two sets of video params have matching timings
        public bool DoVidParamsMatch(VwVideoParams vidParams, VwVideoParams currentVidParams)
        {
            // Equality is judged only on these nine timing values: active width and height, pixel
            // clock, and the front porch, sync and back porch for each axis.
            return (
                       vidParams.oTimings.uiHActive == currentVidParams.oTimings.uiHActive
                    && vidParams.oTimings.uiVActive == currentVidParams.oTimings.uiVActive
                    && vidParams.oTimings.uiPixelClock_kHz == currentVidParams.oTimings.uiPixelClock_kHz
                    && vidParams.oTimings.uiHFPorch == currentVidParams.oTimings.uiHFPorch
                    && vidParams.oTimings.uiHSync == currentVidParams.oTimings.uiHSync
                    && vidParams.oTimings.uiHBPorch == currentVidParams.oTimings.uiHBPorch
                    && vidParams.oTimings.uiVFPorch == currentVidParams.oTimings.uiVFPorch
                    && vidParams.oTimings.uiVSync == currentVidParams.oTimings.uiVSync
                    && vidParams.oTimings.uiVBPorch == currentVidParams.oTimings.uiVBPorch
                );
        }
    }

}
