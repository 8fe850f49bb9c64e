using MISADEX.CR.CPL.SqLite;
using MISADEX.CR.CPL.Types.Dtos;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MISADEX.CR.CPL
{
    /// <summary>
    /// One speaker-pack resource: a system, a bar or a configuration, with its file's bytes.
    /// </summary>
    public class DalResource
    {
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public DalResourceDataTypes DataType { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// One speaker pack: a folder of resource files (NAME.json) and its SQLite cache (NAME.db).
    /// </summary>
    public class DalResourceGroup
    {
        public string Name { get; set; }
        public List<string> DalResources { get; set; }
        public List<string> DbResources { get; set; }
        public string DbResourcePath { get; set; }
    }

    /// <summary>
    /// Reads the speaker packs. A resource file is JSON:
    /// {"manufacturer":..,"type":"System|Bar|Configuration","date":..,"version":..,"data":{KEY:..}}
    /// where data holds "speakerinfo" and "speakers" for a system, "frames" for a bar and
    /// "configurations" for a configuration. All but "speakers" is the mechanical part that is
    /// cached in the pack's MechanicalInfo table.
    /// </summary>
    public static class DAL
    {
        public const string ResourceExtension = ".json";
        public const string DbExtension = ".db";

        private static string root = "dal";

        private static string GroupFolder(string groupName) => Path.Combine(root, groupName);

        private static string ResourceFile(string groupName, string name) => Path.Combine(GroupFolder(groupName), name + ResourceExtension);

        /// <summary>
        /// Each sub-folder of folder (relative to the program folder) is a group.
        /// </summary>
        public static List<DalResourceGroup> GetResourceGroups(string folder)
        {
            root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder);
            var groups = new List<DalResourceGroup>();
            if (!Directory.Exists(root))
                return groups;

            foreach (var dir in Directory.GetDirectories(root).OrderBy(d => d, StringComparer.Ordinal))
            {
                var name = Path.GetFileName(dir);
                groups.Add(new DalResourceGroup
                {
                    Name = name,
                    DalResources = Directory.GetFiles(dir, "*" + ResourceExtension).Select(Path.GetFileNameWithoutExtension).OrderBy(n => n, StringComparer.Ordinal).ToList(),
                    DbResources = Directory.GetFiles(dir, "*" + DbExtension).Select(Path.GetFileName).ToList(),
                    DbResourcePath = Path.Combine(dir, name + DbExtension)
                });
            }
            return groups;
        }

        public static bool DalFileExists(string groupName, string name)
        {
            return File.Exists(ResourceFile(groupName, name));
        }

        public static DateTime GetDalFileTimestamp(string groupName, string name)
        {
            return File.GetLastWriteTimeUtc(ResourceFile(groupName, name));
        }

        public static DalResource GetDalResource(string groupName, string name)
        {
            var data = File.ReadAllBytes(ResourceFile(groupName, name));
            var header = JObject.Parse(Encoding.UTF8.GetString(data));
            return new DalResource
            {
                Name = name,
                Manufacturer = (string)header["manufacturer"],
                DataType = (DalResourceDataTypes)Enum.Parse(typeof(DalResourceDataTypes), (string)header["type"]),
                Data = data
            };
        }

        /// <summary>
        /// The resource's data by key. In run mode "D" the speaker data ("speakers") is left out,
        /// to be loaded on demand. With a database path the mechanical part is written to the
        /// cache: "INSERT" adds a row, "UPDATE" rewrites row modelId.
        /// </summary>
        public static Dictionary<string, object> GetDalData(DalResource resource, string runMode, string dbPath, string groupName, string operation, int modelId)
        {
            var file = JObject.Parse(Encoding.UTF8.GetString(resource.Data));
            var data = (JObject)file["data"];
            var speakers = data[DalResourceDataTypes.speakers.ToString()];
            data.Remove(DalResourceDataTypes.speakers.ToString());

            if (!string.IsNullOrEmpty(dbPath))
            {
                var dto = new MechInfoDbDto
                {
                    ModelId = modelId,
                    ModelName = resource.Name,
                    ModelType = resource.DataType.ToString(),
                    ResourceGroup = groupName,
                    ModelDate = (string)file["date"] ?? string.Empty,
                    ModelVersion = (string)file["version"] ?? string.Empty,
                    ModelManufacturer = resource.Manufacturer,
                    DalFileTimestamp = SqLiteManager.DateTimeToUnixTime(GetDalFileTimestamp(groupName, resource.Name)),
                    MechPayload = data.ToString(Formatting.None)
                };
                var conn = SqLiteManager.CreateConnection(dbPath);
                if (conn != null)
                {
                    if (operation == "UPDATE")
                        SqLiteManager.UpdateMechData(conn, dto);
                    else
                        SqLiteManager.InsertMechData(conn, dto);
                    SqLiteManager.CloseConnection(conn);
                }
            }

            var result = ToDictionary(data);
            if (runMode != "D" && speakers != null)
                result[DalResourceDataTypes.speakers.ToString()] = Encoding.UTF8.GetBytes(speakers.ToString(Formatting.None));
            return result;
        }

        /// <summary>
        /// The resource's data from its cached row; outside run mode "D" the speaker data is read
        /// from the resource file.
        /// </summary>
        public static Dictionary<string, object> GetDalDataFromDb(string runMode, MechInfoDbDto dto)
        {
            var result = ToDictionary(JObject.Parse(dto.MechPayload));
            if (runMode != "D" && DalFileExists(dto.ResourceGroup, dto.ModelName))
            {
                var full = GetDalData(GetDalResource(dto.ResourceGroup, dto.ModelName), runMode, "", dto.ResourceGroup, "", dto.ModelId);
                if (full.ContainsKey(DalResourceDataTypes.speakers.ToString()))
                    result[DalResourceDataTypes.speakers.ToString()] = full[DalResourceDataTypes.speakers.ToString()];
            }
            return result;
        }

        private static Dictionary<string, object> ToDictionary(JObject data)
        {
            return data.Properties().ToDictionary(p => p.Name, p => (object)p.Value);
        }
    }
}
