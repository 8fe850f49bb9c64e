using System;
using System.IO;

namespace MISADEX.SM
{
    /// <summary>
    /// Serves the acoustical-parameter tables (ambients, absorption materials, noise criteria),
    /// JSON files shipped in the acoustical-parameters folder of the program folder. Each table is
    /// read once and kept.
    /// </summary>
    public sealed class AcousticalParameterService
    {
        public const string Folder = "acoustical-parameters";

        private static readonly Lazy<AcousticalParameterService> instance = new Lazy<AcousticalParameterService>(() => new AcousticalParameterService());

        public static AcousticalParameterService Instance => instance.Value;

        private readonly Lazy<string> ambients = Table("ambients.json");
        private readonly Lazy<string> absorptionMaterials = Table("absorption-materials.json");
        private readonly Lazy<string> noiseCriteria = Table("noise-criteria.json");

        private AcousticalParameterService()
        {
        }

        public string GetAmbients() => ambients.Value;

        public string GetAbsorptionMaterials() => absorptionMaterials.Value;

        public string GetNoiseCriteria() => noiseCriteria.Value;

        private static Lazy<string> Table(string fileName)
        {
            return new Lazy<string>(() => File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Folder, fileName)));
        }
    }
}
