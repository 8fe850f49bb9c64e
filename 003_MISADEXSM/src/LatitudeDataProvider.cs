/*
 * Converts speaker-array settings into the mechanical and electronical structures the acoustic
 * engine uses, and keeps a cache of converted C_SYS data per model and resolution, plus native
 * arrays built from that cache. The two converters walk the element list several times. The first
 * walk sizes arrays from runs of same-model boxes and from bar entries; later walks fill 1-based
 * model, run-length, preset and splay indices. The resolution helpers collect the models a
 * configuration uses and parse each model from its stored JSON into SpeakerPack.sys on first use.
 * They convert it with AcousticEngine for the needed general presets and record the results in
 * SpeakerPack dictionaries. When anything was converted, they rebuild one C_SYS array in
 * boxesNames order and marshal it to native memory, storing the pointer for that resolution.
 */
using MISADEX.CR.CPL;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace MISADEX.SM
{
    /// <summary>
    /// Library interface
    /// </summary>
    public class LatitudeDataProvider
    {
        /// <summary>
        /// Shared NLog logger for every static member of the class; all of its uses here are
        /// Debug-level timing and size messages.
        /// </summary>
        protected static Logger Log { get; private set; }

        /// <summary>
        /// The static constructor runs once, before the class is first used, so Log is set before
        /// any helper writes to it; GetCurrentClassLogger names the logger after this class.
        /// </summary>
        static LatitudeDataProvider()
        {
            Log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// Hands the managed C_SYS array to CsysMarshaller, which builds a native emxArray, and
        /// returns its pointer. The resolution helpers store this pointer in
        /// csysArrayPtrOnResolution. The allocation stays until DeInitCsysArray is called with the
        /// same pointer.
        /// </summary>
        public static IntPtr InitCsysArray(C_SYS[] csys)
        {
            return CsysMarshaller.Alloc_emxArray_C_SYS(csys);//allocates memory
        }

        public static void ReleaseCsys(C_SYS csys)
        {
        }

        /// <summary>
        /// Releases a native array created by InitCsysArray through the same marshaller. After this
        /// call the pointer refers to released memory, so any stored copy of it, such as one in
        /// csysArrayPtrOnResolution, must no longer be used.
        /// </summary>
        public static void DeInitCsysArray(IntPtr emxArrayCsys_ptr)
        {
            CsysMarshaller.emxArray_C_SYS_release(emxArrayCsys_ptr);//Releases memory
        }

        /// <summary>
        /// Builds point-source mechanical and electronical settings from the element list. Each
        /// element's model must equal the name of an entry in bars or in boxes. A run of
        /// consecutive elements with the same box model shares one slot: box_inds holds the model's
        /// 1-based position in boxes and box_N the run length, and a bar entry opens a slot of its
        /// own. Per-element values go into parallel arrays with one entry per box element.
        /// </summary>
        public static Tuple<MechanicalPointSourceSettings, ElectronicalPointSourceSettings> PointSourceSettingsConverter(PointSourcesSettings settings, List<LatitudeBar> bars, List<LatitudeSysMechanicalInfo> boxes)
        {
            MechanicalPointSourceSettings mechSettings = new MechanicalPointSourceSettings();
            ElectronicalPointSourceSettings elecSettings = new ElectronicalPointSourceSettings();

            // main_ref_coord and each sys_pos row use six values, so a main reference of any other
            // length is refused before anything is filled.
            if (settings.mainRefCoordinate.Count() != 6)
            {
                throw new Exception("mainRefCoordinate has not 6 elements");
            }

            mechSettings.main_ref_coord = settings.mainRefCoordinate;

            // This first pass only sizes the arrays: nonCabCount counts box elements and
            // boxesCount counts run slots. A box whose model differs from the previous box model
            // adds a slot, but the very first box run does not; the increment after the loop
            // covers that run.
            int boxesCount = 0, nonCabCount = 0;
            var currentBoxName = string.Empty;
            int singleBarModeCount = 0;
            // Lookups take the first entry whose name equals the element model. An element that
            // matches neither list adds nothing here and makes the fill pass below throw.
            foreach (var el in settings.pointSourceArrayElements)
            {
                var bar = bars.FirstOrDefault(x => x.name == el.model);
                var box = boxes.FirstOrDefault(x => x.name == el.model);

                if (box != null)
                {
                    // The same model as the previous box, or the first box seen, only adds an
                    // element. In this method a bar does not reset currentBoxName, so a box after
                    // a bar is compared with the box before the bar.
                    if (currentBoxName == box.name || currentBoxName == string.Empty)
                    {
                        nonCabCount++;
                        currentBoxName = box.name;
                    }
                    else
                    {
                        nonCabCount++;
                        boxesCount++;
                        currentBoxName = box.name;
                    }
                }

                // Each bar entry reserves a slot, because the fill pass moves to a new slot for
                // every bar.
                if (bar != null)
                {
                    boxesCount++;
                }
            }

            // This adds the slot for the first box run, which the counting loop does not count.
            // For models A, A, B the loop gives 1, and the total becomes 2.
            if (singleBarModeCount == 0)
            {
                boxesCount++;
            }

            // Every slot starts with model index 1, so a slot that the fill pass never writes
            // still holds a 1-based index before the copy-forward step at the end.
            mechSettings.box_inds = new ushort[boxesCount];

            for (int i = 0; i < boxesCount; i++)
            {
                mechSettings.box_inds[i] = 1;
            }

            // Positions are copied from the box entries in list order, skipping bar entries.
            mechSettings.sys_pos = new double[nonCabCount, 6];

            int posRow = 0;
            foreach (var posEl in settings.pointSourceArrayElements)
            {
                // Elements whose model is not a box are skipped, so posRow counts the same
                // elements as nonCabCount and ends at the row count of sys_pos.
                if (boxes.FirstOrDefault(x => x.name == posEl.model) == null)
                {
                    continue;
                }

                // Only the first six values of each element's sysPos are copied, one row per box
                // element in list order.
                for (int j = 0; j < 6; j++)
                {
                    mechSettings.sys_pos[posRow, j] = posEl.sysPos[j];
                }
                posRow++;
            }

            // box_N starts at zero in every slot. The fill pass sets the run lengths, and the
            // final loop treats a slot still at zero as one that no box run used.
            mechSettings.box_N = new ushort[boxesCount];

            // For point sources, input gain, delay and both filter indices are fixed at zero. The
            // line-array converter instead takes input gain and delay from its settings.
            elecSettings.inp_gain_dB = 0;
            elecSettings.inp_delay = 0;
            elecSettings.inp_filter_ind = 0;
            // These arrays are parallel and indexed by box element, from 0 to nonCabCount - 1, in
            // the same order as the sys_pos rows.
            elecSettings.Gpreset_inds = new ushort[nonCabCount];
            elecSettings.Ipreset_inds = new ushort[nonCabCount];
            elecSettings.multi_filter_ind = 0;
            elecSettings.ampli_chann_inds = new ushort[nonCabCount];
            elecSettings.ampli_gains_dB = new double[nonCabCount];
            elecSettings.sys_gains_dB = new double[nonCabCount];
            elecSettings.sys_delays = new double[nonCabCount];
            // Only the presence of a user filter object is recorded as a flag; the filter itself
            // is not copied into these settings.
            elecSettings.elements_filter_YN = settings.UserFilter != null;
            currentBoxName = string.Empty;

            // State for the fill pass. currentBoxIndex is the slot being filled and starts at -1,
            // so the first bar or run moves it to 0. currentProcessedBox is the model of the run
            // in progress. barSet marks a slot just opened by a bar, which the next box run reuses
            // instead of opening its own.
            Int32 sourcesCount = 0, arrayElementsCount = 0;
            int currentBoxIndex = -1;
            var currentProcessedBox = string.Empty;
            bool barSet = false;
            foreach (var el in settings.pointSourceArrayElements)
            {
                var bar = bars.FirstOrDefault(x => x.name == el.model);
                var box = boxes.FirstOrDefault(x => x.name == el.model);

                // A bar takes a new slot and clears currentProcessedBox. The next box therefore
                // always starts a fresh run in that same slot, even if it repeats the model used
                // before the bar.
                if (bar != null)
                {
                    currentBoxIndex++;
                    barSet = true;
                    currentProcessedBox = string.Empty;
                }
                else if (box != null)
                {
                    // boxInd is the zero-based position of the matched entry in boxes. It is
                    // stored plus one, so box_inds is 1-based.
                    var boxInd = boxes.IndexOf(box);

                    // A model change starts a run with length 1, in a new slot unless a bar has
                    // just opened one. A repeated model only lengthens the current run. For A, A,
                    // B this gives box_N = [2, 1] and box_inds = [a, b], where a and b are the
                    // models' 1-based positions in boxes.
                    if (currentProcessedBox != box.name)
                    {
                        if (!barSet)
                        {
                            currentBoxIndex++;
                        }
                        mechSettings.box_inds[currentBoxIndex] = (ushort)(boxInd + 1);
                        mechSettings.box_N[currentBoxIndex] = 1;
                    }
                    else
                    {
                        mechSettings.box_N[currentBoxIndex]++;
                    }

                    // The chosen presets are looked up by equality in this box model's own preset
                    // lists. Array.IndexOf returns -1 for a missing name, and that is rejected. A
                    // found index is stored plus one, so the model's first preset becomes 1.
                    var genPresetIndex = Array.IndexOf(box.globalPresets, el.generalPreset);

                    if (genPresetIndex <= -1)
                    {
                        throw new Exception("Selected general preset is not available.");
                    }

                    var inputPresetIndex = Array.IndexOf(box.inputPresets, el.inputPreset);

                    if (inputPresetIndex <= -1)
                    {
                        throw new Exception("Selected input preset is not available.");
                    }

                    // arrayElementsCount counts only box elements. When bars are present, these
                    // arrays therefore line up with the sys_pos rows, not with positions in the
                    // element list.
                    elecSettings.Gpreset_inds[arrayElementsCount] = (ushort)(genPresetIndex + 1);

                    elecSettings.Ipreset_inds[arrayElementsCount] = (ushort)(inputPresetIndex + 1);
                    elecSettings.ampli_gains_dB[arrayElementsCount] = el.ampliGain;
                    elecSettings.sys_gains_dB[arrayElementsCount] = el.gain;
                    elecSettings.sys_delays[arrayElementsCount] = el.systemDelay;
                    // invert_polarity_YN is a single flag, so after the loop it holds the value of
                    // the last box element.
                    elecSettings.invert_polarity_YN = el.invertPolarity;
                    elecSettings.ampli_chann_inds[arrayElementsCount] = el.channelInd;
                    // Clearing barSet means a later model change opens a new slot unless another
                    // bar comes first.
                    barSet = false;
                    currentProcessedBox = box.name;
                    arrayElementsCount++;
                }
                else
                {
                    // An element whose model is in neither list stops the conversion with an
                    // exception, and no partly built settings are returned.
                    throw new Exception("System or bar is not supported.");
                }

                sourcesCount++;
            }

            // Any slot after the first whose run length is still zero takes the model index of the
            // slot before it. For example, A followed by a bar gives two slots; the bar's slot
            // gets no box, so box_inds[1] becomes box_inds[0]. Slot 0 with no run keeps the
            // placeholder 1.
            for (int i = 0; i < boxesCount; i++)
            {
                if (mechSettings.box_N[i] == 0 && i > 0)
                {
                    mechSettings.box_inds[i] = mechSettings.box_inds[i - 1];
                }
            }

            return Tuple.Create(mechSettings, elecSettings);
        }

        /// <summary>
        /// Line-array counterpart of PointSourceSettingsConverter, with the same slot scheme for
        /// box runs. It also records, per slot, the bar model's 1-based position in bar_inds, or 0
        /// when no bar opened the slot. For every element, bars included, it records the allowed
        /// splay list and the 1-based position of the chosen angle in it. Gel_N is the total
        /// element count, bars included.
        /// </summary>
        public static Tuple<MechanicalArraySettings, ElectronicalArraySettings> SettingsConverter(SmartClusterSettings settings, List<LatitudeBar> bars, List<LatitudeSysMechanicalInfo> boxes)
        {
            MechanicalArraySettings mechSettings = new MechanicalArraySettings();
            ElectronicalArraySettings elecSettings = new ElectronicalArraySettings();

            // The main bar coordinate must have six values. Its fifth value, at index 4, is also
            // copied separately as main_bar_angle.
            if (settings.mainBarCoordinate.Count() != 6)
            {
                throw new Exception("mainBarCoordinate has not 6 elements");
            }

            // The mode is stored as its byte value in flown_stack.
            mechSettings.flown_stack = (byte)settings.mode;
            mechSettings.Gel_N = (ushort)settings.lineArrayElements.Count;
            mechSettings.main_bar_angle = settings.mainBarCoordinate[4];
            mechSettings.main_bar_coord = settings.mainBarCoordinate;

            int boxesCount = 0, nonCabCount = 0;
            var currentBoxName = string.Empty;
            int singleBarModeCount = 0;
            // Counts how many elements are bars; a non-zero count disables the extra slot reserved
            // below unless the first element is a box.
            foreach (var bar1 in bars)
            {
                // An element counts once for each bar entry whose name it matches. Only whether
                // the total is zero matters below.
                foreach (var el1 in settings.lineArrayElements)
                {
                    if (el1.model == bar1.name)
                    {
                        singleBarModeCount++;
                    }
                }
            }

            // The counting is the same as in the point-source converter, except that here a bar
            // resets currentBoxName. The first box after a bar therefore never adds a slot,
            // because the bar already reserved one.
            foreach (var el in settings.lineArrayElements)
            {
                var bar = bars.FirstOrDefault(x => x.name == el.model);
                var box = boxes.FirstOrDefault(x => x.name == el.model);

                if (box != null)
                {
                    if (currentBoxName == box.name || currentBoxName == string.Empty)
                    {
                        nonCabCount++;
                        currentBoxName = box.name;
                    }
                    else
                    {
                        nonCabCount++;
                        boxesCount++;
                        currentBoxName = box.name;
                    }
                }

                if (bar != null)
                {
                    boxesCount++;
                    currentBoxName = string.Empty;
                }
            }

            // When no element is a bar, or the first element is a box, one extra slot is reserved
            // so the first box run, which does not bump boxesCount, still has an index; for A,A,B
            // with no bars boxesCount becomes 1 + 1 = 2.
            if (singleBarModeCount == 0 || bars.FirstOrDefault(x => x.name == settings.lineArrayElements.First().model) == null)
            {
                boxesCount++;
            }

            // bar_inds and box_inds share slot numbers: slot k pairs an optional bar with the box
            // run that follows it.
            mechSettings.bar_inds = new ushort[boxesCount];
            mechSettings.box_inds = new ushort[boxesCount];

            for (int i = 0; i < boxesCount; i++)
            {
                mechSettings.box_inds[i] = 1;
            }

            mechSettings.box_N = new ushort[boxesCount];
            // The splay arrays have one entry per element, because bars and boxes alike carry
            // their own allowed splay list and chosen angle.
            mechSettings.allowed_splay = new AllowedSplay[settings.lineArrayElements.Count];
            mechSettings.splay_inds = new ushort[settings.lineArrayElements.Count];
            // General preset indices are written into both the mechanical and the electronical
            // settings, one per box element, in the same order.
            mechSettings.Gpreset_inds = new ushort[nonCabCount];

            // Unlike the point-source path, input gain and delay come from the cluster settings;
            // the input and multi filter indices stay zero.
            elecSettings.inp_gain_dB = settings.inputGain;
            elecSettings.inp_delay = settings.inputDelay;
            elecSettings.inp_filter_ind = 0;
            elecSettings.Gpreset_inds = new ushort[nonCabCount];
            elecSettings.Ipreset_inds = new ushort[nonCabCount];
            elecSettings.multi_filter_ind = 0;
            elecSettings.ampli_chann_inds = new ushort[nonCabCount];
            elecSettings.ampli_gains_dB = new double[nonCabCount];
            elecSettings.sys_gains_dB = new double[nonCabCount];
            elecSettings.sys_delays = new double[nonCabCount];
            elecSettings.elements_filter_YN = settings.UserFilter != null;
            currentBoxName = string.Empty;

            // acousticCenterCount advances for every element and indexes the splay arrays.
            // arrayElementsCount advances only for boxes and indexes the preset, gain, delay and
            // channel arrays. currentBarIndex is the current slot and starts at -1.
            Int32 acousticCenterCount = 0, arrayElementsCount = 0;
            int currentBarIndex = -1;
            var currentProcessedBox = string.Empty;
            bool barSet = false;
            foreach (var el in settings.lineArrayElements)
            {
                var bar = bars.FirstOrDefault(x => x.name == el.model);
                var box = boxes.FirstOrDefault(x => x.name == el.model);

                // A bar takes the next slot and stores its 1-based position in bars. barSet lets
                // the box run that follows share this slot.
                if (bar != null)
                {
                    currentBarIndex++;
                    var barInd = bars.IndexOf(bar);
                    mechSettings.bar_inds[currentBarIndex] = (ushort)(barInd + 1);
                    barSet = true;
                    currentProcessedBox = string.Empty;
                }
                else if (box != null)
                {
                    var boxInd = boxes.IndexOf(box);

                    if (currentProcessedBox != box.name)
                    {
                        // A box run with no bar just before it opens its own slot and writes 0
                        // into bar_inds to mark the missing bar. For Bar, A, A, B this gives
                        // bar_inds = [k, 0], box_inds = [a, b] and box_N = [2, 1], where k is the
                        // bar's 1-based position.
                        if (!barSet)
                        {
                            currentBarIndex++;
                            mechSettings.bar_inds[currentBarIndex] = 0;
                        }
                        mechSettings.box_inds[currentBarIndex] = (ushort)(boxInd + 1);
                        mechSettings.box_N[currentBarIndex] = 1;
                    }
                    else
                    {
                        mechSettings.box_N[currentBarIndex]++;
                    }

                    var genPresetIndex = Array.IndexOf(box.globalPresets, el.generalPreset);

                    if (genPresetIndex <= -1)
                    {
                        throw new Exception("Selected general preset is not available.");
                    }

                    var inputPresetIndex = Array.IndexOf(box.inputPresets, el.inputPreset);

                    if (inputPresetIndex <= -1)
                    {
                        throw new Exception("Selected input preset is not available.");
                    }

                    // The general preset index is checked above and stored plus one. The input
                    // preset index likewise goes only into the electronical settings.
                    mechSettings.Gpreset_inds[arrayElementsCount] = (ushort)(genPresetIndex + 1);

                    elecSettings.Gpreset_inds[arrayElementsCount] = (ushort)(genPresetIndex + 1);
                    elecSettings.Ipreset_inds[arrayElementsCount] = (ushort)(inputPresetIndex + 1);
                    elecSettings.ampli_gains_dB[arrayElementsCount] = el.ampliGain;
                    elecSettings.sys_gains_dB[arrayElementsCount] = el.gain;
                    elecSettings.sys_delays[arrayElementsCount] = el.systemDelay;
                    elecSettings.ampli_chann_inds[arrayElementsCount] = el.channelInd;
                    barSet = false;
                    currentProcessedBox = box.name;
                    arrayElementsCount++;
                }
                else
                {
                    throw new Exception("System or bar is not supported.");
                }

                // Each element gets its own AllowedSplay holding the element's allowedSplay array.
                // The chosen splayAngle is found with Array.IndexOf's equality test, and a missing
                // angle stops the conversion. A found index is stored plus one, so the first
                // allowed angle becomes 1.
                mechSettings.allowed_splay[acousticCenterCount] = new AllowedSplay();
                mechSettings.allowed_splay[acousticCenterCount].values = el.allowedSplay;
                var splayIndex = Array.IndexOf(mechSettings.allowed_splay[acousticCenterCount].values, el.splayAngle);

                if (splayIndex <= -1)
                {
                    throw new Exception("Selected Splay angle is not available.");
                }

                mechSettings.splay_inds[acousticCenterCount] = (ushort)(splayIndex + 1);

                acousticCenterCount++;
            }

            // As in the point-source converter, a later slot with no box run, such as one opened
            // by a trailing bar, copies the previous slot's box model index. bar_inds keeps what
            // the fill pass wrote.
            for (int i = 0; i < boxesCount; i++)
            {
                if (mechSettings.box_N[i] == 0 && i > 0)
                {
                    mechSettings.box_inds[i] = mechSettings.box_inds[i - 1];
                }
            }

            return Tuple.Create(mechSettings, elecSettings);
        }

        /// <summary>
        /// Makes sure every model used by the subwoofer configuration, or by the line array when
        /// subwSettings is null, has converted C_SYS data at the given resolution for the general
        /// presets it needs. If anything was converted, it then rebuilds that resolution's native
        /// array. Subwoofer settings take precedence when both are given, and with both null
        /// nothing happens. Results go into pack: csysOnResolution per model and resolution,
        /// gPresetForElement per model, preset markers in systemsPresetsResolutionsConverted, and
        /// native pointers in csysArrayPtrOnResolution.
        /// </summary>
        public static void CsysResolutionHelper(SmartClusterSettings settings, SubWClusterSettings subwSettings, SpeakerPack pack, int resolution)
        {
            bool updatedFlag = false;
            List<string> elementsForConversion = new List<string>();
            bool isLineArray = false;
            if (subwSettings != null)
            {
                var sets = subwSettings.MechSet.mech_subwconf_set;
                foreach (var set in sets)
                {
                    // sub_ind values are 1-based positions in pack.systems, hence index - 1. A
                    // model used by several stacks or configurations is listed only once.
                    var indices = set.mech_subwstack_set1.sub_ind;
                    foreach (var index in indices)
                    {
                        var elementName = pack.systems[index - 1];
                        if (!elementsForConversion.Contains(elementName))
                        {
                            elementsForConversion.Add(elementName);
                        }
                    }

                    indices = set.mech_subwstack_set2.sub_ind;
                    foreach (var index in indices)
                    {
                        var elementName = pack.systems[index - 1];
                        if (!elementsForConversion.Contains(elementName))
                        {
                            elementsForConversion.Add(elementName);
                        }
                    }
                }
            }
            else if (settings != null)
            {
                // Only models present in pack.systems are taken, each once, in order of first
                // appearance. isLineArray then selects the line-array way of deriving presets
                // below.
                elementsForConversion.AddRange(settings.lineArrayElements.Where(x => pack.systems.Contains(x.model)).Select(x => x.model).Distinct());//processing with each speaker
                isLineArray = true;
            }

            foreach (var elementName in elementsForConversion)
            {
                #region
                // Keys in systemsPresetsResolutionsConverted join the model name, the resolution
                // and a 1-based preset index with underscores; model M at resolution 3 with preset
                // 2 gives M_3_2.
                string resolutionKey = elementName + "_" + resolution.ToString() + "_";

                if (pack.systems.Contains(elementName))
                {
                    #region
                    // A model already in csysOnResolution has been parsed and converted before, so
                    // its system is found in pack.sys by name instead of being parsed again.
                    if (pack.csysOnResolution.ContainsKey(elementName))
                    {
                        var systemToConvert = pack.sys.FirstOrDefault(x => x != null && x.name == elementName);

                        List<ushort> gPresets = null;
                        if (isLineArray)
                        {
                            // Line-array presets are the 1-based positions in Gpreset_name of the
                            // general presets chosen by this model's elements. A name not in
                            // Gpreset_name gives IndexOf -1 and so becomes 0.
                            gPresets = new List<ushort>(
                                settings.lineArrayElements.Where(lineArrayElement => lineArrayElement.model == elementName)
                                .Select(lineArrayElement => lineArrayElement.generalPreset)
                                .Select(genPreset => systemToConvert.Gpreset_name.ToList().IndexOf(genPreset))
                                .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));
                        }
                        else
                        {
                            // For subwoofers, preset indices come from both stacks of every
                            // configuration together and are not filtered by model, so every
                            // subwoofer model is converted with the same preset set.
                            gPresets = new List<ushort>(
                                subwSettings.ElSet.elec_subwconf_set
                                .SelectMany(subconfSet => subconfSet.elec_subwstack_set1.Gpreset_inds.Union(subconfSet.elec_subwstack_set2.Gpreset_inds)));
                        }
                        // Sorting and removing duplicates makes the list independent of element
                        // order; presets 3, 1, 3 become 1, 3, which keeps the marker keys and the
                        // conversion input stable.
                        gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                        if (!pack.csysOnResolution[elementName].ContainsKey(resolution))//no csys with needed resolution
                        {
                            //Add new resolution
                            Stopwatch sw = Stopwatch.StartNew();
                            // With no data at this resolution, ConvertMultiBallonPreliminary first
                            // builds a C_SYS from the system for these presets, and
                            // ConvertMultiBallon then completes it from that result. Both calls
                            // receive the same preset array.
                            var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                            var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                            // gPresetForElement holds one list per model, shared by all
                            // resolutions, and is overwritten here with the presets just
                            // converted.
                            pack.gPresetForElement[systemToConvert.name] = gPresets;
                            sw.Stop();
                            Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                            pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                            updatedFlag = true;

                            // Each preset converted at this resolution is marked, so a later call
                            // that asks only for these presets skips the model.
                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                                }
                            }
                        }
                        else//if csys with needed resolution exists
                        {
                            //Add new preset to existing resolution
                            bool allGPresetsConverted = true;
                            // The cached data is reused only if every requested preset already has
                            // a marker for this resolution. A single missing key leads to a
                            // reconversion.
                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    allGPresetsConverted = false;
                                }
                            }

                            if (allGPresetsConverted)
                            {
                                continue;//process next element
                            }

                            var cSys = pack.csysOnResolution[elementName][resolution];

                            // The request is merged with the model's previously recorded presets,
                            // then sorted and deduplicated, so the reconversion keeps older
                            // presets available; recorded 1, 3 plus a request for 2 gives 1, 2, 3.
                            gPresets.AddRange(pack.gPresetForElement[systemToConvert.name]);
                            gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                            // The reconversion starts from the stored C_SYS at this resolution,
                            // without the preliminary step, and its result replaces the stored
                            // one.
                            var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSys, resolution, gPresets.ToArray());
                            pack.csysOnResolution[elementName][resolution] = convertedElement;

                            pack.gPresetForElement[systemToConvert.name] = gPresets;
                            updatedFlag = true;

                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                                }
                            }
                        }
                    }
                    else //Add new resolution for new element
                    {
                        // A model not yet in csysOnResolution: its system sits in pack.sys at the
                        // same position as its name in pack.systems, and a null entry there means
                        // it has not been parsed yet.
                        List<ushort> gPresets = null;
                        var index = pack.systems.IndexOf(elementName);
                        var systemToConvert = pack.sys[index];

                        if (systemToConvert == null)
                        {
                            #region
                            Stopwatch parseWatch = Stopwatch.StartNew();

                            var speaker = pack.jsons[elementName];
                            string speakerJson = string.Empty, speakerJson64 = string.Empty;
                            // The stored record is read as bytes under the key named by
                            // DalResourceDataTypes.speakers; the as cast yields null if the value
                            // is not a byte array.
                            var speakerJsonB64 = (speaker[DalResourceDataTypes.speakers.ToString()]) as byte[];
                            Log.Debug("encoded speaker json @ {0} ms", parseWatch.ElapsedMilliseconds);

                            // The record's UTF-8 text is split on double quotes, and the eighth
                            // piece is taken as base64, decoded and deserialized with
                            // Newtonsoft.Json into a LatitudeSystem. Text with fewer than eight
                            // pieces throws here.
                            speakerJson64 = System.Text.Encoding.UTF8.GetString(speakerJsonB64).Split('"')[7];
                            Log.Debug("matching regexp @ {0} ms", parseWatch.ElapsedMilliseconds);
                            var speakerJsonBytes = Convert.FromBase64String(speakerJson64);
                            Log.Debug("base64 @ {0} ms", parseWatch.ElapsedMilliseconds);
                            var deserializedSpeaker = Newtonsoft.Json.JsonConvert
                                .DeserializeObject<Types.LatitudeSystem>(System.Text.Encoding.UTF8.GetString(speakerJsonBytes));

                            // These counts add up the lengths of the source, balloon and filter
                            // data arrays and are multiplied by sizeof(double), which is 8 bytes.
                            // They are used only in the debug log lines below.
                            var sourcesSize = deserializedSpeaker.source.Sum(source => source.ball.Select(bal => bal.on_axis_LFR.data.Length).Sum() + source.ball.Select(bal => bal.DLFRs.data.Length).Sum() + source.sensLFR_bandlim.data.Length);
                            var inputFiltersSize = deserializedSpeaker.Iinp_fil.Select(filter => filter.LFR.data.Length).Sum();
                            var presetFiltersSize = 0;
                            foreach (var filter in deserializedSpeaker.Gsou_fil)
                            {
                                presetFiltersSize += filter.band_lim_LFR.data.Length;
                            }

                            Log.Debug(string.Format(" source estimated size : {0} bytes", sourcesSize * sizeof(double)));
                            Log.Debug(string.Format(" input filter estimated size : {0} bytes", inputFiltersSize * sizeof(double)));
                            Log.Debug(string.Format(" general filter estimated size : {0} bytes", presetFiltersSize * sizeof(double)));
                            Log.Debug(string.Format(" Total estimated size : {0} bytes", presetFiltersSize * sizeof(double) + sourcesSize * sizeof(double) + inputFiltersSize * sizeof(double)));

                            // In each balloon of each source, every row of ang gets 180 in its
                            // last column before the system is stored or converted.
                            foreach (var source in deserializedSpeaker.source)
                            {
                                foreach (var ballon in source.ball)
                                {
                                    for (int i = 0; i < ballon.ang.GetLength(0); i++)
                                    {
                                        ballon.ang[i, ballon.ang.GetLength(1) - 1] = 180;
                                    }
                                }
                            }

                            parseWatch.Stop();

                            // The parsed system fills the null slot, and the stored record is
                            // removed. Later calls therefore find the model in pack.sys and do not
                            // parse it again.
                            pack.sys[index] = deserializedSpeaker;
                            systemToConvert = deserializedSpeaker;
                            pack.jsons.Remove(elementName);
                            Log.Debug("Full speaker {0} parsed in {1} ms", systemToConvert.name, parseWatch.ElapsedMilliseconds);
                            #endregion
                        }

                        // The presets are derived the same way as for a cached model. They are
                        // worked out only here, because they need the parsed system's
                        // Gpreset_name.
                        if (isLineArray)
                        {
                            gPresets = new List<ushort>(settings.lineArrayElements.Where(lineArrayElement => lineArrayElement.model == elementName)
                            .Select(lineArrayElement => lineArrayElement.generalPreset)
                            .Select(genPreset => systemToConvert.Gpreset_name.ToList().IndexOf(genPreset))
                            .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));
                        }
                        else
                        {
                            gPresets = new List<ushort>(
                                subwSettings.ElSet.elec_subwconf_set
                                .SelectMany(subconfSet => subconfSet.elec_subwstack_set1.Gpreset_inds.Union(subconfSet.elec_subwstack_set2.Gpreset_inds)));
                        }

                        gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                        // Zero entries in Gdir_preset are replaced by 1 before conversion. This
                        // changes the object held in pack.sys, so later conversions of the model
                        // see the replaced values too.
                        for (int i = 0; i < systemToConvert.Gdir_preset.GetLength(0); i++)
                        {
                            for (int j = 0; j < systemToConvert.Gdir_preset.GetLength(1); j++)
                            {
                                if (systemToConvert.Gdir_preset[i, j] == 0)
                                {
                                    systemToConvert.Gdir_preset[i, j] = 1;
                                }
                            }
                        }

                        Stopwatch sw = Stopwatch.StartNew();
                        // The two-step conversion is the same as for a cached model that lacks
                        // this resolution.
                        var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                        var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                        sw.Stop();
                        Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                        // TryAdd creates the model's resolution dictionary only if it is absent.
                        // The resolution is then added, and gPresetForElement gets this model's
                        // first preset list.
                        pack.csysOnResolution.TryAdd(elementName, new Dictionary<int, C_SYS>());
                        pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                        pack.gPresetForElement.Add(systemToConvert.name, gPresets);
                        updatedFlag = true;

                        foreach (var gPreset in gPresets)
                        {
                            string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                            if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                            {
                                pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }

            // The native array is rebuilt only when this call converted something, and it has one
            // entry per item in pack.boxes.
            if (updatedFlag)
            {
                // Every slot starts as an empty C_SYS, so a model with no data at this resolution
                // still takes up its position in the marshalled array.
                C_SYS[] temp = new C_SYS[pack.boxes.Count];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = new C_SYS();
                }

                Stopwatch sw = Stopwatch.StartNew();
                foreach (var pair in pack.csysOnResolution)
                {
                    // A model's slot is the position of its name among the pack.boxesNames keys.
                    // Only data at the requested resolution is placed; the model's other
                    // resolutions are left out.
                    var index = pack.boxesNames.Keys.ToList().IndexOf(pair.Key);
                    if (pair.Value.ContainsKey(resolution))
                    {
                        temp[index] = pair.Value[resolution];
                    }
                }

                // Marshalling runs after all slots are filled. The new pointer then takes the
                // place of any earlier pointer for this resolution in csysArrayPtrOnResolution.
                var newCsysArray = InitCsysArray(temp);

                if (pack.csysArrayPtrOnResolution.ContainsKey(resolution))
                {
                    pack.csysArrayPtrOnResolution[resolution] = newCsysArray;
                }
                else
                {
                    pack.csysArrayPtrOnResolution.TryAdd(resolution, newCsysArray);
                }
                sw.Stop();
                Log.Debug("array @ {0} initialized in {1} ms", resolution, sw.ElapsedMilliseconds);
                updatedFlag = false;
            }
        }

        /// <summary>
        /// Point-source version of the settings-driven helper. Models come only from the
        /// point-source elements, and presets only from the general presets those elements choose.
        /// Caching, lazy parsing, marker keys and the array rebuild follow the same steps as in the
        /// line-array helper. With null settings no model is listed and pack stays unchanged.
        /// </summary>
        public static void CsysResolutionHelperPointSource(PointSourcesSettings settings, SpeakerPack pack, int resolution)
        {
            bool updatedFlag = false;
            List<string> elementsForConversion = new List<string>();
            bool isLineArray = false;
            // isLineArray is set whenever settings is given, and that is the only case in which
            // any model is listed. gPresets is therefore always built before it is used below.
            if (settings != null)
            {
                elementsForConversion.AddRange(settings.pointSourceArrayElements.Where(x => pack.systems.Contains(x.model)).Select(x => x.model).Distinct());//processing with each speaker
                isLineArray = true;
            }

            foreach (var elementName in elementsForConversion)
            {
                #region
                string resolutionKey = elementName + "_" + resolution.ToString() + "_";

                if (pack.systems.Contains(elementName))
                {
                    #region
                    if (pack.csysOnResolution.ContainsKey(elementName))
                    {
                        var systemToConvert = pack.sys.FirstOrDefault(x => x != null && x.name == elementName);

                        List<ushort> gPresets = null;
                        // Presets are the 1-based Gpreset_name positions of the general presets
                        // chosen by this model's elements; an unknown name yields 0, and the
                        // sorted, deduplicated list drives the conversion.
                        if (isLineArray)
                        {
                            gPresets = new List<ushort>(
                                settings.pointSourceArrayElements.Where(lineArrayElement => lineArrayElement.model == elementName)
                                .Select(lineArrayElement => lineArrayElement.generalPreset)
                                .Select(genPreset => systemToConvert.Gpreset_name.ToList().IndexOf(genPreset))
                                .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));
                        }
                        gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                        // With no data at this resolution, the model is converted in the two
                        // steps, its preset list is replaced, and each preset gets its marker.
                        if (!pack.csysOnResolution[elementName].ContainsKey(resolution))//no csys with needed resolution
                        {
                            //Add new resolution
                            Stopwatch sw = Stopwatch.StartNew();
                            var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                            var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                            pack.gPresetForElement[systemToConvert.name] = gPresets;
                            sw.Stop();
                            Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                            pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                            updatedFlag = true;

                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                                }
                            }
                        }
                        else//if csys with needed resolution exists
                        {
                            //Add new preset to existing resolution
                            bool allGPresetsConverted = true;
                            // As in the line-array helper, the cached data is reused only when
                            // every requested preset has a marker for this resolution and model.
                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    allGPresetsConverted = false;
                                }
                            }

                            if (allGPresetsConverted)
                            {
                                continue;//process next element
                            }

                            var cSys = pack.csysOnResolution[elementName][resolution];

                            // The request is merged with the model's recorded presets before
                            // reconverting from the stored C_SYS, so presets converted earlier
                            // stay available.
                            gPresets.AddRange(pack.gPresetForElement[systemToConvert.name]);
                            gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                            var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSys, resolution, gPresets.ToArray());
                            pack.csysOnResolution[elementName][resolution] = convertedElement;

                            pack.gPresetForElement[systemToConvert.name] = gPresets;
                            updatedFlag = true;

                            foreach (var gPreset in gPresets)
                            {
                                string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                                if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                                {
                                    pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                                }
                            }
                        }
                    }
                    else //Add new resolution for new element
                    {
                        List<ushort> gPresets = null;
                        var index = pack.systems.IndexOf(elementName);
                        var systemToConvert = pack.sys[index];

                        // A null pack.sys entry means the model's record has not been parsed yet.
                        // It is decoded here exactly as in the line-array helper and then removed
                        // from pack.jsons.
                        if (systemToConvert == null)
                        {
                            #region
                            Stopwatch parseWatch = Stopwatch.StartNew();

                            var speaker = pack.jsons[elementName];
                            string speakerJson = string.Empty, speakerJson64 = string.Empty;
                            var speakerJsonB64 = (speaker[DalResourceDataTypes.speakers.ToString()]) as byte[];
                            Log.Debug("encoded speaker json @ {0} ms", parseWatch.ElapsedMilliseconds);

                            speakerJson64 = System.Text.Encoding.UTF8.GetString(speakerJsonB64).Split('"')[7];
                            Log.Debug("matching regexp @ {0} ms", parseWatch.ElapsedMilliseconds);
                            var speakerJsonBytes = Convert.FromBase64String(speakerJson64);
                            Log.Debug("base64 @ {0} ms", parseWatch.ElapsedMilliseconds);
                            var deserializedSpeaker = Newtonsoft.Json.JsonConvert
                                .DeserializeObject<Types.LatitudeSystem>(System.Text.Encoding.UTF8.GetString(speakerJsonBytes));

                            var sourcesSize = deserializedSpeaker.source.Sum(source => source.ball.Select(bal => bal.on_axis_LFR.data.Length).Sum() + source.ball.Select(bal => bal.DLFRs.data.Length).Sum() + source.sensLFR_bandlim.data.Length);
                            var inputFiltersSize = deserializedSpeaker.Iinp_fil.Select(filter => filter.LFR.data.Length).Sum();
                            var presetFiltersSize = 0;
                            foreach (var filter in deserializedSpeaker.Gsou_fil)
                            {
                                presetFiltersSize += filter.band_lim_LFR.data.Length;
                            }

                            Log.Debug(string.Format(" source estimated size : {0} bytes", sourcesSize * sizeof(double)));
                            Log.Debug(string.Format(" input filter estimated size : {0} bytes", inputFiltersSize * sizeof(double)));
                            Log.Debug(string.Format(" general filter estimated size : {0} bytes", presetFiltersSize * sizeof(double)));
                            Log.Debug(string.Format(" Total estimated size : {0} bytes", presetFiltersSize * sizeof(double) + sourcesSize * sizeof(double) + inputFiltersSize * sizeof(double)));

                            foreach (var source in deserializedSpeaker.source)
                            {
                                foreach (var ballon in source.ball)
                                {
                                    for (int i = 0; i < ballon.ang.GetLength(0); i++)
                                    {
                                        ballon.ang[i, ballon.ang.GetLength(1) - 1] = 180;
                                    }
                                }
                            }

                            parseWatch.Stop();

                            pack.sys[index] = deserializedSpeaker;
                            systemToConvert = deserializedSpeaker;
                            pack.jsons.Remove(elementName);
                            Log.Debug("Full speaker {0} parsed in {1} ms", systemToConvert.name, parseWatch.ElapsedMilliseconds);
                            #endregion
                        }

                        // Presets are derived after parsing, because they need the system's
                        // Gpreset_name list.
                        if (isLineArray)
                        {
                            gPresets = new List<ushort>(settings.pointSourceArrayElements.Where(lineArrayElement => lineArrayElement.model == elementName)
                            .Select(lineArrayElement => lineArrayElement.generalPreset)
                            .Select(genPreset => systemToConvert.Gpreset_name.ToList().IndexOf(genPreset))
                            .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));
                        }

                        gPresets = new List<ushort>(gPresets.OrderBy(x => x).Distinct());

                        // Zero entries in Gdir_preset become 1 on the shared system object before
                        // its first conversion.
                        for (int i = 0; i < systemToConvert.Gdir_preset.GetLength(0); i++)
                        {
                            for (int j = 0; j < systemToConvert.Gdir_preset.GetLength(1); j++)
                            {
                                if (systemToConvert.Gdir_preset[i, j] == 0)
                                {
                                    systemToConvert.Gdir_preset[i, j] = 1;
                                }
                            }
                        }

                        Stopwatch sw = Stopwatch.StartNew();
                        var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                        var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                        sw.Stop();
                        Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                        pack.csysOnResolution.TryAdd(elementName, new Dictionary<int, C_SYS>());
                        pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                        pack.gPresetForElement.Add(systemToConvert.name, gPresets);
                        updatedFlag = true;

                        foreach (var gPreset in gPresets)
                        {
                            string systemPresetResolutionKey = resolutionKey + gPreset.ToString();
                            if (!pack.systemsPresetsResolutionsConverted.ContainsKey(systemPresetResolutionKey))
                            {
                                pack.systemsPresetsResolutionsConverted.Add(systemPresetResolutionKey, true);
                            }
                        }
                    }
                    #endregion
                }
                #endregion
            }

            // The rebuild places each model's data at this resolution at its boxesNames position,
            // marshals the array and stores the pointer for the resolution.
            if (updatedFlag)
            {
                C_SYS[] temp = new C_SYS[pack.boxes.Count];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = new C_SYS();
                }

                Stopwatch sw = Stopwatch.StartNew();
                foreach (var pair in pack.csysOnResolution)
                {
                    var index = pack.boxesNames.Keys.ToList().IndexOf(pair.Key);
                    if (pair.Value.ContainsKey(resolution))
                    {
                        temp[index] = pair.Value[resolution];
                    }
                }

                var newCsysArray = InitCsysArray(temp);

                if (pack.csysArrayPtrOnResolution.ContainsKey(resolution))
                {
                    pack.csysArrayPtrOnResolution[resolution] = newCsysArray;
                }
                else
                {
                    pack.csysArrayPtrOnResolution.TryAdd(resolution, newCsysArray);
                }
                sw.Stop();
                Log.Debug("array @ {0} initialized in {1} ms", resolution, sw.ElapsedMilliseconds);
                updatedFlag = false;
            }
        }

        /// <summary>
        /// Makes sure one named model has converted data at the given resolution for the listed
        /// general preset names, then rebuilds the native array for that resolution if anything
        /// changed. Unlike the settings-driven helpers, it replaces the model's recorded preset
        /// list instead of merging into it, and it writes no systemsPresetsResolutionsConverted
        /// markers. A name not in pack.systems leaves pack unchanged.
        /// </summary>
        public static void CsysResolutionHelper(string elementName, string[] presets, SpeakerPack pack, int resolution)
        {
            bool updatedFlag = false;
            List<string> elementsForConversion = new List<string>();

            if (pack.systems.Contains(elementName))
            {
                #region
                if (pack.csysOnResolution.ContainsKey(elementName))
                {
                    var systemToConvert = pack.sys.FirstOrDefault(x => x != null && x.name == elementName);

                    // Presets keep Gpreset_name order, include only names found in presets, and
                    // are stored 1-based; requested names the system lacks are dropped. For
                    // Gpreset_name [a, b, c] and presets [c, a] the list is 1, 3.
                    List<ushort> gPresets = new List<ushort>(systemToConvert.Gpreset_name.Where(presetName => presets.Contains(presetName))
                        .Select(presetName => systemToConvert.Gpreset_name.ToList().IndexOf(presetName))
                        .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));

                    // With no data at this resolution, the model is converted in the two steps,
                    // and the recorded list becomes the requested one.
                    if (!pack.csysOnResolution[elementName].ContainsKey(resolution))//no csys with needed resolution
                    {
                        //Add new resolution
                        Stopwatch sw = Stopwatch.StartNew();
                        var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                        var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                        pack.gPresetForElement[systemToConvert.name] = gPresets;
                        sw.Stop();
                        Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                        pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                        updatedFlag = true;
                    }
                    else if (!pack.gPresetForElement[systemToConvert.name].SequenceEqual(gPresets))//if csys with needed resolution exists
                    {
                        // Data already exists at this resolution. It is reconverted only when the
                        // recorded list differs from the requested one in content or order. The
                        // new list then replaces the old, so presets not requested now drop out of
                        // gPresetForElement.
                        var cSys = pack.csysOnResolution[elementName][resolution];

                        var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSys, resolution, gPresets.ToArray());
                        pack.csysOnResolution[elementName][resolution] = convertedElement;

                        pack.gPresetForElement[systemToConvert.name] = gPresets;
                        updatedFlag = true;
                    }
                }
                else //Add new resolution for new element
                {
                    var index = pack.systems.IndexOf(elementName);
                    var systemToConvert = pack.sys[index];

                    // The record is parsed lazily as in the other helpers, without the size
                    // logging, and then removed from pack.jsons.
                    if (systemToConvert == null)
                    {
                        #region
                        Stopwatch parseWatch = Stopwatch.StartNew();

                        var speaker = pack.jsons[elementName];
                        string speakerJson = string.Empty, speakerJson64 = string.Empty;
                        var speakerJsonB64 = (speaker[DalResourceDataTypes.speakers.ToString()]) as byte[];
                        Log.Debug("encoded speaker json @ {0} ms", parseWatch.ElapsedMilliseconds);

                        speakerJson64 = System.Text.Encoding.UTF8.GetString(speakerJsonB64).Split('"')[7];
                        Log.Debug("matching regexp @ {0} ms", parseWatch.ElapsedMilliseconds);
                        var speakerJsonBytes = Convert.FromBase64String(speakerJson64);
                        Log.Debug("base64 @ {0} ms", parseWatch.ElapsedMilliseconds);
                        var deserializedSpeaker = Newtonsoft.Json.JsonConvert
                            .DeserializeObject<Types.LatitudeSystem>(System.Text.Encoding.UTF8.GetString(speakerJsonBytes));


                        foreach (var source in deserializedSpeaker.source)
                        {
                            foreach (var ballon in source.ball)
                            {
                                for (int i = 0; i < ballon.ang.GetLength(0); i++)
                                {
                                    ballon.ang[i, ballon.ang.GetLength(1) - 1] = 180;
                                }
                            }
                        }

                        parseWatch.Stop();

                        pack.sys[index] = deserializedSpeaker;
                        systemToConvert = deserializedSpeaker;
                        pack.jsons.Remove(elementName);
                        Log.Debug("Full speaker {0} parsed in {1} ms", systemToConvert.name, parseWatch.ElapsedMilliseconds);
                        #endregion
                    }


                    // Presets are built after parsing, because the parse may have just supplied
                    // the system whose Gpreset_name they index.
                    List<ushort> gPresets = new List<ushort>(systemToConvert.Gpreset_name.Where(presetName => presets.Contains(presetName))
                         .Select(presetName => systemToConvert.Gpreset_name.ToList().IndexOf(presetName))
                         .Select(genPresetIndex => (ushort)(genPresetIndex + 1)));

                    // Zero entries in Gdir_preset become 1 on the shared system object before its
                    // first conversion.
                    for (int i = 0; i < systemToConvert.Gdir_preset.GetLength(0); i++)
                    {
                        for (int j = 0; j < systemToConvert.Gdir_preset.GetLength(1); j++)
                        {
                            if (systemToConvert.Gdir_preset[i, j] == 0)
                            {
                                systemToConvert.Gdir_preset[i, j] = 1;
                            }
                        }
                    }

                    Stopwatch sw = Stopwatch.StartNew();
                    var cSysPreliminary = AcousticEngine.ConvertMultiBallonPreliminary(systemToConvert, resolution, gPresets.ToArray());
                    var convertedElement = AcousticEngine.ConvertMultiBallon(systemToConvert, cSysPreliminary, resolution, gPresets.ToArray());
                    sw.Stop();
                    Log.Debug("{0} @ {1} converted in {2} ms", systemToConvert.name, resolution, sw.ElapsedMilliseconds);
                    // The per-model dictionary is created if absent, and the resolution and preset
                    // list are recorded for the model.
                    pack.csysOnResolution.TryAdd(elementName, new Dictionary<int, C_SYS>());
                    pack.csysOnResolution[elementName].Add(resolution, convertedElement);
                    pack.gPresetForElement.Add(systemToConvert.name, gPresets);
                    updatedFlag = true;
                }
                #endregion
            }

            // The rebuild places each model's data at this resolution at its boxesNames position,
            // marshals it and stores the pointer.
            if (updatedFlag)
            {
                C_SYS[] temp = new C_SYS[pack.boxes.Count];
                for (int i = 0; i < temp.Length; i++)
                {
                    temp[i] = new C_SYS();
                }

                Stopwatch sw = Stopwatch.StartNew();
                foreach (var pair in pack.csysOnResolution)
                {
                    var index = pack.boxesNames.Keys.ToList().IndexOf(pair.Key);
                    if (pair.Value.ContainsKey(resolution))
                    {
                        temp[index] = pair.Value[resolution];
                    }
                }

                var newCsysArray = InitCsysArray(temp);

                if (pack.csysArrayPtrOnResolution.ContainsKey(resolution))
                {
                    pack.csysArrayPtrOnResolution[resolution] = newCsysArray;
                }
                else
                {
                    pack.csysArrayPtrOnResolution.TryAdd(resolution, newCsysArray);
                }
                sw.Stop();
                Log.Debug("array @ {0} initialized in {1} ms", resolution, sw.ElapsedMilliseconds);
                updatedFlag = false;
            }
        }

        /// <summary>
        /// Parses one model's stored record into a LatitudeSystem, places it in pack.sys at the
        /// model's position in pack.systems, and returns it. Unlike the lazy parse in the helpers,
        /// it does not check whether the model is already parsed and leaves the record in
        /// pack.jsons. Calling it again parses again and replaces the pack.sys entry.
        /// </summary>
        public static Types.LatitudeSystem ExtractSystem(SpeakerPack pack, string systemName)
        {
            Stopwatch parseWatch = Stopwatch.StartNew();

            // The record must still be in pack.jsons under this model name; the resolution helpers
            // remove it once they have parsed the model.
            var speaker = pack.jsons[systemName];
            string speakerJson = string.Empty, speakerJson64 = string.Empty;
            var speakerJsonB64 = (speaker[DalResourceDataTypes.speakers.ToString()]) as byte[];
            Log.Debug("encoded speaker json @ {0} ms", parseWatch.ElapsedMilliseconds);

            // The eighth piece of the UTF-8 text split on double quotes is taken as base64,
            // decoded and deserialized; text with fewer than eight pieces throws.
            speakerJson64 = System.Text.Encoding.UTF8.GetString(speakerJsonB64).Split('"')[7];
            Log.Debug("matching regexp @ {0} ms", parseWatch.ElapsedMilliseconds);
            var speakerJsonBytes = Convert.FromBase64String(speakerJson64);
            Log.Debug("base64 @ {0} ms", parseWatch.ElapsedMilliseconds);
            var deserializedSpeaker = Newtonsoft.Json.JsonConvert
                .DeserializeObject<Types.LatitudeSystem>(System.Text.Encoding.UTF8.GetString(speakerJsonBytes));


            // As in the helpers, every row of each balloon's ang matrix gets 180 in its last
            // column before the system is stored.
            foreach (var source in deserializedSpeaker.source)
            {
                foreach (var ballon in source.ball)
                {
                    for (int i = 0; i < ballon.ang.GetLength(0); i++)
                    {
                        ballon.ang[i, ballon.ang.GetLength(1) - 1] = 180;
                    }
                }
            }

            parseWatch.Stop();

            // The returned object is also the one stored in pack.sys, so changes made to it later
            // are seen by the resolution helpers.
            pack.sys[pack.systems.IndexOf(systemName)] = deserializedSpeaker;
            Log.Debug("Full speaker {0} parsed in {1} ms", deserializedSpeaker.name, parseWatch.ElapsedMilliseconds);
            return deserializedSpeaker;
        }
    }
}
