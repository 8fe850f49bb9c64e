/*
 * Supplies localized text and objects from two ResourceManagers that are built once and kept in
 * static properties. One reads an UpdaterResources DLL picked by the installed UI language, and
 * one reads this assembly as a fallback. The DLL is looked up by a relative name, so it is
 * resolved against the current directory. FixCurrentDirectory points that directory at the
 * executing assembly's folder and needs to run before the first lookup for the DLL to be found
 * there.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;

namespace Matrox
{
    public class MatroxCommon
    {
        public static ResourceManager Resources { get; private set; }
        public static ResourceManager InternalResources { get; private set; }

        public static void FixCurrentDirectory()
        {
            //To resolve misreferenced directory for wine compile
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
        }

        public static object GetResourceObject(string resource, CultureInfo cultureInfo = null)
        {
            GetLocalizedResources();
            object obj = null;
            
            // A null culture uses the manager's current UI culture. A resource found in neither
            // manager returns a new empty object instead of null.
            obj = cultureInfo == null ?
                   Resources.GetObject(resource) : Resources.GetObject(resource, cultureInfo);
            
            if (obj == null)
            {
                obj = cultureInfo == null ?
                       InternalResources.GetObject(resource) : InternalResources.GetObject(resource, cultureInfo);
            }
            return obj ?? new object();
        }

        public static string GetResourceString(string resource)
        {
            GetLocalizedResources();
            string value = String.Empty;
            value = Resources.GetString(resource);
            // A blank or whitespace value also falls through to the internal resources, and a miss
            // in both gives an empty string.
            if (String.IsNullOrWhiteSpace(value))
            {
                value = InternalResources.GetString(resource);
            }
            return value ?? String.Empty;
        }

        public static void GetLocalizedResources()
        {
            // Loads once; while both managers are set, later calls return at once.
            if ((Resources != null) && (InternalResources != null))
            {
                return;
            }

            CultureInfo currentCulture = CultureInfo.InstalledUICulture;
            // Example: a French installed UI culture looks for UpdaterResources_fr.dll, then
            // UpdaterResources_en.dll, then UpdaterResources.dll. If none exists, LoadFrom throws.
            string resourcesDllFileName = @"UpdaterResources_" + currentCulture.TwoLetterISOLanguageName + ".dll";
            if (!File.Exists(resourcesDllFileName))
            {
                resourcesDllFileName = @"UpdaterResources_en.dll";
            }
            if (!File.Exists(resourcesDllFileName))
            {
                resourcesDllFileName = @"UpdaterResources.dll";
            }
            Assembly resourcesDll = Assembly.LoadFrom(resourcesDllFileName);

            Resources = new ResourceManager("Sv2Updater.Properties.Resources", resourcesDll);

            InternalResources = new ResourceManager("Sv2Updater.Properties.Resources", Assembly.GetExecutingAssembly());
        }

        public static ResourceManager GetLocalizedResourcesOld()
        {
            // Builds a new manager on every call, with no caching and no fallback to this
            // assembly's resources.
            CultureInfo currentCulture = CultureInfo.InstalledUICulture;
            string resourcesDllFileName = @"UpdaterResources_" + currentCulture.TwoLetterISOLanguageName + ".dll";
            if (!File.Exists(resourcesDllFileName))
            {
                resourcesDllFileName = @"UpdaterResources_en.dll";
            }
            if (!File.Exists(resourcesDllFileName))
            {
                resourcesDllFileName = @"UpdaterResources.dll";
            }
            Assembly resourcesDll = Assembly.LoadFrom(resourcesDllFileName);

            ResourceManager resourceManager = new ResourceManager("Sv2Updater.Properties.Resources", resourcesDll);

            return resourceManager;
        }
    }
}
