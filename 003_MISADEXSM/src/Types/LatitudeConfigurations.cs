/*
 * A named configuration made of compatibility lists, first and last flags per ClusterMode, an
 * orientation, composite presets and a list of items. PresetComposite pairs a preset name with
 * arrays of input and speaker preset names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MISADEX.SM.Types
{
    public class LatitudeConfigurations
    {
        public string name;
        public Compat[] compat_sys;
        public Compat[] compat_config;
        public Compat[] compat_bar;
        /// <summary>
        /// Both maps are null until assigned, because this class adds no default entries.
        /// </summary>
        public Dictionary<ClusterMode, bool> canBeFirst;
        public Dictionary<ClusterMode, bool> canBeLatest;
        public string orientation;
        public PresetComposite[] presetsComposite;

        public List<LatitudeConfigurationItem> items { get; set; }
    }

    public class PresetComposite
    {
        public string presetName;
        public string[] inputPreset;
        public string[] speakerPresets;
    }
}
