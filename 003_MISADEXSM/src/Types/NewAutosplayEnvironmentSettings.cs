/*
 * Holds two difference thresholds and a frame step; the constructor sets them to 3.0, 2.0 and 0.1.
 */
namespace MISADEX.SM.Types
{
    public class NewAutosplayEnvironmentSettings
    {
        public double distanceDifferenceThreshold;
        public double heightDifferenceThreshold;
        public double mainFrameStep;

        public NewAutosplayEnvironmentSettings()
        {
            distanceDifferenceThreshold = 3.0;
            heightDifferenceThreshold = 2.0;
            mainFrameStep = 0.1;
        }
    }
}
