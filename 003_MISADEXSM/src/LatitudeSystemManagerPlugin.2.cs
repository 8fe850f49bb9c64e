/*
 * Loads every speaker pack found under the "dal" resource groups into an in-memory cache keyed by
 * manufacturer, keeping one SQLite database per group as a cache of the parsed DAL data.
 * Initialize must run first. It records the run mode, checks or rebuilds each group's database,
 * and takes each resource from that database when the DAL file timestamp matches, or from the file
 * otherwise. It then deletes database rows whose file is gone and turns the loaded JSON
 * dictionaries into system, bar and configuration mechanical records linked by next and previous
 * compatibility maps. The on-demand load and unload methods act only in run mode "D" and change
 * the same speakersPacks entries that GetSystemsInMemory reports on. Progress goes out through
 * DataNotifier codes, and PluginState moves from STARTING to READY or ERROR.
 */
using MISADEX.CR.CPL;
using MISADEX.CR.CPL.SqLite;
using MISADEX.CR.CPL.Types.Dtos;
using MISADEX.SM.Marshallers;
using MISADEX.SM.Types;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data.SQLite;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace MISADEX.SM
{
    /// <summary>
    /// Exported under both the plugin interface and the concrete type with a shared creation
    /// policy, so within one MEF container every importer of either contract receives the same
    /// instance and therefore the same speakersPacks cache.
    /// </summary>
    [Export(typeof(ILatitudePlugin))]
    [Export(typeof(LatitudeSystemManagerPlugin))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LatitudeSystemManagerPlugin : ILatitudePlugin
    {
        /// <summary>
        /// Receives the progress codes sent by Initialize (start, per-group load and parse, end or
        /// error); the parameterless constructor takes it from IoC, the other constructor creates
        /// its own.
        /// </summary>
        private DataNotifier notifier;

        //cache
        public Dictionary<string, SpeakerPack> speakersPacks { get; }


        private Logger Log { get; set; }
        /// <summary>
        /// Set to "prediction" by both constructors and used in the timing message logged when
        /// Initialize succeeds.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Stored by Initialize; the on-demand load and unload methods return at once unless it
        /// equals "D", so they do nothing until Initialize has run with that mode.
        /// </summary>
        public string RunMode {  get; private set; }

        /// <summary>
        /// When set, the two load-on-demand methods consult only the pack stored under this key
        /// when deciding whether a system is already loaded; null or empty means every pack is
        /// consulted. UnloadSystemOnDemand and GetSystemsInMemory ignore it.
        /// </summary>
        public string CurrentClientPackKey { get; set; }

        /// <summary>
        /// Takes the values "STARTING", "READY" and "ERROR"; Initialize leaves it READY on success
        /// and ERROR when any exception escapes its group loop.
        /// </summary>
        public string PluginState { get; private set; }
        /// <summary>
        /// Every write to PluginState is taken under this lock; the getter reads without it.
        /// </summary>
        private readonly object PluginStateLock = new object();


        /// <summary>
        ///  Default Constructor
        /// </summary>
        public LatitudeSystemManagerPlugin()
        {
            lock (PluginStateLock)
            { 
                PluginState = "STARTING"; 
            }
            // Resolves the DataNotifier registered in IoC, so this instance publishes its progress
            // codes through that shared notifier.
            Log = LogManager.GetCurrentClassLogger();
            notifier = IoC.Get<DataNotifier>();

            // Starts empty; Initialize adds one SpeakerPack per resource group, keyed by the
            // group's manufacturer.
            speakersPacks = new Dictionary<string, SpeakerPack>();

            Name = "prediction";
        }
        /// <summary>
        /// Overload resolution picks the parameterless constructor for a call with no arguments, so
        /// this one runs only when an argument is passed; it builds a private DataNotifier instead
        /// of resolving one from IoC and otherwise sets up the same state.
        /// </summary>
        public LatitudeSystemManagerPlugin(string factory = "TestSetUp")
        {
            lock (PluginStateLock)
            {
                PluginState = "STARTING";
            }
            Log = LogManager.GetCurrentClassLogger();
                    
            notifier = new DataNotifier(); 

            speakersPacks = new Dictionary<string, SpeakerPack>();

            Name = "prediction";
        }


        /// <summary>
        /// Contains no await, so all loading runs synchronously before the returned task completes.
        /// Any failure inside the group loop, such as malformed JSON, a missing dictionary key or a
        /// duplicate name, is caught at the end and turned into a false result with PluginState
        /// ERROR; packs added before the failure stay in speakersPacks.
        /// </summary>
        public async Task<bool> Initialize(string runMode)
        {
            lock (PluginStateLock)
            {
                PluginState = "STARTING";
            }

            notifier.Notify("start_initialize_system_manager_plugin", "/", null);

            Log.Debug("LatitudeSystemManagerPlugin -> Initialize {0}", runMode);
            RunMode = runMode;

            // Each group describes one speaker pack: its DAL resource names, its cache database
            // path and its DbResources list, whose emptiness decides whether the database is
            // created or checked.
            List<DalResourceGroup> dalGroups = DAL.GetResourceGroups("dal");

            Stopwatch timerInitializeSysMgrPlugin = Stopwatch.StartNew();

            Log.Info("Found {0} speakers packs", dalGroups.Count);
            try
            {
                foreach (DalResourceGroup speakerGroup in dalGroups)
                {
                    // Progress codes embed the group name: a group G produces
                    // load_resource_group_G here, and start_parse_resource_group_G and
                    // end_parse_resource_group_G later.
                    var currentResourceGroupNotificationCode = "load_resource_group_" + speakerGroup.Name;

                    notifier.Notify(currentResourceGroupNotificationCode, "/", null);


                    // New DB Logic
                    if(speakerGroup.DbResources.Count == 0)
                    {
                        // An empty DbResources list is treated as having no cache database yet, so
                        // one is created at DbResourcePath before the per-resource lookups below
                        // open connections to it.
                        currentResourceGroupNotificationCode = "create_local_caching_db";

                        notifier.Notify(currentResourceGroupNotificationCode, "/", null);

                        Log.Info("Creating local caching database for resource group {0} at {1} ...", speakerGroup.Name, speakerGroup.DbResourcePath);

                        SqLiteManager.CreateDatabase(speakerGroup.DbResourcePath);
                    }
                    else
                    {
                        // Stays false when the connection cannot be opened, so a database that
                        // cannot be opened is recreated just like one that fails the schema check
                        // on MechanicalInfo and DalFileTimestamp.
                        bool dataBaseSchemaUpdated = false;

                        SQLiteConnection connection = SqLiteManager.CreateConnection(speakerGroup.DbResourcePath);

                        if (connection != null)
                        {
                            Log.Info("Checking local caching database schema consistency for resource group {0} at {1} ...", speakerGroup.Name, speakerGroup.DbResourcePath);

                            dataBaseSchemaUpdated = SqLiteManager.IsSchemaUpdated("MechanicalInfo", "DalFileTimestamp", connection);
                            
                            SqLiteManager.CloseConnection(connection);
                        }
                        else
                        {
                            Log.Info("Error opening connection to local caching database !");
                        }

                        if (!dataBaseSchemaUpdated)
                        {
                            Log.Info("Local caching database schema is not updated; re-creating database for resource group {0} at {1} ...", speakerGroup.Name, speakerGroup.DbResourcePath);
                            
                            SqLiteManager.RecreateDatabase(speakerGroup.DbResourcePath);

                            Log.Info("Local caching database re-created for resource group {0} at {1} ...", speakerGroup.Name, speakerGroup.DbResourcePath);
                        }

                        Log.Info("Using local caching database for resource group {0} at {1} ...", speakerGroup.Name, speakerGroup.DbResourcePath);
                    }



                    // Per-group accumulators: they are filled during the parse pass, handed to the
                    // new SpeakerPack, and then only the local references are dropped.
                    List<Compat> compatItems = new List<Compat>();
                    Dictionary<string, LatitudeBar> latitudeBars = new Dictionary<string, LatitudeBar>();

                    List<LatitudeBarMechanicalInfo> latitudeBarsMechInfos = new List<LatitudeBarMechanicalInfo>();
                    List<LatitudeSysMechanicalInfo> latitudeSystemsMechInfos = new List<LatitudeSysMechanicalInfo>();
                    List<LatitudeConfigurationInfo> latitudeConfigurationInfos = new List<LatitudeConfigurationInfo>();

                    // boxesNames is keyed by system resource name, while stl takes system resource
                    // names and bar names from the frames data.
                    Dictionary<string, Box> boxesNames = new Dictionary<string, Box>();
                    Dictionary<string, Stl[]> stl = new Dictionary<string, Stl[]>();
                    // Receives one null per system, added in the same order as systemsNames, so
                    // index i of both lists refers to the same system.
                    List<LatitudeSystem> systems = new List<LatitudeSystem>();

                    // json serialized in memory
                    string manufacturer = string.Empty;
                    List<string> systemsNames = new List<string>();
                    // Parsed data of every resource keyed by resource name; the on-demand methods
                    // later add or remove the "speakers" entry inside these inner dictionaries.
                    Dictionary<string, Dictionary<string, object>> jsons = new Dictionary<string, Dictionary<string, object>>();

                    // Keeps each resource with its loaded data in the group's listing order, so
                    // the parse pass sees resources in that same order.
                    List<KeyValuePair<DalResource, Dictionary<string, object>>> dalResourcesData = 
                        new List<KeyValuePair<DalResource, Dictionary<string, object>>>();

                    Log.Info("Found {1} resources in speaker pack '{0}' ", speakerGroup.Name, speakerGroup.DalResources.Count);

                    Log.Info("Loading systems for resource group {0} ...", speakerGroup.Name);


                    // One-based position used in the progress code; the second of five resources
                    // named X produces load_system_2_5_X.
                    int index = 1;

                    foreach (string dalResourceName in speakerGroup.DalResources)
                    {
                        notifier.Notify($"load_system_{index}_{speakerGroup.DalResources.Count}_{dalResourceName}", "/", null);

                        MechInfoDbDto dbMetaData = new MechInfoDbDto();

                        // A fresh connection per resource; when it cannot be opened, dbMetaData
                        // keeps the freshly constructed DTO and the branch below is chosen from
                        // that DTO's fields.
                        SQLiteConnection connection = SqLiteManager.CreateConnection(speakerGroup.DbResourcePath);

                        if (connection != null)
                        {
                            dbMetaData = SqLiteManager.ReadMechDataByModelName(connection, dalResourceName);
                            SqLiteManager.CloseConnection(connection);
                        }
                        else
                        {
                            Log.Info("Error opening connection to local caching database !");
                        }

                        DalResource dalResource = null;

                        Dictionary<string, object> updateHelper = null;

                        // Three cases pick the data source: no cached row (read the DAL file,
                        // passing INSERT and id 0), a row whose DalFileTimestamp equals the file
                        // timestamp converted to Unix time (rebuild from the database alone), or a
                        // stale row (read the file, passing UPDATE and the cached ModelId).
                        // Example: a row stamped 1000 and a file converting to 1000 takes the
                        // database path; a file converting to 1200 takes the UPDATE path.
                        if (dbMetaData == null || string.IsNullOrEmpty(dbMetaData.ModelName))
                        {
                            dalResource = DAL.GetDalResource(speakerGroup.Name, dalResourceName);

                            Log.Info("Adding mechanical data to the cache for resource {0}", dalResourceName);

                            updateHelper = DAL.GetDalData(dalResource, runMode, speakerGroup.DbResourcePath, speakerGroup.Name, "INSERT", 0);
                        }
                        else if (SqLiteManager.DateTimeToUnixTime(DAL.GetDalFileTimestamp(speakerGroup.Name, dalResourceName)) == dbMetaData.DalFileTimestamp)
                        {
                            updateHelper = DAL.GetDalDataFromDb(runMode, dbMetaData);
                            // Only Name, Manufacturer and DataType, the fields the parse pass
                            // reads, are restored from the cached row; Enum.Parse throws for a
                            // ModelType that is not a DalResourceDataTypes name, which ends
                            // initialization through the outer catch.
                            dalResource = new DalResource()
                            {
                                Manufacturer = dbMetaData.ModelManufacturer,
                                Name = dbMetaData.ModelName,
                                DataType = (DalResourceDataTypes)Enum.Parse(typeof(DalResourceDataTypes), dbMetaData.ModelType)
                            };
                        }
                        else
                        {
                            Log.Info("Updating cached mechanical data for resource {0}", dalResourceName);

                            dalResource = DAL.GetDalResource(speakerGroup.Name, dalResourceName);
                            updateHelper = DAL.GetDalData(dalResource, runMode, speakerGroup.DbResourcePath, speakerGroup.Name, "UPDATE", dbMetaData.ModelId);
                        }

                        KeyValuePair<DalResource, Dictionary<string, object>> item =
                            new KeyValuePair<DalResource, Dictionary<string, object>>(dalResource, updateHelper);

                        dalResourcesData.Add(item);

                        // Clearing the locals before the forced full collection leaves the data
                        // reachable only through the pair just stored, so temporaries from this
                        // resource can be collected before the next one is loaded.
                        dalResource = null;
                        updateHelper = null;

                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                        index++;
                    }

                    
                    Log.Info("Checking mechanical data cache consistency for resource group {0}", speakerGroup.Name);
                    
                    // After loading, every cached row is compared with the DAL files, and rows
                    // whose model file no longer exists are deleted; if this connection fails, the
                    // check is skipped for the group without failing initialization.
                    List<MechInfoDbDto> dbSystemsData = new List<MechInfoDbDto>();
                    
                    SQLiteConnection checkConnection = SqLiteManager.CreateConnection(speakerGroup.DbResourcePath);

                    if (checkConnection != null)
                    {
                        dbSystemsData = SqLiteManager.ReadAllSystems(checkConnection);
                        
                        SqLiteManager.CloseConnection(checkConnection);
                    }
                    else
                    {
                        Log.Info("Error reading all systems from table MechanicalInfo!");
                    }
                    
                    // Iterates the rows read before any deletion, so every decision is made
                    // against that snapshot.
                    foreach (MechInfoDbDto systemData in dbSystemsData)
                    {
                        if (!DAL.DalFileExists(speakerGroup.Name, systemData.ModelName))
                        {
                            Log.Info("Deleting out-of-sync cached mechanical data for resource {0}", systemData.ModelName);

                            // Each deletion opens and closes its own connection; when the
                            // connection fails, the failure is logged and the row stays.
                            SQLiteConnection deleteConnection = SqLiteManager.CreateConnection(speakerGroup.DbResourcePath);
                            
                            if (deleteConnection != null)
                            {
                                SqLiteManager.DeleteMechData(deleteConnection, systemData.ModelId);
                                
                                SqLiteManager.CloseConnection(deleteConnection);
                            }
                            else
                            {
                                Log.Info("Error deleting system from table MechanicalInfo!");
                            }
                        }
                    }

                    Log.Info("Mechanical data cache consistency check completed for resource group {0}", speakerGroup.Name);


                    Log.Info("Loading systems completed for resource group {0}", speakerGroup.Name);

                    /* PARSING SUI DATI,  */

                    Log.Info("Parsing systems for resource group {0} ...", speakerGroup.Name);

                    currentResourceGroupNotificationCode = "start_parse_resource_group_" + speakerGroup.Name;

                    notifier.Notify(currentResourceGroupNotificationCode, "/", null);

                    foreach (KeyValuePair<DalResource, Dictionary<string, object>> resourceData in dalResourcesData)
                    {
                        DalResource resource = resourceData.Key;
                        // Clears the resource's Data before parsing; the parse below uses only the
                        // dictionary paired with the resource, so the forced collection can
                        // reclaim what Data referenced.
                        resource.Data = null;

                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);

                        // The pack key is the manufacturer of the first resource in list order
                        // whose manufacturer is not an empty string; that value is kept for the
                        // whole group.
                        if (manufacturer == string.Empty)
                            manufacturer = resource.Manufacturer;

                        // Systems read everything from the speakerinfo object; a missing key or a
                        // speakerinfo that is not a JSON object makes the indexers or ToObject
                        // throw, ending initialization through the outer catch. jsons.Add also
                        // throws on a second resource with the same name.
                        if (resource.DataType == DalResourceDataTypes.System)
                        {
                            Dictionary<string, object> json = resourceData.Value;
                            jsons.Add(resource.Name, json);

                            JObject speakerInfo = json["speakerinfo"] as JObject;

                            Box box = speakerInfo["box"].ToObject<Box>();

                            boxesNames.Add(resource.Name, box);

                            // Placeholder kept aligned with systemsNames; this method never
                            // replaces it.
                            systems.Add(null);

                            systemsNames.Add(resource.Name);

                            LatitudeSysMechanicalInfo currentSysMecInfo = new LatitudeSysMechanicalInfo();
                            currentSysMecInfo.name = resource.Name;
                            currentSysMecInfo.inputPresets = speakerInfo["Ipreset_name"].ToObject<string[]>();
                            currentSysMecInfo.globalPresets = speakerInfo["Gpreset_name"].ToObject<string[]>();
                            currentSysMecInfo.nominalDisplayAngle = speakerInfo["nom_disp_ang"].ToObject<double[]>();

                            // box_type is cast to BoxType and stored by enum name; a value with no
                            // matching member is stored as its number in string form.
                            currentSysMecInfo.type = ((BoxType)box.box_type).ToString();

                            // Both maps must contain the Flown and Stack keys, or the indexers
                            // below throw KeyNotFoundException; only those two modes are copied.
                            var canBeFirstFlown = speakerInfo["canBeFirst"].ToObject<Dictionary<ClusterMode, bool>>();
                            var canBeLatestFlown = speakerInfo["canBeLatest"].ToObject<Dictionary<ClusterMode, bool>>();

                            currentSysMecInfo.canBeFirst[ClusterMode.Flown] = canBeFirstFlown[ClusterMode.Flown];
                            currentSysMecInfo.canBeFirst[ClusterMode.Stack] = canBeFirstFlown[ClusterMode.Stack];

                            currentSysMecInfo.canBeLatest[ClusterMode.Flown] = canBeLatestFlown[ClusterMode.Flown];
                            currentSysMecInfo.canBeLatest[ClusterMode.Stack] = canBeLatestFlown[ClusterMode.Stack];

                            currentSysMecInfo.weight = box.weight;
                            currentSysMecInfo.payload = box.payload;
                            currentSysMecInfo.regulationWidth = box.reg_width;
                            currentSysMecInfo.regulationPoints = box.reg_point;
                            currentSysMecInfo.pivotWidth = box.pivot_width;
                            currentSysMecInfo.pivotUpper = box.pivot_sup;
                            currentSysMecInfo.pivotLower = box.pivot_inf;
                            currentSysMecInfo.height = box.height;
                            currentSysMecInfo.width = box.width;
                            currentSysMecInfo.depth = box.depth;
                            currentSysMecInfo.cabinetVerticalShrink = box.vert_shrink;
                            currentSysMecInfo.cabinetHorizontalShrink = box.hor_shrink;
                            currentSysMecInfo.rotatingJunction = box.rot_junct;
                            currentSysMecInfo.rotatingJunctionLenght = box.rot_junct_length;

                            currentSysMecInfo.centerOfGravityCoordinate = box.mass_center_coord;

                            // Without an outline in the DAL data, an Outline2D with two empty view
                            // arrays is stored, so neither view is ever null here.
                            if (box.additionalMechInfo != null && box.additionalMechInfo.outline2D != null)
                            {
                                currentSysMecInfo.outline2D = box.additionalMechInfo.outline2D;
                            }
                            else
                            {
                                currentSysMecInfo.outline2D = new Outline2D();
                                currentSysMecInfo.outline2D.leftSideView = new Outline2DPoint[0];
                                currentSysMecInfo.outline2D.topView = new Outline2DPoint[0];
                            }

                            // next is one map keyed by compat name across the bar, system and
                            // configuration lists, so a name repeated in those lists throws from
                            // Dictionary.Add.
                            foreach (var item in box.compat_bar)
                            {
                                currentSysMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in box.compat_sys)
                            {
                                currentSysMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in box.compat_config)
                            {
                                currentSysMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            // Only entries that name this system itself are copied, keyed by its
                            // own name; the rebuild passes later use a system as a predecessor
                            // only if its next holds such a self entry. These items go into
                            // compatItems a second time.
                            foreach (var item in box.compat_sys.Where(x => x.name == currentSysMecInfo.name))
                            {
                                currentSysMecInfo.previous.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in box.compat_config.Where(x => x.name == currentSysMecInfo.name))
                            {
                                currentSysMecInfo.previous.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            latitudeSystemsMechInfos.Add(currentSysMecInfo);

                            stl.Add(resource.Name, box.STL);
                        }
                        else if (resource.DataType == DalResourceDataTypes.Bar)
                        {
                            Dictionary<string, object> json = resourceData.Value;
                            jsons.Add(resource.Name, json);

                            // Bars are keyed by the name inside the frames object, not by the
                            // resource name, in latitudeBars, stl and the rebuild passes; a second
                            // bar with the same name throws.
                            LatitudeBar bar = (json["frames"] as JObject).ToObject<LatitudeBar>();
                            latitudeBars.Add(bar.name, bar);

                            LatitudeBarMechanicalInfo currentBarMecInfo = new LatitudeBarMechanicalInfo();

                            currentBarMecInfo.name = bar.name;
                            currentBarMecInfo.rigHolesY = bar.rig_holes_Y;
                            currentBarMecInfo.rigHolesZ = bar.rig_holes_Z;
                            // rig_holes_Y drives the loop, so holes_name and rig_holes_Z need at
                            // least as many elements: for Y of length 3 the holes are
                            // (holes_name[0], Y[0], Z[0]) through index 2. A null Y leaves
                            // rigHoles as constructed.
                            if (bar.rig_holes_Y != null)
                            {
                                for (int idx = 0; idx < bar.rig_holes_Y.Length; idx++)
                                {
                                    currentBarMecInfo.rigHoles.Add(new RigHole { name = bar.holes_name[idx], y = bar.rig_holes_Y[idx], z = bar.rig_holes_Z[idx] });
                                }
                            }
                            currentBarMecInfo.canBeFirst[ClusterMode.Flown] = bar.canBeFirst[ClusterMode.Flown];
                            currentBarMecInfo.canBeFirst[ClusterMode.Stack] = bar.canBeFirst[ClusterMode.Stack];

                            currentBarMecInfo.canBeLatest[ClusterMode.Flown] = bar.canBeLatest[ClusterMode.Flown];
                            currentBarMecInfo.canBeLatest[ClusterMode.Stack] = bar.canBeLatest[ClusterMode.Stack];

                            // The flag fields are integers and only 1 counts as true, so 0, 2 or
                            // any other value gives false.
                            currentBarMecInfo.ballastFeatured = bar.ballast_YN == 1;
                            currentBarMecInfo.regulationWidth = bar.reg_width;
                            currentBarMecInfo.regulationPoints = bar.reg_point;
                            currentBarMecInfo.pivotWidth = bar.pivot_width;

                            // Parallel arrays: payload_cases gives each name and payload_values
                            // the value at the same index, so a shorter or null values array
                            // throws; a null names array yields an empty case array.
                            currentBarMecInfo.payloadCases =
                                bar.payload_cases != null ? new PayloadCase[bar.payload_cases.Length] : new PayloadCase[0];

                            if (bar.payload_cases != null)
                            {
                                for (int idx = 0; idx < bar.payload_cases.Length; idx++)
                                {
                                    currentBarMecInfo.payloadCases[idx] = new PayloadCase();
                                    currentBarMecInfo.payloadCases[idx].name = bar.payload_cases[idx];
                                    currentBarMecInfo.payloadCases[idx].value = bar.payload_values[idx];
                                }
                            }

                            currentBarMecInfo.weight = bar.weight;
                            currentBarMecInfo.mechanical = new MechanicalInfo();
                            currentBarMecInfo.mechanical.width = bar.width;
                            currentBarMecInfo.mechanical.depth = bar.depth;
                            currentBarMecInfo.mechanical.height = bar.height;
                            currentBarMecInfo.mechanical.frontOverhang = bar.front_overhang;
                            currentBarMecInfo.mechanical.rigAddedWeight = bar.rig_added_weight;
                            currentBarMecInfo.mechanical.centerOfGravity = bar.mass_center_coord;
                            currentBarMecInfo.mechanical.pivotLower = bar.pivot_inf;
                            currentBarMecInfo.mechanical.pivotUpper = bar.pivot_sup;
                            currentBarMecInfo.mechanical.pullupRigCoord = bar.pullup_rig_coord;
                            currentBarMecInfo.mechanical.pullupFeatured = bar.pullup_YN == 1;
                            currentBarMecInfo.mechanical.holesNum = bar.holes_N;
                            currentBarMecInfo.mechanical.frontTip = bar.front_tip;
                            currentBarMecInfo.mechanical.rearTip = bar.rear_tip;
                            currentBarMecInfo.mechanical.ballastPos = bar.ballast_pos;
                            currentBarMecInfo.mechanical.ballastMaxWeight = bar.ballast_max_weight;
                            currentBarMecInfo.mechanical.weight = bar.weight;

                            if (bar.additionalMechInfo != null && bar.additionalMechInfo.outline2D != null)
                            {
                                currentBarMecInfo.outline2D = bar.additionalMechInfo.outline2D;
                            }
                            else
                            {
                                currentBarMecInfo.outline2D = new Outline2D();
                                currentBarMecInfo.outline2D.leftSideView = new Outline2DPoint[0];
                                currentBarMecInfo.outline2D.topView = new Outline2DPoint[0];
                            }

                            // Bars record only system and configuration successors, since no
                            // compat_bar list is read for them; their previous map is filled by
                            // the rebuild pass below.
                            foreach (var item in bar.compat_sys)
                            {
                                currentBarMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in bar.compat_config)
                            {
                                currentBarMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            latitudeBarsMechInfos.Add(currentBarMecInfo);

                            stl.Add(bar.name, bar.STL);
                        }
                        else if (resource.DataType == DalResourceDataTypes.Configuration)
                        {
                            Dictionary<string, object> json = resourceData.Value;
                            jsons.Add(resource.Name, json);

                            // The configurations object must be present and must hold both
                            // ClusterMode keys in canBeFirst and canBeLatest, or the calls below
                            // throw.
                            LatitudeConfigurations configurations = (json["configurations"] as JObject).ToObject<LatitudeConfigurations>();
                            LatitudeConfigurationInfo currentConfigMecInfo = new LatitudeConfigurationInfo();

                            currentConfigMecInfo.name = configurations.name;
                            currentConfigMecInfo.canBeFirst[ClusterMode.Flown] = configurations.canBeFirst[ClusterMode.Flown];
                            currentConfigMecInfo.canBeFirst[ClusterMode.Stack] = configurations.canBeFirst[ClusterMode.Stack];

                            currentConfigMecInfo.canBeLatest[ClusterMode.Flown] = configurations.canBeLatest[ClusterMode.Flown];
                            currentConfigMecInfo.canBeLatest[ClusterMode.Stack] = configurations.canBeLatest[ClusterMode.Stack];

                            currentConfigMecInfo.items = configurations.items;

                            foreach (var item in configurations.compat_sys)
                            {
                                currentConfigMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in configurations.compat_config)
                            {
                                currentConfigMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            foreach (var item in configurations.compat_bar)
                            {
                                currentConfigMecInfo.next.Add(item.name, item);
                                compatItems.Add(item);
                            }

                            currentConfigMecInfo.orientation = configurations.orientation;

                            // The array is copied into a new one of the same length only when
                            // present and non-empty; otherwise the field keeps whatever
                            // LatitudeConfigurationInfo starts with.
                            if (configurations.presetsComposite != null && configurations.presetsComposite.Length > 0)
                            {
                                currentConfigMecInfo.presetsComposite = new PresetComposite[configurations.presetsComposite.Length];

                                for (int idx = 0; idx < configurations.presetsComposite.Length; idx++)
                                {
                                    currentConfigMecInfo.presetsComposite[idx] = configurations.presetsComposite[idx];
                                }
                            }

                            latitudeConfigurationInfos.Add(currentConfigMecInfo);
                        }

                        resource = null;
                        GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    }

                    // From here on only the parsed structures hold the data; the loaded list is
                    // released before the rebuild passes.
                    dalResourcesData = null;
                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                    
                    // ricostruisci previous delle bar
                    foreach (LatitudeBarMechanicalInfo barInfo in latitudeBarsMechInfos)
                    {
                        // Each bar's predecessor is keyed by the bar's own name, so at most one is
                        // kept: the first system in list order whose next lists the bar, or, when
                        // no system does, the first configuration that does. Example: systems A
                        // and B both list bar X, so X.previous gets the single entry X mapped to
                        // A's item for X.
                        foreach (LatitudeSysMechanicalInfo sysInfo in latitudeSystemsMechInfos)
                        {
                            if (sysInfo.next.ContainsKey(barInfo.name) && !barInfo.previous.ContainsKey(barInfo.name))
                            {
                                barInfo.previous.Add(barInfo.name, sysInfo.next[barInfo.name]);
                            }
                        }

                        // Reached for every configuration, but adds nothing once a system has
                        // filled the bar's key above.
                        foreach (LatitudeConfigurationInfo configInfo in latitudeConfigurationInfos)
                        {
                            if (configInfo.next.ContainsKey(barInfo.name) && !barInfo.previous.ContainsKey(barInfo.name))
                            {
                                barInfo.previous.Add(barInfo.name, configInfo.next[barInfo.name]);
                            }
                        }
                    }

                    //ricostruisci previous dei sys
                    foreach (LatitudeSysMechanicalInfo sysInfo in latitudeSystemsMechInfos)
                    {
                        // A system S becomes a predecessor of the current system, keyed by S's
                        // name, only when S's next lists the current system and S also lists
                        // itself; the stored value is S's self entry. Example: S with next {T, S}
                        // gives T.previous[S] = S.next[S], while S with next {T} adds nothing to
                        // T. If S is the current system and its self entry came from compat_sys or
                        // compat_config, the key already exists from parsing.
                        foreach (LatitudeSysMechanicalInfo sSysInfo in latitudeSystemsMechInfos)
                        {
                            if (sSysInfo.next.ContainsKey(sysInfo.name) && 
                                !sysInfo.previous.ContainsKey(sSysInfo.name) && 
                                sSysInfo.next.ContainsKey(sSysInfo.name))
                            {
                                sysInfo.previous.Add(sSysInfo.name, sSysInfo.next[sSysInfo.name]);
                            }                        
                        }


                        // Each bar whose next lists this system is added under the bar's name, but
                        // the value is the first item in compatItems named after that bar, taken
                        // from whichever unit listed it earliest in parse order, or the default
                        // value when no unit lists it.
                        foreach (LatitudeBarMechanicalInfo barInfo in latitudeBarsMechInfos)
                        {
                            if (barInfo.next.ContainsKey(sysInfo.name) && !sysInfo.previous.ContainsKey(barInfo.name))
                            {
                                Compat parentBar = compatItems.FirstOrDefault(x => x.name == barInfo.name);

                                sysInfo.previous.Add(barInfo.name, parentBar);
                            }
                        }

                        foreach (LatitudeConfigurationInfo configInfo in latitudeConfigurationInfos)
                        {
                            // Keyed by the system's own name, so this is skipped when the systems
                            // pass above or an earlier configuration already filled that key. At most one
                            // configuration predecessor is kept.
                            if (configInfo.next.ContainsKey(sysInfo.name) && !sysInfo.previous.ContainsKey(sysInfo.name))
                            {
                                sysInfo.previous.Add(sysInfo.name, configInfo.next[sysInfo.name]);
                            }
                        }
                    }

                    //ricostruisci previous delle config
                    foreach (LatitudeConfigurationInfo configInfo in latitudeConfigurationInfos)
                    {
                        // Same self-entry rule as for systems: a system that lists this
                        // configuration counts only if it also lists itself, and the stored value,
                        // keyed by the system's name, is that self entry.
                        foreach (LatitudeSysMechanicalInfo sysInfo in latitudeSystemsMechInfos)
                        {
                            if (sysInfo.next.ContainsKey(configInfo.name) && 
                                !configInfo.previous.ContainsKey(sysInfo.name) &&
                                sysInfo.next.ContainsKey(sysInfo.name))
                            {
                                configInfo.previous.Add(sysInfo.name, sysInfo.next[sysInfo.name]);
                            }
                        }

                        // Same lookup as for systems: the value is the earliest compatItems entry
                        // named after the bar, not the bar's own entry for this configuration.
                        foreach (LatitudeBarMechanicalInfo barInfo in latitudeBarsMechInfos)
                        {
                            if (barInfo.next.ContainsKey(configInfo.name) && !configInfo.previous.ContainsKey(barInfo.name))
                            {
                                Compat parentBar = compatItems.FirstOrDefault(x => x.name == barInfo.name);

                                configInfo.previous.Add(barInfo.name, parentBar);
                            }
                        }

                        // Parents are stored under this configuration's own name, so only the
                        // first configuration whose next lists it is kept; a configuration that
                        // lists itself can be recorded as its own parent.
                        foreach (LatitudeConfigurationInfo configInfoParent in latitudeConfigurationInfos)
                        {
                            if (configInfoParent.next.ContainsKey(configInfo.name) && !configInfo.previous.ContainsKey(configInfo.name))
                            {
                                configInfo.previous.Add(configInfo.name, configInfoParent.next[configInfo.name]);
                            }
                        }
                    }


                    Log.Info("Parsing systems completed for resource group {0}", speakerGroup.Name);

                    currentResourceGroupNotificationCode = "end_parse_resource_group_" + speakerGroup.Name;

                    notifier.Notify(currentResourceGroupNotificationCode, "/", null);

                    // Keyed by the group's manufacturer, so a second group with the same
                    // manufacturer, or a second Initialize call on this shared instance, throws
                    // from Dictionary.Add and the outer catch reports failure.
                    speakersPacks.Add(manufacturer, new SpeakerPack()
                    {
                        Name = speakerGroup.Name,
                        systems = systemsNames,
                        bars = latitudeBars.Values.ToList(),
                        boxes = boxesNames.Values.ToList(),
                        boxesNames = boxesNames,
                        sys = systems,
                        jsons = jsons,
                        stls = stl,
                        mecSys = latitudeSystemsMechInfos,
                        mecBars = latitudeBarsMechInfos,
                        mecConfig = latitudeConfigurationInfos,
                    });
                    // Only the local references are cleared; the collections live on inside the
                    // SpeakerPack just added.
                    latitudeBars = null;
                    boxesNames = null;
                    systems = null;
                    latitudeBarsMechInfos = null;
                    latitudeSystemsMechInfos = null;
                    latitudeConfigurationInfos = null;
                    jsons = null;
                    stl = null;

                    GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
                }

                timerInitializeSysMgrPlugin.Stop();
                // The elapsed time covers all groups, from just after the group list is read up to
                // here, and is logged only on success.
                Log.Info(string.Format("{0} plugin Initialized in {1} ms", Name, timerInitializeSysMgrPlugin.ElapsedMilliseconds));

                notifier.Notify("end_initialize_system_manager_plugin", "/", null);

                lock (PluginStateLock)
                {
                    PluginState = "READY";
                }
                return true;
            }
            catch (Exception ex)
            {
                // The error code is sent before logging, and PluginState becomes ERROR, so
                // observers of either signal see the failure.
                notifier.Notify("error_initialize_system_manager_plugin", "/", null);

                Log.Error(ex);

                lock (PluginStateLock)
                {
                    PluginState = "ERROR";
                }

                return false;
            }
        }
        /// <summary>
        /// Fills in the "speakers" entry of one system's cached JSON by rereading its DAL file. It
        /// returns early when a consulted pack already holds that entry or has the system in
        /// csysOnResolution; with CurrentClientPackKey set only that pack is consulted, and when
        /// the key matches no pack nothing is consulted and loading goes ahead.
        /// </summary>
        public void LoadSystemOnDemand(string systemName, string systemKey)
        {
            if (RunMode != "D")
                return;

            if (systemKey != "speakers")
                return;

            foreach (var key in speakersPacks.Keys)
            {
                if (!string.IsNullOrEmpty(CurrentClientPackKey) && key != CurrentClientPackKey)
                {
                    continue;
                }

                if (speakersPacks[key].jsons.ContainsKey(systemName) && speakersPacks[key].jsons[systemName].ContainsKey("speakers"))
                    return;

                if (speakersPacks[key].csysOnResolution.ContainsKey(systemName))
                    return;

            }

            // Searches every group for a resource with this name. A non-System match ends the scan
            // of that group only, and since found stays false, later groups are still searched;
            // after the first System match, found stops further matching.
            Dictionary<string, Dictionary<string, object>> jsons = new Dictionary<string, Dictionary<string, object>>();
            string manufacturer = string.Empty;
            bool found = false;

            List<DalResourceGroup> dalGroups = DAL.GetResourceGroups("dal");
            foreach (DalResourceGroup group in dalGroups)
            {
                foreach (string dalResourceName in group.DalResources)
                {
                    if (!found && dalResourceName == systemName)
                    {
                        DalResource dalResource = DAL.GetDalResource(group.Name, systemName);
                        if (dalResource.DataType != DalResourceDataTypes.System)
                            break;

                        manufacturer = dalResource.Manufacturer;

                        // Loaded with run mode "P", an empty database path and group name, INSERT
                        // and id 0, rather than with the group's cache arguments used by
                        // Initialize.
                        Dictionary<string, object> updateHelper = DAL.GetDalData(dalResource, "P", "", "", "INSERT", 0);

                        jsons.Add(dalResource.Name, updateHelper);

                        found = true;
                        break;
                    }
                }
            }

            // Only the "speakers" value is copied, into the pack stored under the resource's
            // manufacturer and only if that pack already has a JSON entry for the system; the
            // indexer throws KeyNotFoundException when no pack uses that manufacturer as key, and
            // the loaded data must contain "speakers".
            if (found && jsons.Keys.Count == 1 && !string.IsNullOrEmpty(manufacturer) && speakersPacks[manufacturer].jsons.ContainsKey(systemName))
                speakersPacks[manufacturer].jsons[systemName]["speakers"] =
                    jsons[systemName]["speakers"];

            return;
        }
        /// <summary>
        /// Works like LoadSystemOnDemand, but takes the system name from position elementIndex of
        /// the systems list in the first pack that passes the CurrentClientPackKey filter; the
        /// break means only that pack is consulted. An index past the end returns: with three
        /// names, index 3 exceeds the last index 2. A negative index makes the list indexer throw.
        /// </summary>
        public void LoadSystemOnDemandFromIndex(int elementIndex, string systemKey)
        {
            if (RunMode != "D")
                return;

            if (systemKey != "speakers")
                return;

            string systemName = string.Empty;

            foreach (var key in speakersPacks.Keys)
            {
                if (!string.IsNullOrEmpty(CurrentClientPackKey) && key != CurrentClientPackKey)
                {
                    continue;
                }

                if (elementIndex > speakersPacks[key].systems.Count() - 1)
                    return;

                string sysName = speakersPacks[key].systems[elementIndex];

                if (string.IsNullOrEmpty(sysName))
                    return;

                systemName = sysName;

                if (speakersPacks[key].jsons.ContainsKey(systemName) && speakersPacks[key].jsons[systemName].ContainsKey("speakers"))
                    return;

                if (speakersPacks[key].csysOnResolution.ContainsKey(systemName))
                    return;

                break;
            }

            Dictionary<string, Dictionary<string, object>> jsons = new Dictionary<string, Dictionary<string, object>>();
            string manufacturer = string.Empty;
            bool found = false;

            List<DalResourceGroup> dalGroups = DAL.GetResourceGroups("dal");
            foreach (DalResourceGroup group in dalGroups)
            {
                foreach (string dalResourceName in group.DalResources)
                {
                    if (!found && dalResourceName == systemName)
                    {
                        DalResource dalResource = DAL.GetDalResource(group.Name, systemName);
                        if (dalResource.DataType != DalResourceDataTypes.System)
                            break;

                        manufacturer = dalResource.Manufacturer;

                        Dictionary<string, object> updateHelper = DAL.GetDalData(dalResource, "P", "", "", "INSERT", 0);
                        
                        jsons.Add(dalResource.Name, updateHelper);

                        found = true;
                        break;
                    }
                }
            }

            if (found && jsons.Keys.Count == 1 && !string.IsNullOrEmpty(manufacturer) && speakersPacks[manufacturer].jsons.ContainsKey(systemName))
                speakersPacks[manufacturer].jsons[systemName]["speakers"] =
                    jsons[systemName]["speakers"];

            return;
        }
        /// <summary>
        /// Removes the loaded "speakers" entry and any csysOnResolution entry for one system,
        /// behind the same run mode and key gates as the load methods but without the
        /// CurrentClientPackKey filter or a resource type check.
        /// </summary>
        public void UnloadSystemOnDemand(string systemName, string systemKey)
        {
            if (RunMode != "D")
                return;

            if (systemKey != "speakers")
                return;

            string manufacturer = string.Empty;
            bool found = false;

            List<DalResourceGroup> dalGroups = DAL.GetResourceGroups("dal");

            // Without braces, the break leaves only the inner loop, so the outer loop keeps
            // scanning groups, and a later group listing the same name overwrites manufacturer.
            foreach (DalResourceGroup group in dalGroups)
                foreach (string dalResourceName in group.DalResources)
                    if (dalResourceName == systemName)
                    {
                        manufacturer = DAL.GetDalResource(group.Name, systemName).Manufacturer;

                        found = true;

                        break;
                    }

            if (found && !string.IsNullOrEmpty(manufacturer))
            {
                // speakersPacks[manufacturer] throws when no pack is keyed by that manufacturer;
                // nulling the value and then removing the key drops the pack's reference to the
                // loaded data.
                if (speakersPacks[manufacturer].jsons.ContainsKey(systemName) && speakersPacks[manufacturer].jsons[systemName].ContainsKey("speakers"))
                {
                    speakersPacks[manufacturer].jsons[systemName]["speakers"] = null;
                    speakersPacks[manufacturer].jsons[systemName].Remove("speakers");
                }

                if (speakersPacks[manufacturer].csysOnResolution.ContainsKey(systemName))
                {
                    speakersPacks[manufacturer].csysOnResolution[systemName] = null;
                    speakersPacks[manufacturer].csysOnResolution.TryRemove(systemName, out _);
                }
            }

        }
        /// <summary>
        /// Lists, across every pack and ignoring CurrentClientPackKey, each system whose JSON
        /// currently holds a "speakers" entry plus every key of csysOnResolution; a system found in
        /// both places, or in more than one pack, appears more than once, in dictionary enumeration
        /// order.
        /// </summary>
        public List<string> GetSystemsInMemory()
        {
            List<string> systemsInMemory = new List<string>();

            foreach (var key in speakersPacks.Keys)
            {
                foreach (var s in speakersPacks[key].jsons.Keys)
                {
                    if (speakersPacks[key].jsons[s].ContainsKey("speakers"))
                    {
                        systemsInMemory.Add(s);
                    }
                }
                foreach (var s in speakersPacks[key].csysOnResolution.Keys)
                    systemsInMemory.Add(s);
            }

            return systemsInMemory;
        }
    }
}
