/*
 * Mechanical descriptions. MechanicalInfo holds physical sizes and coordinate points. Three
 * classes implement ILatitudeMechanicalInfo, for a bar, a system and a configuration, and each
 * constructor seeds canBeFirst and canBeLatest with Flown and Stack set to false. Each also
 * exposes get-only previous and next dictionaries from string to Compat: their contents can change
 * but the instances cannot be replaced. The remaining classes are plain records for configuration
 * entries with presets, gains and delays.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    /// <summary>
    /// Scalars are properties while the coordinate arrays are public fields. Code that reflects
    /// over properties alone will not see the arrays, although Json.NET writes both kinds by
    /// default.
    /// </summary>
    public class MechanicalInfo
    {
        public double weight { get; set; }
        public double width { get; set; }
        public double depth { get; set; }
        public double height { get; set; }
        public double[] centerOfGravity;
        public double[] pivotLower;
        public double[] pivotUpper;
        public double frontOverhang { get; set; }
        public double rigAddedWeight { get; set; }
        public bool pullupFeatured { get; set; }
        public double[] pullupRigCoord;
        public double[] frontTip;
        public double[] rearTip;
        public double[] ballastPos;
        public double holesNum { get; set; }
        public double ballastMaxWeight { get; set; }
    }

    public class LatitudeBarMechanicalInfo : ILatitudeMechanicalInfo
    {
        public LatitudeBarMechanicalInfo()
        {
            // Dictionary.Add throws on a duplicate key, so later code has to change these flags
            // through the indexer, for example canBeFirst[ClusterMode.Flown] = true, and not by
            // calling Add again.
            this.canBeFirst.Add(ClusterMode.Flown, false);
            this.canBeFirst.Add(ClusterMode.Stack, false);
            this.canBeLatest.Add(ClusterMode.Flown, false);
            this.canBeLatest.Add(ClusterMode.Stack, false);
        }

        public string name { get; set; }

        public bool ballastFeatured { get; set; }

        public double weight { get; set; }

        public PayloadCase[] payloadCases { get; set; }

        public double[] regulationPoints { get; set; }

        public double regulationWidth { get; set; }

        public double pivotWidth { get; set; }

        public MechanicalInfo mechanical { get; set; }

        /// <summary>
        /// Marked [Obsolete], so any use triggers a compiler warning. rigHoles holds the holes as
        /// RigHole objects.
        /// </summary>
        [Obsolete]
        public double[] rigHolesZ;

        [Obsolete]
        public double[] rigHolesY;

        /// <summary>
        /// Starts empty on each instance. The field can still be reassigned.
        /// </summary>
        public List<RigHole> rigHoles = new List<RigHole> { };

        /// <summary>
        /// Get-only and created once per instance. Callers add to this dictionary, keyed by string,
        /// and never replace it.
        /// </summary>
        public Dictionary<string, Compat> previous { get; } = new Dictionary<string, Compat>();

        public Dictionary<string, Compat> next { get; } = new Dictionary<string, Compat>();

        public Dictionary<ClusterMode, bool> canBeFirst { get; } = new Dictionary<ClusterMode, bool>();

        public Dictionary<ClusterMode, bool> canBeLatest { get; } = new Dictionary<ClusterMode, bool>();

        public Outline2D outline2D { get; set; }
    }

    public class LatitudeSysMechanicalInfo : ILatitudeMechanicalInfo
    {
        public LatitudeSysMechanicalInfo()
        {
            // Seeds the same four false flags as the bar class. The same rule applies: change them
            // through the indexer, not with Add.
            this.canBeFirst.Add(ClusterMode.Flown, false);
            this.canBeFirst.Add(ClusterMode.Stack, false);
            this.canBeLatest.Add(ClusterMode.Flown, false);
            this.canBeLatest.Add(ClusterMode.Stack, false);
        }

        public string name { get; set; }

        /// <summary>
        /// type, nominalDisplayAngle, globalPresets, inputPresets and externalSetsNum are public
        /// fields, while the other members are properties.
        /// </summary>
        public string type;

        public double payload { get; set; }

        public double[] regulationPoints { get; set; }

        public double regulationWidth { get; set; }

        public double pivotWidth { get; set; }

        public double[] pivotUpper { get; set; }

        public double[] pivotLower { get; set; }

        public double height { get; set; }

        public double width { get; set; }

        public double depth { get; set; }

        public double weight { get; set; }

        public double cabinetVerticalShrink { get; set; }

        public double cabinetHorizontalShrink { get; set; }

        public bool rotatingJunction { get; set; }

        public double rotatingJunctionLenght { get; set; }

        public double[] centerOfGravityCoordinate { get; set; }

        public double[] nominalDisplayAngle;

        public string[] globalPresets;

        public string[] inputPresets;

        public ushort externalSetsNum;

        public Dictionary<string, Compat> previous { get; } = new Dictionary<string, Compat>();

        public Dictionary<string, Compat> next { get; } = new Dictionary<string, Compat>();

        public Dictionary<ClusterMode, bool> canBeFirst { get; } = new Dictionary<ClusterMode, bool>();

        public Dictionary<ClusterMode, bool> canBeLatest { get; } = new Dictionary<ClusterMode, bool>();

        public Outline2D outline2D { get; set; }
    }

    public class LatitudeConfigurationInfo : ILatitudeMechanicalInfo
    {
        public LatitudeConfigurationInfo()
        {
            // Seeds the same four false flags and also starts items empty and presetsComposite
            // null.
            this.canBeFirst.Add(ClusterMode.Flown, false);
            this.canBeFirst.Add(ClusterMode.Stack, false);
            this.canBeLatest.Add(ClusterMode.Flown, false);
            this.canBeLatest.Add(ClusterMode.Stack, false);
            this.items = new List<LatitudeConfigurationItem> { };
            this.presetsComposite = null;
        }

        /// <summary>
        /// NullValueHandling.Ignore makes Json.NET leave orientation and presetsComposite out when
        /// they are null, so a new instance serializes without them until they are set.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string orientation;

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public PresetComposite[] presetsComposite;

        public string name { get; set; }

        public Dictionary<string, Compat> previous { get; } = new Dictionary<string, Compat>();

        public Dictionary<string, Compat> next { get; } = new Dictionary<string, Compat>();

        public Dictionary<ClusterMode, bool> canBeFirst { get; } = new Dictionary<ClusterMode, bool>();

        public Dictionary<ClusterMode, bool> canBeLatest { get; } = new Dictionary<ClusterMode, bool>();

        /// <summary>
        /// Settable, so it can be replaced with null after the constructor has created an empty
        /// list.
        /// </summary>
        public List<LatitudeConfigurationItem> items { get; set; }
    }

    public class LatitudeConfigurationSection
    {
        public string name { get; set; }
        public string type { get; set; }
        public List<LatitudeConfigurationSectionItem> items { get; set; }
    }

    public class LatitudeConfigurationSectionItem
    {
        /// <summary>
        /// Holds a list of SystemManagerController.SplayAngle next to a single splay value.
        /// </summary>
        public List<SystemManagerController.SplayAngle> splayAngles { get; set; }
        public double splay { get; set; }
        /// <summary>
        /// Presets are ints here, while SpeakerFrameSettings stores them as strings.
        /// </summary>
        public int generalPreset { get; set; }
        public int inputPreset { get; set; }
        public double ampliGain { get; set; }
        public double gain { get; set; }
        public double delay { get; set; }
    }

    public class LatitudeConfigurationItem
    {
        public string model { get; set; }
        /// <summary>
        /// splayIndex is stored as a double.
        /// </summary>
        public double splayIndex { get; set; }
        public int generalPreset { get; set; }
        public int inputPreset { get; set; }
        public double ampliGain { get; set; }
        public double gain { get; set; }
        public double delay { get; set; }
    }
}
