using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace MISADEX.SM
{
    /// <summary>
    /// Collection of S.M.A.R.T. databases -- The entire database cluster -- all S.M.A.R.T databases
    /// which can be imported or exported as a whole database cluster. This provides a common way to
    /// share databases among different loudspeaker manufacturers. Experience has shown that this
    /// provides for an optimal work environment where only venues and the collection of objects to
    /// be tuned is worked on during a project. An example of a very big Speaker Pack is A1.DBC
    /// </summary>
    public class SpeakerPack
    {
        public string Name { get; set; }

        /// <summary>
        /// The object locker is here for safe multithread access to the content of this SpeakerPack
        /// </summary>
        public object locker { get; set; }

        /// <summary>
        /// List of systems contained in this speaker pack
        /// </summary>
        public List<string> systems { get; set; }

        /// <summary>
        /// List of Latitude Bars in this speaker pack (by value, not by reference)
        /// </summary>
        public List<LatitudeBar> bars { get; set; }

        /// <summary>
        /// List of ArrayBoxes in this speaker pack (by value, not by reference)
        /// </summary>
        public List<Box> boxes { get; set; }

        public Dictionary<string, Box> boxesNames { get; set; }

        /// <summary>
        /// Filters loaded in this speaker pack
        /// </summary>
        public Dictionary<string, Stl[]> stls { get; set; }

        /// <summary>
        /// List of systems (Speaker Systems) in this speaker pack
        /// </summary>
        public List<LatitudeSystem> sys { get; set; }

        /// <summary>
        /// ver дополнительные настройки механика
        /// </summary>
        public Dictionary<string, Dictionary<string, Object>> jsons { get; set; }

        /// <summary>
        /// Доступные для указанного элемента пресеты
        /// </summary>
        public Dictionary<string, List<UInt16>> gPresetForElement { get; set; }

        /// <summary>
        /// SYS-файлы в спикерпаке, сгруппированное по трекс
        /// </summary>
        public ConcurrentDictionary<string, Dictionary<int, C_SYS>> csysOnResolution { get; set; }

        /// <summary>
        /// массив csys.csys_array по резолюшенам
        /// </summary>
        public ConcurrentDictionary<int,IntPtr> csysArrayPtrOnResolution { get; set; }

        /// <summary>
        /// Keyed by int like csysArrayPtrOnResolution, but it is left null by the constructor and
        /// must be assigned before use.
        /// </summary>
        public ConcurrentDictionary<int, IntPtr> csys_ptr { get; set; }

        /// <summary>
        /// Starts empty, so a system with no entry reads as absent rather than false; a lookup by
        /// indexer throws for such a system.
        /// </summary>
        public Dictionary<string, bool> systemsPresetsResolutionsConverted { get; set; }

        /// <summary>
        /// These mechanical lists are created with the object, so they are empty rather than null
        /// even before anything is loaded.
        /// </summary>
        public List<LatitudeBarMechanicalInfo> mecBars = new List<LatitudeBarMechanicalInfo>();
        public List<LatitudeSysMechanicalInfo> mecSys = new List<LatitudeSysMechanicalInfo>();
        public List<LatitudeConfigurationInfo> mecConfig = new List<LatitudeConfigurationInfo>();

        /// <summary>
        /// Default constructor
        /// </summary>
        public SpeakerPack()
        {
            // Only these collections and the ones below start non-null; systems, bars, boxes,
            // stls, sys and csys_ptr stay null until a caller assigns them.
            csysOnResolution = new ConcurrentDictionary<string, Dictionary<int, C_SYS>>();
            // The ConcurrentDictionary maps resolution to pointer but does not own or free the
            // memory the pointers refer to.
            csysArrayPtrOnResolution = new ConcurrentDictionary<int, IntPtr>();
            jsons = new Dictionary<string, Dictionary<string, Object>>();
            boxesNames = new Dictionary<string, Box>();

            // The lock object is created here and not replaced by this class; callers that share
            // it must agree on this instance, so assigning a new one through the setter splits
            // their locking.
            locker = new Object();
            gPresetForElement = new Dictionary<string, List<ushort>>();
            systemsPresetsResolutionsConverted = new Dictionary<string, bool>();
        }
    }
}
