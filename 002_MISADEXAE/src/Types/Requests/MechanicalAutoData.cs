/*
 * Defines four rigging request bodies that each carry a cluster, a rig point coordinate array, a
 * pull-up assembly and a pin load mode. MechanicalAutoData takes a motor width where
 * MechanicalFixedData takes a front and a rear hole index. HardPinnedBoxesData matches the fixed
 * form but drops the pull-up mode and adds a box limit, while RigPointTestData lists several front
 * hole indices and has no rig mode. StringEnumConverter makes each enum field appear in JSON as
 * its member name.
 */
using MISADEX.SM.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MISADEX.SM;

namespace MISADEX.AE.Types.Requests
{
    public class MechanicalAutoData
    {
        public SmartClusterSettings cluster;

        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.RigMode mode;
        public double motorWidth;
        public double[] rigPointCoord;
        public PullupToGridAssembly assembly;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PinModeLoad pinLoadMode;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PullUpToGridMode pullUpToGridMode;
    }

    public class MechanicalFixedData
    {
        public SmartClusterSettings cluster;

        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.RigMode mode;
        public double[] rigPointCoord;
        /// <summary>
        /// Hole indices are ushort, so negative values cannot bind.
        /// </summary>
        public ushort frontHoleInd;
        public ushort rearHoleInd;
        public PullupToGridAssembly assembly;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PinModeLoad pinLoadMode;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PullUpToGridMode pullUpToGridMode;
    }

    public class RigPointTestData
    {
        public SmartClusterSettings cluster;
        public double[] rigPointCoord;
        /// <summary>
        /// An array, so one request carries several front hole indices.
        /// </summary>
        public ushort[] frontHoleInds;
        public PullupToGridAssembly assembly;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PinModeLoad pinLoadMode;
    }

    public class HardPinnedBoxesData
    {
        public SmartClusterSettings cluster;

        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.RigMode mode;
        public double[] rigPointCoord;
        public ushort frontHoleInd;
        public ushort rearHoleInd;
        public PullupToGridAssembly assembly;
        [JsonConverter(typeof(StringEnumConverter))]
        public MechanicalEngine.PinModeLoad pinLoadMode;
        /// <summary>
        /// A signed int, unlike the ushort hole indices.
        /// </summary>
        public int maxHardPinnedBoxes;
    }

}
