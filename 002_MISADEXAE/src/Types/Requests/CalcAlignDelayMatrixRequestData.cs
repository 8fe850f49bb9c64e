/*
 * Uses the same reference-and-current layout as CalcAlignDelay1dot1Parameters, plus a reference
 * and a current cluster matrix. Only pointXYZ is a property, and every member defaults to null or
 * zero.
 */
using MISADEX.SM;
using MISADEX.SM.Types;

namespace MISADEX.AE.Types.Requests
{
    public class CalcAlignDelayMatrixRequestData
    {
        public double[] pointXYZ {get; set;}
        
        public SmartClusterMatrix refMatrix;
        public SmartClusterMatrix currMatrix;
        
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
