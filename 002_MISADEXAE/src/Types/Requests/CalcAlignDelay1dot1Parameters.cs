/*
 * Carries a point, a reference and a current source of each kind, a resolution and acoustic
 * settings. Only pointXYZ is a property; the rest are public fields, and all are null or zero when
 * unset.
 */
namespace MISADEX.AE.Types.Requests
{
    using MISADEX.SM;
    using MISADEX.SM.Types;

    public class CalcAlignDelay1dot1Parameters
    {
        public double[] pointXYZ {get; set;}
        
        public SmartClusterSettings refCluster;
        
        public SmartClusterSettings currCluster;

        public SubWClusterSettings refSubw;
        
        public SubWClusterSettings currSubw;
        
        public PointSourcesSettings refPointSource;
        
        public PointSourcesSettings currPointSource;

        public int resolution;
        
        public NewAcousticSettings acousticSettings;
    }
}
