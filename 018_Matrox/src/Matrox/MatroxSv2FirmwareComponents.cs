/*
 * Loads firmware update packages from XML manifests and checks that the files they name are
 * present and intact. It also answers version and targeting questions during an update.
 * ReadContentsFile scans a folder and passes each manifest that has a matching .sig file to
 * ReadFile. ReadFile builds the component objects, fills in derived values such as hashes, sizes,
 * version commands and regenerated PPM images, and applies an optional .oem override.
 * ValidateComponents then checks support files and component files against their declared sizes
 * and MD5 or SHA-256 values through GetFileInfo. Files that pass are kept in static caches shared
 * by every instance, each guarded by its own ReaderWriterLockSlim.
 */
#region using
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Xml;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace Matrox
{
	public class MatroxSv2FirmwareComponents
	{
		#region Member Data

		protected static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public static bool ForceScpFileCopy = false;

		#region File System Cache
		/// <summary>
		/// Components whose update file already passed a size and hash check, looked up by
		/// UpdateFileName so later ValidateComponents calls skip files they have already checked;
		/// static, so every instance shares it.
		/// </summary>
		private static List<FirmwareComponent> validatedComponentCacheList = new List<FirmwareComponent>();
		private static System.Threading.ReaderWriterLockSlim validatedComponentCacheListLocker = new System.Threading.ReaderWriterLockSlim();
		/// <summary>
		/// Support files that already passed validation, looked up by Name; shared across instances
		/// in the same way as the component cache.
		/// </summary>
		private static List<SupportFile> validatedSupportFileCacheList = new List<SupportFile>();
		private static System.Threading.ReaderWriterLockSlim validatedSupportFileCacheListLocker = new System.Threading.ReaderWriterLockSlim();

		/// <summary>
		/// Lowercase MD5 hex strings keyed by the exact path string passed to GetFileInfo; once a
		/// path is in the list, its cached value is returned for the rest of the process even if
		/// the file later changes.
		/// </summary>
		private static List<NameValuePair> fileMd5List = new List<NameValuePair>();
		private static System.Threading.ReaderWriterLockSlim fileMd5ListLocker = new System.Threading.ReaderWriterLockSlim();
		/// <summary>
		/// Same cache for SHA-256 hex strings; the MD5 and SHA-256 lists are searched and filled
		/// separately, so one file can appear in both.
		/// </summary>
		private static List<NameValuePair> fileSha256List = new List<NameValuePair>();
		private static System.Threading.ReaderWriterLockSlim fileSha256ListLocker = new System.Threading.ReaderWriterLockSlim();
		#endregion
		#endregion

		#region subclasses
		/// <summary>
		/// ReadFile sets these from PRIMARYCOMPONENT and OPTIONALCOMPONENT, and otherwise leaves
		/// the default Required; a later PRIMARYCOMPONENT demotes earlier listed primaries to
		/// Required, and if none is marked the last listed component is promoted.
		/// </summary>
		public enum Importance
		{
			Required,
			Primary,
			Optional
		}

		/// <summary>
		/// ReadFile maps PASSWORD text case-insensitively: "default" gives Default, "control" gives
		/// Control and any other text gives Full; None remains only when the manifest has no
		/// PASSWORD element.
		/// </summary>
		public enum PasswordSupport
		{
			None,
			Default,
			Full,
			Control
		}

		/// <summary>
		/// Parsed from the text "NOTEQUAL" or "EQUALORGREATER" (any case); any other value leaves
		/// the default Equals.
		/// </summary>
		public enum UpdateToCondition
		{
			Equals,
			DoesNotEqual,
			EqualOrGreaterVersion
		}

		/// <summary>
		/// Everything ReadFile learns from one manifest. The constructor creates every list except
		/// CompleteFirmwareComponentList, which only ReadFile and Copy assign.
		/// </summary>
		public class UpdatePackageContents
		{
			public UpdatePackageContents()
			{
				FirmwareComponentList = new List<FirmwareComponent>();
				SupportFileList = new List<SupportFile>();
				ProductIdentifierList = new List<string>();
				ExcludedPcbRevisionList = new List<string>();
				OriginalProductInformation = new CustomizableInformation();
				OemProductInformation = new CustomizableInformation();
				ServicesToStopBeforeUpdate = new List<string>();
				ServicesToStartBeforeUpdate = new List<string>();
				CommandsToRunBeforeUpdate = new List<string>();
			}

			public string FileName { get; set; }
			/// <summary>
			/// ReadFile opens the manifest read-only and keeps the stream here; FileStream opened
			/// this way shares only reading, so other handles cannot write the file while it stays
			/// open.
			/// </summary>
			public System.IO.FileStream FileLock { get; set; }
			/// <summary>
			/// Taken from the first VERSION of the Primary component, or else from the first
			/// version of the first listed component.
			/// </summary>
			public string Version { get; set; }
			public PasswordSupport PasswordProtected { get; set; }
			public List<string> ProductIdentifierList { get; set; }
			public List<string> ExcludedPcbRevisionList { get; set; }
			public string UnbrandedProductIdentifier { get; set; }
			/// <summary>
			/// Parsed with Convert.ToInt32; non-numeric text throws out of ReadFile, whose try
			/// block has only a finally.
			/// </summary>
			public int MaximumHardwareVersion { get; set; }
			public int MinimumHardwareVersion { get; set; }
			public string DevicePath { get; set; }
			public List<FirmwareComponent> FirmwareComponentList { get; set; }
			/// <summary>
			/// Built by ReadFile after components that failed their file checks are removed; it
			/// holds the same objects as FirmwareComponentList, and GetRequiredFilesList walks it
			/// when includeAllComponentFiles is true.
			/// </summary>
			public List<FirmwareComponent> CompleteFirmwareComponentList { get; set; }
			public List<SupportFile> SupportFileList { get; set; }
			#region oem information
			/// <summary>
			/// The OEM value wins only when it is not null, empty or whitespace; otherwise the
			/// manifest's own value is returned. Manufacturer, ManufacturerUrl and ModelUrl follow
			/// the same rule.
			/// </summary>
			public string UpnpIdentifier
			{
				get
				{
					if (string.IsNullOrWhiteSpace(OemProductInformation.UpnpIdentifier)) return OriginalProductInformation.UpnpIdentifier;
					return OemProductInformation.UpnpIdentifier;
				}
			}
			public string Manufacturer
			{
				get
				{
					if (string.IsNullOrWhiteSpace(OemProductInformation.Manufacturer)) return OriginalProductInformation.Manufacturer;
					return OemProductInformation.Manufacturer;
				}
			}
			public string ManufacturerUrl
			{
				get
				{
					if (string.IsNullOrWhiteSpace(OemProductInformation.ManufacturerUrl)) return OriginalProductInformation.ManufacturerUrl;
					return OemProductInformation.ManufacturerUrl;
				}
			}
			/// <summary>
			/// Decided by count rather than by a whitespace test: any OEM entry replaces the whole
			/// original list.
			/// </summary>
			public List<string> ModelList
			{
				get
				{
					if (OemProductInformation.ModelList.Count > 0) return OemProductInformation.ModelList;
					return OriginalProductInformation.ModelList;
				}
			}
			public string ModelUrl
			{
				get
				{
					if (string.IsNullOrWhiteSpace(OemProductInformation.ModelUrl)) return OriginalProductInformation.ModelUrl;
					return OemProductInformation.ModelUrl;
				}
			}
			/// <summary>
			/// Filled by ReadFile from top-level manifest elements, with UpnpIdentifier defaulting
			/// to "mono-upnp-sv2" when absent.
			/// </summary>
			public CustomizableInformation OriginalProductInformation { get; set; }
			/// <summary>
			/// Stays as constructed, so every getter above falls back to the original, unless
			/// ReadFile accepts an .oem file.
			/// </summary>
			public CustomizableInformation OemProductInformation { get; set; }
			#endregion
			/// <summary>
			/// Filled from BEFOREUPDATE children; both SERVICE and STOPSERVICE entries land here.
			/// </summary>
			public List<string> ServicesToStopBeforeUpdate { get; set; }
			public List<string> ServicesToStartBeforeUpdate { get; set; }
			public List<string> CommandsToRunBeforeUpdate { get; set; }
			public bool RequiresEula { get; set; }
			public bool NewServiceStack { get; set; }
			/// <summary>
			/// A second package read recursively by ReadFile from the file named in
			/// PREREQUISITEUPDATE, relative to the same source folder.
			/// </summary>
			public UpdatePackageContents PreRequisiteUpdatePackage { get; set; }
			public string PreRequisiteUpdateVersion { get; set; }
			public UpdateToCondition PreRequisiteUpdateToCondition { get; set; }
			public override string ToString()
			{
				return FileName;
			}
		}

		/// <summary>
		/// A file that must ship with the package; ReadFile keeps only entries that have both a
		/// name and an MD5 value, and ValidateComponents prefers SHA256 when it is present.
		/// </summary>
		public class SupportFile
		{
			public string Name { get; set; }
			public long Size { get; set; }
			public string MD5 { get; set; }
			public string SHA256 { get; set; }
			/// <summary>
			/// Set by ValidateComponents just before hashing and left open afterwards.
			/// </summary>
			public System.IO.FileStream FileLock { get; set; }
			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// The constructor gives every string and list a non-null value so the parser can append
		/// without checks; the update condition defaults to Equals, and AppendIndex is later
		/// defaulted to true by ReadFile.
		/// </summary>
		public class FirmwareComponent
		{
			public FirmwareComponent()
			{
				Name = string.Empty;
				Tag = string.Empty;
				VersionList = new List<string>();
				RequiredAfterList = new List<string>();
				RequiredBeforeList = new List<string>();
				ContainsList = new List<string>();
				ChildPrototypeList = new List<FirmwareComponent>();
				ChildIndex = string.Empty;
				RequiresUpdateCondition = UpdateToCondition.Equals;
				DeleteEntry = new List<string>();
			}
			#region Fields
			public string Name { get; set; }
			public string FriendlyName { get; set; }
			public string Tag { get; set; }
			public string TargetDeviceIdentifier { get; set; }
			public string Group { get; set; }
			public string Path { get; set; }
			public long Size { get; set; }
			/// <summary>
			/// ReadFile may replace the first entry with a computed value when it reads "%filemd5%"
			/// or when the component is one of the EDID script components.
			/// </summary>
			public List<string> VersionList { get; set; }
			public UpdateToCondition RequiresUpdateCondition { get; set; }
			public bool UnknownVersionDetected { get; set; }
			public Importance ComponentImportance { get; set; }
			public string UpdateFileName { get; set; }
			public string UpdateFileMD5 { get; set; }
			public string UpdateFileSha256 { get; set; }
			public bool CanBePerformedLater { get; set; }
			public List<string> RequiredBeforeList { get; set; }
			public int RequiredBeforeIndex { get; set; }
			public List<string> RequiredAfterList { get; set; }
			public bool MustUpdateWhileCurrentBoot { get; set; }
			public bool MustUpdateWhileNotCurrentBoot { get; set; }
			public int Percentage { get; set; }
			/// <summary>
			/// Parsed from WEIGHT; ReadFile turns 0 into 1, so every parsed component has a
			/// non-zero weight unless WEIGHT was negative.
			/// </summary>
			public int Weight { get; set; }
			public bool SkipValidation { get; set; }
			public List<string> ContainsList { get; set; }
			/// <summary>
			/// Prototype components, those with a PROTOTYPE command, that CHILD entries referenced
			/// by name; only prototypes declared earlier in the manifest can be found.
			/// </summary>
			public List<FirmwareComponent> ChildPrototypeList { get; set; }
			public string PrototypeIndexListCommand { get; set; }
			public bool ChildrenFound { get; set; }
			public string ChildIndex { get; set; }
			public bool CanDetectChildrenWhenOutdated { get; set; }
			public bool AppendParentName { get; set; }
			public bool AppendIndex { get; set; }
			public bool RebootAfterUpdate { get; set; }
			public bool RebootRequired { get; set; }
			public bool FileRequiredToGetVersion { get; set; }
			public bool Completed { get; set; }
			public System.IO.FileStream FileLock { get; set; }
			public bool Sign { get; set; }
			public List<string> DeleteEntry { get; set; }
			public bool RequiresComponentNameFileToExist { get; set; }
			public bool UpdateCausesReboot { get; set; }
			public bool AddedByParent { get; set; }
			#endregion
			#region Create a copy
			/// <summary>
			/// Builds a new object of the same concrete subclass and copies the declared settings.
			/// VersionList and ServiceNameList are copied element by element. ChildPrototypeList,
			/// ContainsList, RequiredAfterList, RequiredBeforeList, DeleteEntry and
			/// FilesToPreserveList are shared with the source. Runtime fields such as Completed,
			/// ChildrenFound, UnknownVersionDetected, RebootRequired, AddedByParent and FileLock
			/// keep their defaults.
			/// </summary>
			public static FirmwareComponent Copy(FirmwareComponent copyFromComponent)
			{
				FirmwareComponent component = null;
				// The type tests go from the most specific type outward; a plain
				// FileSystemComponent test would also match FileSystemImageComponent and
				// ScriptComponent because both derive from it.
				if (copyFromComponent is PartitionInformation)
				{
					component = new PartitionInformation();
				}
				else if (copyFromComponent is FileSystemImageComponent || copyFromComponent is FileSystemComponent || copyFromComponent is ScriptComponent)
				{
					// Inside this branch the two subclasses are picked first, so the final else
					// only sees a plain FileSystemComponent; the shared FileSystemComponent fields
					// are then copied for all three.
					if (copyFromComponent is FileSystemImageComponent)
					{
						component = new FileSystemImageComponent();
						(component as FileSystemImageComponent).ExtractedSize = (copyFromComponent as FileSystemImageComponent).ExtractedSize;
						(component as FileSystemImageComponent).FilesToPreserveList = (copyFromComponent as FileSystemImageComponent).FilesToPreserveList;
					}
					else if (copyFromComponent is ScriptComponent)
					{
						component = new ScriptComponent();
						(component as ScriptComponent).Command = (copyFromComponent as ScriptComponent).Command;
					}
					else
					{
						component = new FileSystemComponent();
						(component as FileSystemComponent).FilesToPreserveList = (copyFromComponent as FileSystemComponent).FilesToPreserveList;
					}
					(component as FileSystemComponent).VersionCommand = (copyFromComponent as FileSystemComponent).VersionCommand;
					(component as FileSystemComponent).LegacyVersionCommand = (copyFromComponent as FileSystemComponent).LegacyVersionCommand;
					(component as FileSystemComponent).MountFolder = (copyFromComponent as FileSystemComponent).MountFolder;
					(component as FileSystemComponent).RpmInstalledFile = (copyFromComponent as FileSystemComponent).RpmInstalledFile;
					(component as FileSystemComponent).RpmPackageName = (copyFromComponent as FileSystemComponent).RpmPackageName;
					(component as FileSystemComponent).RpmExtraParameters = (copyFromComponent as FileSystemComponent).RpmExtraParameters;
				}
				else if (copyFromComponent is NetworkAddress)
				{
					component = new NetworkAddress();
					(component as NetworkAddress).MacAddress = (copyFromComponent as NetworkAddress).MacAddress;
					(component as NetworkAddress).CurrentAddress = (copyFromComponent as NetworkAddress).CurrentAddress;
				}
				else if (copyFromComponent is ServiceComponent)
				{
					component = new ServiceComponent();
					// The new ServiceComponent already has an empty list from its constructor, so
					// names are appended instead of replacing the list.
					foreach (string serviceName in (copyFromComponent as ServiceComponent).ServiceNameList)
					{
						(component as ServiceComponent).ServiceNameList.Add(serviceName);
					}
				}
				else
				{
					component = new FirmwareComponent();
				}
				#region component itself
				component.AppendParentName = copyFromComponent.AppendParentName;
				component.AppendIndex = copyFromComponent.AppendIndex;
				component.CanBePerformedLater = copyFromComponent.CanBePerformedLater;
				component.CanDetectChildrenWhenOutdated = copyFromComponent.CanDetectChildrenWhenOutdated;
				component.ChildIndex = copyFromComponent.ChildIndex;
				// The prototype list is shared, so adding a child to the copy also adds it to the
				// source component.
				component.ChildPrototypeList = copyFromComponent.ChildPrototypeList;
				component.ComponentImportance = copyFromComponent.ComponentImportance;
				component.ContainsList = copyFromComponent.ContainsList;
				component.Group = copyFromComponent.Group;
				component.MustUpdateWhileCurrentBoot = copyFromComponent.MustUpdateWhileCurrentBoot;
				component.MustUpdateWhileNotCurrentBoot = copyFromComponent.MustUpdateWhileNotCurrentBoot;
				component.Name = copyFromComponent.Name;
				component.FriendlyName = copyFromComponent.FriendlyName;
				component.Tag = copyFromComponent.Tag;
				component.Path = copyFromComponent.Path;
				component.Percentage = copyFromComponent.Percentage;
				component.PrototypeIndexListCommand = copyFromComponent.PrototypeIndexListCommand;
				component.RequiredAfterList = copyFromComponent.RequiredAfterList;
				component.TargetDeviceIdentifier = copyFromComponent.TargetDeviceIdentifier;
				component.RequiresComponentNameFileToExist = copyFromComponent.RequiresComponentNameFileToExist;
				component.Size = copyFromComponent.Size;
				component.SkipValidation = copyFromComponent.SkipValidation;
				component.UpdateFileMD5 = copyFromComponent.UpdateFileMD5;
				component.UpdateFileSha256 = copyFromComponent.UpdateFileSha256;
				component.UpdateFileName = copyFromComponent.UpdateFileName;
				// Copied one by one into the list the constructor created, so rewriting
				// VersionList[0] on the copy leaves the source's versions alone.
				foreach (string version in copyFromComponent.VersionList)
				{
					component.VersionList.Add(version);
				}
				component.RequiresUpdateCondition = copyFromComponent.RequiresUpdateCondition;
				component.Weight = copyFromComponent.Weight;
				component.RequiredBeforeList = copyFromComponent.RequiredBeforeList;
				component.RebootAfterUpdate = copyFromComponent.RebootAfterUpdate;
				component.FileRequiredToGetVersion = copyFromComponent.FileRequiredToGetVersion;
				component.RequiredBeforeIndex = copyFromComponent.RequiredBeforeIndex;
				component.Sign = copyFromComponent.Sign;
				component.DeleteEntry = copyFromComponent.DeleteEntry;
				component.UpdateCausesReboot = copyFromComponent.UpdateCausesReboot;
				#endregion

				return component;
			}
			#endregion
			public override string ToString()
			{
				return Name;
			}
		}

		/// <summary>
		/// Created for FILESYSTEM elements and the base of FILESYSTEMIMAGE and RUN components; its
		/// VersionCommand may contain %filesize% and %blocksize%, which ReadFile replaces once the
		/// file size is known.
		/// </summary>
		public class FileSystemComponent : FirmwareComponent
		{
			public FileSystemComponent()
			{
				FilesToPreserveList = new List<string>();
			}
			public string VersionCommand { get; set; }
			public string LegacyVersionCommand { get; set; }
			public string MountFolder { get; set; }
			public List<string> FilesToPreserveList { get; set; }
			public string RpmInstalledFile { get; set; }
			public string RpmPackageName { get; set; }
			public string RpmExtraParameters { get; set; }
		}

		/// <summary>
		/// Created for FILESYSTEMIMAGE elements; ExtractedSize comes from EXTRACTEDSIZE.
		/// </summary>
		public class FileSystemImageComponent : FileSystemComponent
		{
			public long ExtractedSize { get; set; }
		}

		/// <summary>
		/// Created for RUN elements; Command comes from COMMAND and, for EDID components, supplies
		/// the file name used to compute the version.
		/// </summary>
		public class ScriptComponent : FileSystemComponent
		{
			public string Command { get; set; }
		}

		/// <summary>
		/// Created for PARTITION elements.
		/// </summary>
		public class PartitionInformation : FirmwareComponent
		{
			public PartitionInformation()
			{
			}
		}

		/// <summary>
		/// Created for NETWORK elements, which ReadFile marks SkipValidation.
		/// </summary>
		public class NetworkAddress : FirmwareComponent
		{
			public string CurrentAddress { get; set; }
			public string MacAddress { get; set; }
			public NetworkAddress()
			{
			}
		}

		/// <summary>
		/// Created for SERVICE elements inside a component; SERVICENAME children fill the list.
		/// </summary>
		public class ServiceComponent : FirmwareComponent
		{
			public ServiceComponent()
			{
				ServiceNameList = new List<string>();
			}
			public List<string> ServiceNameList { get; set; }
		}
		#endregion

		/// <summary>
		/// Returns false at once for a blank current version. For DoesNotEqual, the result starts
		/// true and each listed version is ANDed in, so it matches only when the current version
		/// differs from all of them. For the other conditions, it starts false and is ORed, so any
		/// single listed version is enough. An empty VersionList therefore gives true for
		/// DoesNotEqual and false otherwise. Example: versions {"1.2","1.3"} and current "1.4" give
		/// true under DoesNotEqual and false under Equals.
		/// </summary>
		public static bool ComponentVersionMatch(FirmwareComponent firmwareComponent, string currentVersion)
		{
			if (string.IsNullOrWhiteSpace(currentVersion))
			{
				return false;
			}
			bool matches = firmwareComponent.RequiresUpdateCondition == UpdateToCondition.DoesNotEqual ? true : false;
			foreach (string version in firmwareComponent.VersionList)
			{
				if (firmwareComponent.RequiresUpdateCondition == UpdateToCondition.DoesNotEqual)
				{
					matches &= VersionMatchesCondition(version, currentVersion, firmwareComponent.RequiresUpdateCondition);
				}
				else
				{
					matches |= VersionMatchesCondition(version, currentVersion, firmwareComponent.RequiresUpdateCondition);
				}
			}
			return matches;
		}

		/// <summary>
		/// Compares one listed version against the device's current version under one condition.
		/// Equals and DoesNotEqual use exact ordinal string comparison, and unknown enum values
		/// fall into the Equals case.
		/// </summary>
		public static bool VersionMatchesCondition(string componentVersion, string currentVersion, UpdateToCondition condition)
		{
			bool matches = false;
			switch (condition)
			{
				case UpdateToCondition.DoesNotEqual:
					// A null or empty current version also counts as not equal.
					matches = currentVersion != componentVersion || string.IsNullOrEmpty(currentVersion);
					break;
				case UpdateToCondition.EqualOrGreaterVersion:
					#region equal or greater
					// Starts true so that fully equal versions count as a match; it is cleared
					// only when a component part is larger.
					bool versionIsHigher = true;
					// A null current version would throw here; ComponentVersionMatch filters blank
					// values before calling.
					string[] currentVersionSplit = currentVersion.Split('.');
					string[] finishedVersionSplit = componentVersion.Split('.');
					// The shorter version is padded with zeros: "1.2" against "1.2.0" compares
					// 1=1, 2=2, 0=0 and matches.
					int largestLength = currentVersionSplit.Length > finishedVersionSplit.Length ? currentVersionSplit.Length : finishedVersionSplit.Length;
					for (int i = 0; i < largestLength; i++)
					{
						int currentSubVersion = 0;
						int finishedSubVersion = 0;
						if (i < currentVersionSplit.Length)
						{
							// Non-numeric parts fail TryParse and count as 0, so "1.x" compares
							// like "1.0".
							int.TryParse(currentVersionSplit[i], out currentSubVersion);
						}
						if (i < finishedVersionSplit.Length)
						{
							int.TryParse(finishedVersionSplit[i], out finishedSubVersion);
						}
						// Comparison goes left to right and stops at the first difference. Current
						// "1.10" against component "1.9" stops on 10 > 9 and matches; current
						// "1.2" against component "1.3" stops on 3 > 2 and does not.
						if (finishedSubVersion > currentSubVersion)
						{
							versionIsHigher = false;
							break;
						}
						if (finishedSubVersion < currentSubVersion)
						{
							break;
						}
					}
					if (versionIsHigher)
					{
						matches = true; ;
					}
					break;
					#endregion
				case UpdateToCondition.Equals:
				default:
					if (currentVersion == componentVersion)
					{
						matches = true;
					}
					break;
			}
			return matches;
		}

		/// <summary>
		/// Lists the bare file names to copy for a package: manifest, signature, optional .oem,
		/// support files (or three fixed tool files when the manifest lists none), and each
		/// component's update file plus files of its child prototypes. totalFileSize adds only the
		/// declared sizes of support files and components and the real lengths of index-expanded
		/// files; the manifest, signature, .oem, fixed tools and FILEREQUIRED files are not
		/// counted.
		/// </summary>
		public static List<string> GetRequiredFilesList(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents, string sourceFolder, bool includeAllComponentFiles, out long totalFileSize)
		{
			totalFileSize = 0;
			var fileList = new List<string>();
			fileList.Add(fileContents.FileName);
			string signatureFile = fileContents.FileName;
			bool usingOldPrq = false;
			// A ".prq" manifest has its suffix moved behind ".sig": "update.prq" gives
			// "update.sig.prq" and looks for "update.oem", while "update.xml" gives
			// "update.xml.sig" and "update.xml.oem", the same name ReadFile checks.
			if (signatureFile.EndsWith(".prq"))
			{
				signatureFile = signatureFile.Substring(0, signatureFile.Length - 4);
				usingOldPrq = true;
			}
			string signatureFullFile = signatureFile + ".sig" + (usingOldPrq ? ".prq" : string.Empty);
			fileList.Add(signatureFullFile);
			// sourceFolder is joined by plain concatenation, so it must end with a directory
			// separator; ReadFile and ValidateComponents join paths the same way.
			if (File.Exists(sourceFolder + signatureFile + ".oem"))
			{
				fileList.Add(signatureFile + ".oem");
			}
			if (fileContents.SupportFileList.Count > 0)
			{
				foreach (SupportFile file in fileContents.SupportFileList)
				{
					fileList.Add(file.Name);
					totalFileSize += file.Size;
				}
			}
			else
			{
				// Used when the manifest declares no SUPPORTFILE entries; none of these three
				// files adds to totalFileSize.
				fileList.Add("Tools.tar.gz");
				fileList.Add("log4net.dll");
				fileList.Add("LocalUpdater.exe");
			}

			if (includeAllComponentFiles)
			{
				foreach (FirmwareComponent component in fileContents.CompleteFirmwareComponentList)
				{
					// The component name is tested as a path relative to the current working
					// directory, as in IsComponentTargetedMatch, not relative to sourceFolder.
					if (component.RequiresComponentNameFileToExist && File.Exists(component.Name))
					{
						fileList.Add(component.Name);
					}
					if (!string.IsNullOrWhiteSpace(component.UpdateFileName))
					{
						fileList.Add(component.UpdateFileName);
						totalFileSize += component.Size;
						// AddChildComponentFiles gets the same component. For a plain name its
						// Contains check finds the entry just added, so the name and size are not
						// counted twice; for a %index% name it adds the matching indexed files.
						AddChildComponentFiles(fileList, component, sourceFolder, ref totalFileSize);
					}
				}
			}
			else
			{
				// Without includeAllComponentFiles only the current FirmwareComponentList is
				// walked; otherwise this follows the same steps as the branch above.
				foreach (FirmwareComponent component in fileContents.FirmwareComponentList)
				{
					if (component.RequiresComponentNameFileToExist && File.Exists(component.Name))
					{
						fileList.Add(component.Name);
					}
					if (!string.IsNullOrWhiteSpace(component.UpdateFileName))
					{
						fileList.Add(component.UpdateFileName);
						totalFileSize += component.Size;
						AddChildComponentFiles(fileList, component, sourceFolder, ref totalFileSize);
					}
				}
			}
			return fileList;
		}

		/// <summary>
		/// Recursively adds the update files of a component and its child prototypes. A name
		/// containing %index% becomes a wildcard: "edid%index%.bin" turns into "edid*.bin" and
		/// matches edid0.bin, edid1.bin and so on. Each match is added once, with its real length
		/// on disk added to the total.
		/// </summary>
		private static void AddChildComponentFiles(List<string> fileList, FirmwareComponent firmwareComponent, string sourceFolder, ref long totalFileSize)
		{
			string updateFileName = firmwareComponent.UpdateFileName;
			if (!string.IsNullOrWhiteSpace(updateFileName))
			{
				if (updateFileName.Contains("%index%"))
				{
					updateFileName = updateFileName.Replace("%index%", "*");
					string[] filePathList = null;
					try
					{
						filePathList = Directory.GetFiles(sourceFolder, updateFileName);
					}
					catch
					{
					}
					// A null list means the first search threw, for instance because sourceFolder
					// is missing; the search is then repeated in the directory of the running
					// assembly.
					if (filePathList == null)
					{
						try
						{
							string directoryPath = System.Reflection.Assembly.GetExecutingAssembly().Location;
							// Keeps the directory part including its trailing separator, so
							// Directory.GetFiles gets a folder path.
							directoryPath = directoryPath.Substring(0, directoryPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
							filePathList = Directory.GetFiles(directoryPath, updateFileName);
						}
						catch
						{
						}
					}
					foreach (string file in filePathList)
					{
						// Only the bare file name is stored, matching the other entries, which are
						// all names relative to the source folder.
						string fileName = file.Substring(file.LastIndexOf(Path.DirectorySeparatorChar) + 1);
						if (!fileList.Contains(fileName))
						{
							fileList.Add(fileName);
							FileInfo fileInfo = new FileInfo(file);
							totalFileSize += fileInfo.Length;
						}
					}
				}
				else
				{
					// Skipped when a name is already present, so a prototype shared by several
					// parents is counted once.
					if (!fileList.Contains(firmwareComponent.UpdateFileName))
					{
						fileList.Add(firmwareComponent.UpdateFileName);
						totalFileSize += firmwareComponent.Size;
					}
				}
			}
			foreach (FirmwareComponent child in firmwareComponent.ChildPrototypeList)
			{
				AddChildComponentFiles(fileList, child, sourceFolder, ref totalFileSize);
			}
		}

		/// <summary>
		/// Matches when the parent's name is a substring of the child name, so parent "DSP" matches
		/// "DSP_2", and a parent with an empty name matches any child. Otherwise the prototype tree
		/// is searched depth-first, stopping at the first hit.
		/// </summary>
		public static bool ComponentContainsChildRecursive(FirmwareComponent parentComponent, string childComponentName)
		{
			bool foundChildName = false;
			if (childComponentName.Contains(parentComponent.Name))
			{
				foundChildName = true;
			}
			else if (parentComponent.ChildPrototypeList.Count > 0)
			{
				foreach (FirmwareComponent child in parentComponent.ChildPrototypeList)
				{
					foundChildName = ComponentContainsChildRecursive(child, childComponentName);
					if (foundChildName)
					{
						break;
					}
				}
			}
			return foundChildName;
		}

		/// <summary>
		/// Model entries look like "subsystem::model" or a plain model name. With exactly one entry
		/// it is used whatever subSystemID is: the part after "::" if present, else the whole
		/// entry. With several entries the first one whose prefix equals subSystemID, ignoring
		/// case, wins: ["1A2B::Model X","3C4D::Model Y"] with "3c4d" gives "Model Y". An empty list
		/// or no match returns defaultName.
		/// </summary>
		public static string GetModelFromList(List<string> modelList, string subSystemID, string defaultName)
		{
			string modelName = defaultName;
			if (modelList.Count == 1)
			{
				string[] modelSplit = modelList[0].Split(new string[] { "::" }, StringSplitOptions.None);
				if (modelSplit.Length == 1)
				{
					modelName = modelList[0];
				}
				else
				{
					modelName = modelSplit[1];
				}
			}
			else
			{
				foreach (string modelEntry in modelList)
				{
					string[] modelSplit = modelEntry.Split(new string[] { "::" }, StringSplitOptions.RemoveEmptyEntries);
					if (modelSplit[0].ToUpper() == subSystemID.ToUpper())
					{
						modelName = modelSplit[1];
						break;
					}
				}
			}
			return modelName;
		}


		#region new File Size and Hash
		/// <summary>
		/// Returns the file length and its lowercase hex MD5 or SHA-256, reusing the per-path cache
		/// when it can. The configuration file named by the resource string is neither looked up
		/// nor stored, so it is rehashed on every call. If opening or hashing fails, the hash is
		/// "BAD", which can never equal a declared hex value, so validation of that file fails.
		/// </summary>
		public static void GetFileInfo(string filePath, bool useSha256, out long fileSize, out string fileHash)
		{
			fileSize = 0;
			fileHash = string.Empty;
			bool foundEntry = false;

			FileInfo fileInfo = new System.IO.FileInfo(filePath);
			fileSize = fileInfo.Length;
			bool addNewEntry = true;
			// The initial true is replaced at once; only files whose path does not end with the
			// configuration file name use the cache and its lock.
			addNewEntry = !filePath.EndsWith(MatroxCommon.GetResourceString("ConfigurationFileName"));
			if (addNewEntry)
			{
				if (useSha256)
				{
					// The upgradeable read lock is held from the lookup until after any insert,
					// and only one thread can hold it at a time, so two callers cannot both miss
					// the same path and add it twice; hashing under one algorithm runs one call at
					// a time.
					fileSha256ListLocker.EnterUpgradeableReadLock();
					foreach (NameValuePair nvp in fileSha256List)
					{
						if (nvp.Name == filePath)
						{
							fileHash = nvp.Value;
							foundEntry = true;
							break;
						}
					}
				}
				else
				{
					fileMd5ListLocker.EnterUpgradeableReadLock();
					foreach (NameValuePair nvp in fileMd5List)
					{
						if (nvp.Name == filePath)
						{
							fileHash = nvp.Value;
							foundEntry = true;
							break;
						}
					}
				}
			}
			if (foundEntry == false)
			{
				#region create hash and update File Hash List
				try
				{
					// Read access with the default read sharing, so the handle ValidateComponents
					// keeps in FileLock does not block this open.
					System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
					if (useSha256)
					{
						System.Security.Cryptography.SHA256 sha256 = SHA256.Create();
						byte[] shaHashBytes = sha256.ComputeHash(fileStream);
						foreach (byte b in shaHashBytes)
						{
							// Each byte becomes two lowercase hex digits, giving 32 characters for
							// MD5 and 64 for SHA-256.
							fileHash += b.ToString("x2");
						}
					}
					else
					{
						System.Security.Cryptography.MD5 md5 = MD5.Create();
						byte[] md5HashBytes = md5.ComputeHash(fileStream);
						foreach (byte b in md5HashBytes)
						{
							fileHash += b.ToString("x2");
						}
					}

					fileStream.Close();
					if (addNewEntry)
					{
						if (useSha256)
						{
							// Entering the write lock while holding the upgradeable read lock is
							// the supported upgrade path of ReaderWriterLockSlim.
							fileSha256ListLocker.EnterWriteLock();
							fileSha256List.Add(new NameValuePair(filePath, fileHash));
							fileSha256ListLocker.ExitWriteLock();
						}
						else
						{
							fileMd5ListLocker.EnterWriteLock();
							fileMd5List.Add(new NameValuePair(filePath, fileHash));
							fileMd5ListLocker.ExitWriteLock();
						}
					}
				}
				#endregion
				catch
				{
					// A failed hash is not cached, so a later call tries the file again.
					fileHash = "BAD";
				}
			}
			// The release uses the same addNewEntry test as the acquire above, so a lock is
			// released only when one was taken.
			if (addNewEntry)
			{
				if (useSha256)
				{
					fileSha256ListLocker.ExitUpgradeableReadLock();
				}
				else
				{
					fileMd5ListLocker.ExitUpgradeableReadLock();
				}
			}
		}
		#endregion

		/// <summary>
		/// Checks every support file, then each component file with a concrete name, stopping at
		/// the first failure. A package with no firmware components never passes. Files already in
		/// the static caches are skipped, and files that pass are added. Each failure is reported
		/// through updateDelegate with -1 and to the console, but only when a delegate is given.
		/// </summary>
		public bool ValidateComponents(string sourceFolder, MatroxSv2FirmwareComponents.UpdatePackageContents updatePackage, UpdateDelegate updateDelegate)
		{
			bool passed = updatePackage.FirmwareComponentList.Count > 0;
			foreach (MatroxSv2FirmwareComponents.SupportFile supportFile in updatePackage.SupportFileList)
			{
				bool entryExists = false;
				// The upgradeable lock spans lookup, hashing and insert, as in GetFileInfo, so
				// only one thread checks a support file at a time.
				validatedSupportFileCacheListLocker.EnterUpgradeableReadLock();
				foreach (MatroxSv2FirmwareComponents.SupportFile cachedSupportFile in validatedSupportFileCacheList)
				{
					if (cachedSupportFile.Name == supportFile.Name)
					{
						entryExists = true;
						break;
					}
				}
				if (entryExists == false)
				{
					if (File.Exists(sourceFolder + supportFile.Name))
					{
						// The file stays open from here on. Both this handle and GetFileInfo ask
						// for read access with read sharing, so hashing can still open the file.
						supportFile.FileLock = new FileStream(sourceFolder + supportFile.Name, FileMode.Open, FileAccess.Read);
						long fileSize = 0;
						string fileHash = null;
						// A declared SHA256 value takes precedence; otherwise the MD5 value is
						// used, which ReadFile requires for every support file.
						bool useSha256 = string.IsNullOrWhiteSpace(supportFile.SHA256) == false;
						GetFileInfo(sourceFolder + supportFile.Name, useSha256, out fileSize, out fileHash);
						// Size is compared first, so a file of the wrong length is rejected
						// without its hash being compared.
						if (supportFile.Size == fileSize)
						{
							bool fileHashMatches = false;
							if (useSha256)
							{
								// Compared after lowercasing both sides, so uppercase hex in the
								// manifest still matches.
								fileHashMatches = supportFile.SHA256.ToLower() == fileHash.ToLower();
							}
							else
							{
								fileHashMatches = supportFile.MD5.ToLower() == fileHash.ToLower();
							}
							if (fileHashMatches)
							{
								#region cache the validated file
								validatedSupportFileCacheListLocker.EnterWriteLock();
								validatedSupportFileCacheList.Add(supportFile);
								validatedSupportFileCacheListLocker.ExitWriteLock();
								#endregion
							}
							else
							{
								if (updateDelegate != null)
								{
									updateDelegate(-1, (useSha256 ? "SHA256" : "MD5") + " sum does not match for file: " + supportFile.Name + " Hash=" + fileHash);
									Console.WriteLine(" sum does not match for file: " + supportFile.Name + " Hash=" + fileHash);
								}
								passed = false;
							}
						}
						else
						{
							if (updateDelegate != null)
							{
								updateDelegate(-1, "Size does not match for file: " + supportFile.Name + " size=" + fileSize.ToString());
								Console.WriteLine("Size does not match for file: " + supportFile.Name + " size=" + fileSize.ToString());
							}
							passed = false;
						}
					}
					else
					{
						if (updateDelegate != null)
						{
							updateDelegate(-1, "Cannot find file: " + supportFile.Name);
							Console.WriteLine("Cannot find file " + supportFile.Name);
						}
						passed = false;
					}
				}
				validatedSupportFileCacheListLocker.ExitUpgradeableReadLock();
				if (passed == false)
				{
					break;
				}
			}
			if (passed)
			{
				foreach (FirmwareComponent component in updatePackage.FirmwareComponentList)
				{
					// Names with '%' are templates that GetRequiredFilesList expands, and names
					// with spaces are skipped too; neither kind is checked here.
					if (string.IsNullOrWhiteSpace(component.UpdateFileName) == false && component.UpdateFileName.Contains("%") == false && component.UpdateFileName.Contains(" ") == false)
					{
						bool entryExists = false;
						validatedComponentCacheListLocker.EnterUpgradeableReadLock();
						foreach (FirmwareComponent cachedComponent in validatedComponentCacheList)
						{
							if (cachedComponent.UpdateFileName == component.UpdateFileName)
							{
								entryExists = true;
								break;
							}
						}
						if (entryExists == false)
						{
							if (File.Exists(sourceFolder + component.UpdateFileName))
							{
								// A component with neither hash is checked only when it is named
								// "CERTIFICATE"; any other hash-less component passes without a
								// check and is not cached.
								if (string.IsNullOrWhiteSpace(component.UpdateFileMD5) && string.IsNullOrWhiteSpace(component.UpdateFileSha256))
								{
									if (component.Name == "CERTIFICATE")
									{
										string clientCertificateFile = sourceFolder + "server.crt";
										string clientKeyFile = sourceFolder + "server.key";
										// Stale copies are removed first, so the check sees only
										// what this archive contains; ZipFile.ExtractToDirectory
										// also throws when a file it would write already exists.
										if (File.Exists(clientCertificateFile))
										{
											File.Delete(clientCertificateFile);
										}
										if (File.Exists(clientKeyFile))
										{
											File.Delete(clientKeyFile);
										}
										System.IO.Compression.ZipFile.ExtractToDirectory(sourceFolder + component.UpdateFileName, sourceFolder);
										bool valid = false;
										if (File.Exists(clientCertificateFile) && File.Exists(clientKeyFile))
										{
											// Valid only when the archive produced both files and
											// the certificate and key match each other.
											valid = MatroxCommon.CheckIfCertificateMatchesKey(clientCertificateFile, clientKeyFile);
										}
										// The extracted files are removed again whatever the
										// result, leaving the source folder as it was.
										if (File.Exists(clientCertificateFile))
										{
											File.Delete(clientCertificateFile);
										}
										if (File.Exists(clientKeyFile))
										{
											File.Delete(clientKeyFile);
										}
										if (valid)
										{
											validatedComponentCacheListLocker.EnterWriteLock();
											validatedComponentCacheList.Add(component);
											validatedComponentCacheListLocker.ExitWriteLock();
										}
										else
										{
											passed = false;
											if (updateDelegate != null)
											{
												// The failure message comes from the
												// "ErrorFilesMissing" resource string with %file%
												// replaced by the archive name.
												string message = component.Name + ": " + MatroxCommon.GetResourceString("ErrorFilesMissing").Replace("%file%", component.UpdateFileName);
												updateDelegate(-1, message);
												Console.WriteLine(message);
											}
										}
									}
								}
								else
								{
									// Same steps as for support files: keep the file open, hash
									// with SHA-256 if declared or else MD5, then compare size and
									// then hash.
									component.FileLock = new FileStream(sourceFolder + component.UpdateFileName, FileMode.Open, FileAccess.Read);
									long fileSize = 0;
									string fileHash = null;
									bool useSha256 = string.IsNullOrWhiteSpace(component.UpdateFileSha256) == false;
									GetFileInfo(sourceFolder + component.UpdateFileName, useSha256, out fileSize, out fileHash);
									
									if (component.Size == fileSize)
									{
										bool fileHashMatches = false;
										if (useSha256)
										{
											fileHashMatches = component.UpdateFileSha256.ToLower() == fileHash.ToLower();
										}
										else
										{
											fileHashMatches = component.UpdateFileMD5.ToLower() == fileHash.ToLower();
										}
										if (fileHashMatches)
										{
											#region cache the validated file
											validatedComponentCacheListLocker.EnterWriteLock();
											validatedComponentCacheList.Add(component);
											validatedComponentCacheListLocker.ExitWriteLock();
											#endregion
										}
										else
										{
											if (updateDelegate != null)
											{
												updateDelegate(-1, (useSha256 ? "SHA256" : "MD5") + " sum does not match for file: " + component.UpdateFileName + " Hash=" + fileHash);
												Console.WriteLine(" sum does not match for file: " + component.UpdateFileName + " Hash=" + fileHash);
											}
											passed = false;
										}
									}
									else
									{
										if (updateDelegate != null)
										{
											updateDelegate(-1, "Size does not match for file: " + component.UpdateFileName + " size=" + fileSize.ToString());
											Console.WriteLine("Size does not match for file: " + component.UpdateFileName + " size=" + fileSize.ToString());
										}
										passed = false;
									}
								}
							}
							else
							{
								if (updateDelegate != null)
								{
									updateDelegate(-1, "Cannot find file: " + component.UpdateFileName);
									Console.WriteLine("Cannot find file: " + component.UpdateFileName);
								}
								passed = false;
							}
						}
						// Released once per component, on every path through the branch above,
						// before the loop may break.
						validatedComponentCacheListLocker.ExitUpgradeableReadLock();
						if (passed == false)
						{
							break;
						}
					}
				}
			}
			return passed;
		}



		/// <summary>
		/// Parses one manifest into an UpdatePackageContents and returns null when the root element
		/// has no children. Top-level element names are compared after upper-casing, so tags are
		/// case-insensitive. Any other element that has children becomes a component whose type is
		/// chosen by its tag. Afterwards, file-backed components get derived sizes, hashes and
		/// versions, an .oem file may override product details, and a Primary component is ensured.
		/// Exceptions from parsing propagate, but the reader is closed in the finally block.
		/// </summary>
		private UpdatePackageContents ReadFile(string sourceFolder, string sourceFile, ref string pairedDeviceUpnpString)
		{
			UpdatePackageContents updatePackage = null;
			XmlDocument xmlDoc = new XmlDocument();
			// With no resolver, external DTDs and entities in the manifest are not fetched.
			xmlDoc.XmlResolver = null;
			StreamReader sr = new StreamReader(sourceFile, Encoding.ASCII);
			try
			{
				xmlDoc.Load(sr);
				XmlElement xmlRoot = xmlDoc.DocumentElement;
				bool isMaevex = false;
				if (xmlRoot.HasChildNodes == true)
				{
					updatePackage = new UpdatePackageContents();
					// A second read-only handle is kept open for the package's lifetime, separate
					// from the StreamReader closed at the end.
					updatePackage.FileLock = new FileStream(sourceFile, FileMode.Open, FileAccess.Read);
					// remove path
					updatePackage.FileName = sourceFile.Substring(sourceFile.LastIndexOf(sourceFile.Contains("\\") ? '\\' : '/') + 1);

					// Components that declare PROTOTYPE are kept here instead of in the package
					// list; CHILD entries can only see prototypes that come earlier in document
					// order.
					List<FirmwareComponent> allComponentPrototypes = new List<FirmwareComponent>();
					for (int i = 0; i < xmlRoot.ChildNodes.Count; i++)
					{
						string childName = xmlRoot.ChildNodes[i].Name.ToUpper();
						if (childName == "PRODUCTIDENTIFIER")
						{
							updatePackage.ProductIdentifierList.Add(xmlRoot.ChildNodes[i].InnerText);
						}
						else if (childName == "EXCLUDEDPRODUCTIDENTIFIER")
						{
							updatePackage.ExcludedPcbRevisionList.Add(xmlRoot.ChildNodes[i].InnerText);
						}
						else if (childName == "UNBRANDEDPRODUCTIDENTIFIER")
						{
							updatePackage.UnbrandedProductIdentifier = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "MAXIMUMHARDWAREVERSION")
						{
							// No catch surrounds these conversions, so a non-numeric hardware
							// version aborts the whole read with an exception.
							updatePackage.MaximumHardwareVersion = Convert.ToInt32(xmlRoot.ChildNodes[i].InnerText);
						}
						else if (childName == "MINIMUMHARDWAREVERSION")
						{
							updatePackage.MinimumHardwareVersion = Convert.ToInt32(xmlRoot.ChildNodes[i].InnerText);
						}
						else if (childName == "DEVICEPATH")
						{
							updatePackage.DevicePath = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "SERVICESTACK")
						{
							// The element's presence alone sets the flag; its content is ignored.
							// EULA works the same way.
							updatePackage.NewServiceStack = true;
						}
						else if (childName == "PASSWORD")
						{
							if (xmlRoot.ChildNodes[i].InnerText.ToLower() == "default")
							{
								updatePackage.PasswordProtected = PasswordSupport.Default;
							}
							else if (xmlRoot.ChildNodes[i].InnerText.ToLower() == "control")
							{
								updatePackage.PasswordProtected = PasswordSupport.Control;
							}
							else
							{
								updatePackage.PasswordProtected = PasswordSupport.Full;
							}
						}
						#region Original Information
						else if (childName == "UPNPIDENTIFIER")
						{
							updatePackage.OriginalProductInformation.UpnpIdentifier = xmlRoot.ChildNodes[i].InnerText;
							// The flag is set only on an exact match with this fixed identifier
							// string; later it relaxes the .oem checks to a single model name.
							isMaevex = (updatePackage.OriginalProductInformation.UpnpIdentifier == "MaevexUpnpDevice:1");
						}
						else if (childName == "MANUFACTURER")
						{
							updatePackage.OriginalProductInformation.Manufacturer = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "MANUFACTURERURL")
						{
							updatePackage.OriginalProductInformation.ManufacturerUrl = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "MODEL")
						{
							updatePackage.OriginalProductInformation.ModelList.Add(xmlRoot.ChildNodes[i].InnerText);
						}
						else if (childName == "MODELURL")
						{
							updatePackage.OriginalProductInformation.ModelUrl = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "ETHERNETPORTPRIORITY")
						{
							updatePackage.OriginalProductInformation.EthernetPortPriority = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "EULA")
						{
							updatePackage.RequiresEula = true;
						}
						#endregion
						else if (childName == "SUPPORTFILE")
						{
							SupportFile supportFile = new SupportFile();
							for (int ii = 0; ii < xmlRoot.ChildNodes[i].ChildNodes.Count; ii++)
							{
								string supportFileChildName = xmlRoot.ChildNodes[i].ChildNodes[ii].Name.ToUpper();
								string supportFileChildValue = xmlRoot.ChildNodes[i].ChildNodes[ii].InnerText;
								// Each child has its own try, so a bad SIZE is logged and leaves
								// Size at 0 while the other fields are still read.
								try
								{
									switch (supportFileChildName)
									{
										case "FILE":
											supportFile.Name = supportFileChildValue;
											break;
										case "SIZE":
											supportFile.Size = Convert.ToInt64(supportFileChildValue);
											break;
										case "MD5":
											supportFile.MD5 = supportFileChildValue;
											break;
										case "SHA256":
											supportFile.SHA256 = supportFileChildValue;
											break;
										default:
											break;
									}
								}
								catch (Exception ex)
								{
									Log.Error("ReadContentsFile() threw an exception while reading file " + sourceFile + ": ", ex);
								}
							}
							// only add support files that have a MD5 and filename
							if (string.IsNullOrWhiteSpace(supportFile.Name) == false && string.IsNullOrWhiteSpace(supportFile.MD5) == false)
							{
								updatePackage.SupportFileList.Add(supportFile);
							}
						}
						else if (childName == "BEFOREUPDATE")
						{
							for (int ii = 0; ii < xmlRoot.ChildNodes[i].ChildNodes.Count; ii++)
							{
								string beforeUpdateChildName = xmlRoot.ChildNodes[i].ChildNodes[ii].Name.ToUpper();
								string beforeUpdateChildValue = xmlRoot.ChildNodes[i].ChildNodes[ii].InnerText;
								if (beforeUpdateChildName == "SERVICE" || beforeUpdateChildName == "STOPSERVICE")
								{
									// SERVICE is accepted as another name for STOPSERVICE.
									updatePackage.ServicesToStopBeforeUpdate.Add(beforeUpdateChildValue);
								}
								else if (beforeUpdateChildName == "STARTSERVICE")
								{
									updatePackage.ServicesToStartBeforeUpdate.Add(beforeUpdateChildValue);
								}
								else if (beforeUpdateChildName == "RUN")
								{
									updatePackage.CommandsToRunBeforeUpdate.Add(beforeUpdateChildValue);
								}
							}
						}
						else if (childName == "PREREQUISITEUPDATE")
						{
							string prqString = null;
							// The prerequisite path is joined to sourceFolder. The nested read
							// gets its own null pairing string, so its .oem file is not compared
							// with the main packages.
							updatePackage.PreRequisiteUpdatePackage = ReadFile(sourceFolder, sourceFolder + xmlRoot.ChildNodes[i].InnerText, ref prqString);
						}
						else if (childName == "PREREQUISITEUPDATEVERSION")
						{
							updatePackage.PreRequisiteUpdateVersion = xmlRoot.ChildNodes[i].InnerText;
						}
						else if (childName == "PREREQUISITEUPDATETOCONDITION")
						{
							// Any value other than the two recognised ones leaves the default
							// Equals.
							string childValue = xmlRoot.ChildNodes[i].InnerText.ToUpper();
							if (childValue == "NOTEQUAL")
							{
								updatePackage.PreRequisiteUpdateToCondition = UpdateToCondition.DoesNotEqual;
							}
							else if (childValue == "EQUALORGREATER")
							{
								updatePackage.PreRequisiteUpdateToCondition = UpdateToCondition.EqualOrGreaterVersion;
							}
						}
						else if (xmlRoot.ChildNodes[i].HasChildNodes == true)
						{
							FirmwareComponent component = null;
							switch (childName)
							{
								case "FILESYSTEMIMAGE":
									component = new FileSystemImageComponent();
									break;
								case "FILESYSTEM":
									component = new FileSystemComponent();
									break;
								case "RUN":
									component = new ScriptComponent();
									break;
								case "PARTITION":
									component = new PartitionInformation();
									break;
								case "NETWORK":
									component = new NetworkAddress();
									// Network components are always marked to skip validation,
									// whatever their children say.
									component.SkipValidation = true;
									break;
								case "SERVICE":
									component = new ServiceComponent();
									break;
								default:
									component = new FirmwareComponent();
									break;
							}
							// True unless a SIMPLECHILD child clears it.
							component.AppendIndex = true; // default value
							for (int ii = 0; ii < xmlRoot.ChildNodes[i].ChildNodes.Count; ii++)
							{
								string componentChildName = xmlRoot.ChildNodes[i].ChildNodes[ii].Name.ToUpper();
								string componentChildValue = xmlRoot.ChildNodes[i].ChildNodes[ii].InnerText;
								// Subtype tags cast with `as`. A tag used on the wrong component
								// type, such as COMMAND on a FILESYSTEM component, throws here, is
								// logged, and the remaining children are still read.
								try
								{
									switch (componentChildName)
									{
										case "PRIMARYCOMPONENT":
											component.ComponentImportance = Importance.Primary;
											// Only components already in the package list are
											// demoted; the component being read is not in it yet
											// and keeps Primary.
											foreach (FirmwareComponent comp in updatePackage.FirmwareComponentList)
											{
												if (comp.ComponentImportance == Importance.Primary)
												{
													comp.ComponentImportance = Importance.Required;
												}
											}
											break;
										case "OPTIONALCOMPONENT":
											component.ComponentImportance = Importance.Optional;
											break;
										case "NAME":
											component.Name = componentChildValue;
											break;
										case "FRIENDLYNAME":
											component.FriendlyName = componentChildValue;
											break;
										case "TARGETDEVICE":
											component.TargetDeviceIdentifier = componentChildValue;
											break;
										case "FILEREQUIRED":
											component.RequiresComponentNameFileToExist = true;
											break;
										case "GROUP":
											component.Group = componentChildValue;
											break;
										case "SIZE":
											component.Size = Convert.ToInt64(componentChildValue);
											break;
										case "FILE":
											component.UpdateFileName = componentChildValue;
											break;
										case "MD5":
											// Declared hashes are stored lowercase;
											// ValidateComponents lowercases both sides anyway.
											component.UpdateFileMD5 = componentChildValue.ToLower();
											break;
										case "SHA256":
											component.UpdateFileSha256 = componentChildValue.ToLower();
											break;
										case "VERSION":
											component.VersionList.Add(componentChildValue);
											// Only works when PRIMARYCOMPONENT comes before
											// VERSION in the element; the pass after parsing sets
											// Version from the Primary component regardless.
											if (component.ComponentImportance == Importance.Primary && string.IsNullOrWhiteSpace(updatePackage.Version))
											{
												updatePackage.Version = componentChildValue;
											}
											break;
										case "VERSIONREQUIRESFILE":
											component.FileRequiredToGetVersion = true;
											break;
										case "UPDATECONDITION":
											if (componentChildValue.ToUpper() == "NOTEQUAL")
											{
												component.RequiresUpdateCondition = UpdateToCondition.DoesNotEqual;
											}
											else if (componentChildValue.ToUpper() == "EQUALORGREATER")
											{
												component.RequiresUpdateCondition = UpdateToCondition.EqualOrGreaterVersion;
											}
											break;
										case "LATER":
											component.CanBePerformedLater = true;
											break;
										case "REQUIRES":
											component.RequiredAfterList.Add(componentChildValue);
											break;
										case "REQUIRESBEFORE":
											component.RequiredBeforeList.Add(componentChildValue);
											break;
										case "VERSIONCOMMAND":
											(component as FileSystemComponent).VersionCommand = componentChildValue;
											break;
										case "LEGACYVERSIONCOMMAND":
											(component as FileSystemComponent).LegacyVersionCommand = componentChildValue;
											break;
										case "MOUNTFOLDER":
											(component as FileSystemComponent).MountFolder = componentChildValue;
											break;
										case "RPMINSTALLEDFILE":
											(component as FileSystemComponent).RpmInstalledFile = componentChildValue;
											break;
										case "RPMPACKAGENAME":
											(component as FileSystemComponent).RpmPackageName = componentChildValue;
											break;
										case "RPMEXTRAPARAMETERS":
											(component as FileSystemComponent).RpmExtraParameters = componentChildValue;
											break;
										case "PRESERVEFILE":
											(component as FileSystemComponent).FilesToPreserveList.Add(componentChildValue);
											break;
										case "EXTRACTEDSIZE":
											(component as FileSystemImageComponent).ExtractedSize = Convert.ToInt64(componentChildValue);
											break;
										case "SERVICENAME":
											(component as ServiceComponent).ServiceNameList.Add(componentChildValue);
											break;
										case "PATH":
											component.Path = componentChildValue;
											break;
										case "COMMAND":
											(component as ScriptComponent).Command = componentChildValue;
											break;
										case "CURRENT":
											component.MustUpdateWhileCurrentBoot = true;
											break;
										case "NOTCURRENT":
											component.MustUpdateWhileNotCurrentBoot = true;
											break;
										case "WEIGHT":
											component.Weight = Convert.ToInt32(componentChildValue);
											break;
										case "SKIPVALIDATION":
											component.SkipValidation = true;
											break;
										case "UPDATECAUSESREBOOT":
											component.UpdateCausesReboot = true;
											break;
										case "CONTAINS":
											component.ContainsList.Add(componentChildValue);
											break;
										case "PROTOTYPE":
											component.PrototypeIndexListCommand = componentChildValue;
											break;
										case "CHILD":
											// Looks up the name among prototypes read so far and
											// links the first match; an unknown name is ignored
											// silently.
											foreach (FirmwareComponent child in allComponentPrototypes)
											{
												if (child.Name == componentChildValue)
												{
													component.ChildPrototypeList.Add(child);
													break;
												}
											}
											break;
										case "CANDETECTCHILDRENWHENOUTDATED":
											component.CanDetectChildrenWhenOutdated = true;
											break;
										case "APPENDPARENTNAME":
											component.AppendParentName = true;
											break;
										case "SIMPLECHILD":
											component.AppendIndex = false;
											break;
										case "REBOOTAFTERUPDATE":
											component.RebootAfterUpdate = true;
											break;
										case "SIGN":
											component.Sign = true;
											break;
										case "DELETEENTRY":
											component.DeleteEntry.Add(componentChildValue);
											break;
										default:
											break;
									}
								}
								catch (Exception ex)
								{
									Log.Error("ReadContentsFile() threw an exception while reading file " + sourceFile + ": ", ex);
								}
							}
							// Set defaults
							if (component.Weight == 0)
							{
								component.Weight = 1;
							}
							if (string.IsNullOrWhiteSpace(component.FriendlyName))
							{
								component.FriendlyName = component.Name;
							}
							if (string.IsNullOrWhiteSpace(component.Group))
							{
								// A missing group is logged as an error and replaced by "SV2", so
								// every component ends up with a group.
								Log.Error("Component " + component.FriendlyName + " does not have a group, defaulting to SV2.");
								component.Group = "SV2";
							}

							if (string.IsNullOrWhiteSpace(component.PrototypeIndexListCommand))
							{
								// Ensure the same component was not already added
								bool addEntry = true;
								// When two components share a Name, only the first is kept and
								// later ones are dropped.
								foreach (FirmwareComponent comp in updatePackage.FirmwareComponentList)
								{
									if (comp.Name == component.Name)
									{
										addEntry = false;
										break;
									}
								}
								if (addEntry)
								{
									updatePackage.FirmwareComponentList.Add(component);
								}
							}
							else
							{
								allComponentPrototypes.Add(component);
							}
						}
					}
					// Second pass over the kept components. The index is stepped back after
					// RemoveAt so the element that slides into slot i is not skipped.
					for (int i = 0; i < updatePackage.FirmwareComponentList.Count; i++)
					{
						FirmwareComponent componentI = updatePackage.FirmwareComponentList[i];
						if (componentI.ComponentImportance == Importance.Primary)
						{
							// A Primary component's first version sets the package version,
							// overwriting any value set during parsing; if several are Primary,
							// the last one wins.
							updatePackage.Version = componentI.VersionList[0];
						}

						#region calculate MD5 if necessary
						// Only components with no declared MD5 and a concrete file name, without
						// '%' or spaces, get their hash and size computed here. A component whose
						// file can be neither checked nor produced is removed from the package.
						if (string.IsNullOrWhiteSpace(componentI.UpdateFileMD5) && string.IsNullOrWhiteSpace(componentI.UpdateFileName) == false && componentI.UpdateFileName.Contains("%") == false && componentI.UpdateFileName.Contains(" ") == false)
						{
							bool allowComponent = false;

							if (File.Exists(sourceFolder + componentI.UpdateFileName))
							{
								// An existing .ppm file must be a complete plain-text PPM before
								// it is accepted; any other existing file is accepted as is.
								if (componentI.UpdateFileName.EndsWith(".ppm"))
								{
									#region convert PPM back to ASCII
									try
									{
										using (System.IO.FileStream fileStream = new FileStream(sourceFolder + componentI.UpdateFileName, FileMode.Open, FileAccess.Read))
										{
											using (System.IO.StreamReader textReader = new System.IO.StreamReader(fileStream))
											{
												// "P3" is the plain-text PPM magic number. The
												// reader expects one comment line after it, then
												// "width height", then the maximum value, then the
												// samples.
												if (textReader.ReadLine() == "P3") // version number
												{
													textReader.ReadLine(); // "#Created by FirmwareUpdater"
													// The size line must hold exactly two values
													// separated by a single space, both positive.
													string[] dimensions = textReader.ReadLine().Split(' ');
													if (dimensions.Length == 2)
													{
														int width = 0;
														int height = 0;
														int.TryParse(dimensions[0], out width);
														int.TryParse(dimensions[1], out height);
														if (width > 0 && height > 0)
														{
															string maxVal = textReader.ReadLine(); // "255"
															int parsedValue = 0;
															if (int.TryParse(maxVal, out parsedValue))
															{
																// The maximum value must parse and lie between 0 and
																// 255.
																if (parsedValue >= 0 && parsedValue < 256)
																{
																	int colourCount = 0;
																	allowComponent = true;
																	// Every whitespace-separated token must be an
																	// integer from 0 to 255; the first bad token rejects
																	// the file.
																	while (textReader.EndOfStream == false)
																	{
																		string[] line = textReader.ReadLine().Split(' ');
																		foreach (string value in line)
																		{
																			if (string.IsNullOrWhiteSpace(value) == false)
																			{
																				if (int.TryParse(value, out parsedValue))
																				{
																					if (parsedValue >= 0 && parsedValue < 256)
																					{
																						colourCount++;
																					}
																					else
																					{
																						allowComponent = false;
																						break;
																					}
																				}
																				else
																				{
																					allowComponent = false;
																					break;
																				}
																			}
																		}
																		if (allowComponent == false)
																		{
																			break;
																		}
																	}
																	if (allowComponent)
																	{
																		// Three samples per pixel, so a 2x2 image must
																		// contain exactly 12 values.
																		allowComponent = colourCount == width * height * 3;
																	}
																}
															}
														}
													}
												}
											}
										}
									}
									catch
									{
										allowComponent = false;
									}
									#endregion
									if (allowComponent == false)
									{
										// The file is only reported here; because allowComponent
										// stays false, the component is removed from the package
										// further down.
										System.Windows.Forms.MessageBox.Show(MatroxCommon.GetResourceString("LoadOemFileError").Replace("%file%", componentI.UpdateFileName), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Warning);
									}
								}
								else
								{
									allowComponent = true;
								}
							}
							else
							{
								#region recreate ppm from smaller size to save space in image file
								// When the .ppm file is missing, it is rebuilt from the first
								// sibling with the same base name and any extension: "logo.ppm"
								// searches for "logo.*".
								if (componentI.UpdateFileName.EndsWith(".ppm"))
								{
									string searchFile = componentI.UpdateFileName.Substring(0, componentI.UpdateFileName.Length - 3) + "*";
									string[] convertFileList = Directory.GetFiles(sourceFolder, searchFile);
									if (convertFileList.Length > 0)
									{
										// The target file is created before the image loads, so a
										// failed conversion leaves a partial file, which the
										// finally block deletes.
										System.IO.StreamWriter createPpm = System.IO.File.CreateText(sourceFolder + componentI.UpdateFileName);
										try
										{
											Bitmap sourceBitmap = new Bitmap(convertFileList[0], true);
											createPpm.WriteLine("P3"); // version number
											createPpm.WriteLine("#Created by FirmwareUpdater");
											createPpm.WriteLine(sourceBitmap.Width.ToString() + " " + sourceBitmap.Height.ToString());
											createPpm.WriteLine("255");

											string lineValues = string.Empty;
											for (int y = 0; y < sourceBitmap.Height; y++)
											{
												for (int x = 0; x < sourceBitmap.Width; x++)
												{
													Color color = sourceBitmap.GetPixel(x, y);
													byte red = color.R;
													byte green = color.G;
													byte blue = color.B;
													// Red values from 4 to 15 are snapped to 3 when
													// below 10 and to 16 otherwise, so 9 becomes 3 and
													// 12 becomes 16; 0 to 3 and 16 up are kept.
													if (red > 3 && red < 16)
													{
														if (red < 10)
														{
															red = 3;
														}
														else
														{
															red = 16;
														}
													}
													// Green values from 2 to 15 snap to 1 below 9 and to
													// 16 otherwise; blue values from 1 to 15 snap to 0
													// below 8 and to 16 otherwise.
													if (green > 1 && green < 16)
													{
														if (green < 9)
														{
															green = 1;
														}
														else
														{
															green = 16;
														}
													}
													if (blue > 0 && blue < 16)
													{
														if (blue < 8)
														{
															blue = 0;
														}
														else
														{
															blue = 16;
														}
													}
													lineValues += red.ToString() + " " + green.ToString() + " " + blue.ToString() + " ";
													// A line is written once it passes 58 characters. A
													// triple adds at most 12 ("255 255 255 "), so no
													// line exceeds 70 characters, the plain PPM line
													// limit.
													if (lineValues.Length > 58)
													{
														createPpm.WriteLine(lineValues);
														lineValues = string.Empty;
													}
												}
											}
											if (string.IsNullOrWhiteSpace(lineValues) == false)
											{
												createPpm.WriteLine(lineValues);
											}
											// Set only after every pixel was written; an exception
											// leaves it false, and the finally block then deletes
											// the partial file.
											allowComponent = true;
										}
										catch
										{
											// no point catching, it still failed.
										}
										finally
										{
											createPpm.Close();
											if (allowComponent == false)
											{
												System.IO.File.Delete(sourceFolder + componentI.UpdateFileName);
											}
										}
									}
								}
								#endregion
							}
							if (allowComponent)
							{
								// update the component size to match the ppm, and generate the md5 for 
								long originalSize = 0;
								string md5 = null;
								// The size is taken from disk, replacing the declared SIZE, and an
								// MD5 is computed and cached for this path.
								GetFileInfo(sourceFolder + componentI.UpdateFileName, false, out originalSize, out md5);
								componentI.Size = originalSize;

								#region special case for EDIDs
								// Components whose name contains "EDID", except the exact names
								// "EDID" and "EDID_MICROCONTROLLER", are treated as
								// ScriptComponents. Their version comes from the first word after
								// "%source%" in Command: "load %source%edid1.bin x" yields
								// "edid1.bin", which is passed to Edid.GetEdidMd5Sum.
								if (componentI.Name.Contains("EDID") && componentI.Name != "EDID_MICROCONTROLLER" && componentI.Name != "EDID")
								{
									string[] commandSplit = (componentI as ScriptComponent).Command.Split(new string[] { "%source%" }, StringSplitOptions.RemoveEmptyEntries);
									componentI.VersionList[0] = Edid.GetEdidMd5Sum(commandSplit[1].Split(' ')[0]);
								}
								#endregion
								else if (componentI.VersionList[0].ToLower() == "%filemd5%")
								{
									componentI.VersionList[0] = md5.ToLower();
								}
								if (componentI is FileSystemComponent)
								{
									FileSystemComponent fscomponent = (FileSystemComponent)componentI;
									if (string.IsNullOrWhiteSpace(fscomponent.VersionCommand) == false)
									{
										// Finds the largest power of two up to 1024 that divides
										// the size. 3072 bytes give 1024 and 3 blocks; 1536 gives
										// 512 and 3; an odd size ends at 1 with one block per
										// byte; 0 keeps 1024 and 0 blocks.
										int blockSize = 1024;
										// See if we can still make the file size smaller.
										while (originalSize % blockSize != 0)
										{
											blockSize /= 2;
										}

										fscomponent.VersionCommand = fscomponent.VersionCommand.Replace("%filesize%", (originalSize / blockSize).ToString()).Replace("%blocksize%", blockSize.ToString());
									}
								}
							}
							else
							{
								updatePackage.FirmwareComponentList.RemoveAt(i);
								i--;
							}
						}
						#endregion
					}
					// Fallback when no Primary component set a version: the first version of the
					// first remaining component.
					if (string.IsNullOrWhiteSpace(updatePackage.Version) && updatePackage.FirmwareComponentList.Count > 0 && updatePackage.FirmwareComponentList[0].VersionList.Count > 0)
					{
						updatePackage.Version = updatePackage.FirmwareComponentList[0].VersionList[0];
					}
					if (string.IsNullOrWhiteSpace(updatePackage.OriginalProductInformation.UpnpIdentifier))
					{
						updatePackage.OriginalProductInformation.UpnpIdentifier = "mono-upnp-sv2";
					}
					// An .oem file is only considered for manifests that list at least one
					// PRODUCTIDENTIFIER; it must be named exactly like the manifest plus ".oem".
					if (updatePackage.ProductIdentifierList.Count > 0)
					{
						string oemSigFile = null;
						if (File.Exists(sourceFile + ".oem"))
						{
							oemSigFile = sourceFile + ".oem";
						}
						if (oemSigFile != null)
						{
							bool validOem = true;
							string upnpIdentifier = null;
							string manufacturer = null;
							string manufacturerUrl = null;
							List<string> modelList = new List<string>();
							string modelUrl = null;
							string recordingSupported = null;
							string telnetSupported = null;
							string defaultIPv = null;
							string controlSystem1 = null;
							string controlSystem2 = null;

							try
							{
								XmlDocument oemDoc = new XmlDocument();
								oemDoc.XmlResolver = null;
								oemDoc.Load(oemSigFile);
								XmlElement oemRoot = oemDoc.DocumentElement;
								if (oemRoot.HasChildNodes == true)
								{
									for (int i = 0; i < oemRoot.ChildNodes.Count; i++)
									{
										string childName = oemRoot.ChildNodes[i].Name.ToUpper();
										switch (childName)
										{
											case "UPNPIDENTIFIER":
												// The OEM UPnP identifier is lowercased, so the
												// suffix tests below compare against lowercase "-tx"
												// and "-rx".
												upnpIdentifier = oemRoot.ChildNodes[i].InnerText.ToLower();
												break;
											case "MANUFACTURER":
												manufacturer = oemRoot.ChildNodes[i].InnerText;
												break;
											case "MANUFACTURERURL":
												manufacturerUrl = oemRoot.ChildNodes[i].InnerText;
												break;
											case "MODEL":
												modelList.Add(oemRoot.ChildNodes[i].InnerText);
												break;
											case "MODELURL":
												modelUrl = oemRoot.ChildNodes[i].InnerText;
												break;
											case "RECORDINGSUPPORTED":
												recordingSupported = oemRoot.ChildNodes[i].InnerText;
												break;
											case "TELNETSUPPORTED":
												telnetSupported = oemRoot.ChildNodes[i].InnerText;
												break;
											case "DEFAULTIPV":
												defaultIPv = oemRoot.ChildNodes[i].InnerText;
												break;
											case "CONTROLSYSTEM1":
												controlSystem1 = oemRoot.ChildNodes[i].InnerText;
												break;
											case "CONTROLSYSTEM2":
												controlSystem2 = oemRoot.ChildNodes[i].InnerText;
												break;
											default:
												break;
										}
									}
								}
							}
							catch
							{
								// A malformed .oem file is rejected as a whole instead of stopping
								// the package load.
								validOem = false;
							}

							if (isMaevex)
							{
								// With the fixed identifier matched above, exactly one model is
								// required and the other fields may be blank; otherwise all five
								// fields must be present.
								validOem = modelList.Count == 1; // Makes sure there's a valid model name.
							}
							else
							{
								if (string.IsNullOrWhiteSpace(upnpIdentifier) || string.IsNullOrWhiteSpace(manufacturer) || string.IsNullOrWhiteSpace(manufacturerUrl) || modelList.Count == 0 || string.IsNullOrWhiteSpace(modelUrl))
								{
									validOem = false;
								}
							}
							if (validOem)
							{
								foreach (string model in modelList)
								{
									// A blank model entry rejects the whole .oem file.
									if (string.IsNullOrWhiteSpace(model))
									{
										validOem = false;
										break;
									}
								}
							}
							if (validOem)
							{
								// If dual-use, make sure this OEM sig has the same things as the other devices
								string productType = updatePackage.OriginalProductInformation.UpnpIdentifier.Substring(updatePackage.OriginalProductInformation.UpnpIdentifier.Length - 3);
								if (productType == "-tx" || productType == "-rx")
								{
									// A null pairing string skips this check. An empty one is
									// filled with the stem of the first accepted OEM identifier
									// (e.g. "brand-tx" gives "brand"), and later -tx or -rx
									// packages must use that same stem. A missing or different
									// suffix rejects the file.
									if (pairedDeviceUpnpString != null)
									{
										if (upnpIdentifier.EndsWith(productType))
										{
											if (string.IsNullOrWhiteSpace(pairedDeviceUpnpString))
											{
												pairedDeviceUpnpString = upnpIdentifier.Substring(0, upnpIdentifier.Length - 3);
											}
											else if (pairedDeviceUpnpString != upnpIdentifier.Substring(0, upnpIdentifier.Length - 3))
											{
												validOem = false;
											}
										}
										else
										{
											validOem = false;
										}
									}
								}
							}
							// On success every OEM field is replaced, blank ones included; the
							// getters on UpdatePackageContents still fall back to the original
							// values for blank strings.
							if (validOem)
							{
								updatePackage.OemProductInformation.UpnpIdentifier = upnpIdentifier;
								updatePackage.OemProductInformation.Manufacturer = manufacturer;
								updatePackage.OemProductInformation.ManufacturerUrl = manufacturerUrl;
								updatePackage.OemProductInformation.ModelList = modelList;
								updatePackage.OemProductInformation.ModelUrl = modelUrl;
								updatePackage.OemProductInformation.RecordingSupported = recordingSupported;
								updatePackage.OemProductInformation.TelnetSupported = telnetSupported;
								updatePackage.OemProductInformation.DefaultIPv = defaultIPv;
								updatePackage.OemProductInformation.ControlSystem1 = controlSystem1;
								updatePackage.OemProductInformation.ControlSystem2 = controlSystem2;
							}
							else
							{
								// On rejection the OEM information keeps its empty defaults and a
								// warning names the file without its directory.
								System.Windows.Forms.MessageBox.Show(MatroxCommon.GetResourceString("LoadOemFileError").Replace("%file%", oemSigFile.Substring(oemSigFile.LastIndexOf(System.IO.Path.DirectorySeparatorChar.ToString()) + 1)), string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
							}
						}
					}
					// Built after removals, so it holds exactly the surviving components, the same
					// objects as FirmwareComponentList.
					updatePackage.CompleteFirmwareComponentList = new List<FirmwareComponent>();
					bool foundPrimary = false;
					foreach (FirmwareComponent component in updatePackage.FirmwareComponentList)
					{
						if (component.ComponentImportance == Importance.Primary)
						{
							foundPrimary = true;
						}
						updatePackage.CompleteFirmwareComponentList.Add(component);
					}
					if (foundPrimary == false && updatePackage.FirmwareComponentList.Count > 0)
					{
						// When no Primary survived, the last listed component is promoted, so any
						// package with components has one.
						updatePackage.FirmwareComponentList[updatePackage.FirmwareComponentList.Count - 1].ComponentImportance = Importance.Primary;
					}
				}
			}
			finally
			{
				sr.Close();
			}
			return updatePackage;
		}

		/// <summary>
		/// Reads every *.xml file in sourceFolder that has a signature file named by appending
		/// ".sig" (e.g. "pkg.xml.sig"). Manifests without one are skipped, and reads that return
		/// null are dropped. One pairing string is passed to every ReadFile call, and an exception
		/// from any manifest ends the scan.
		/// </summary>
		public List<UpdatePackageContents> ReadContentsFile(string sourceFolder)
		{
			List<UpdatePackageContents> updatePackages = new List<UpdatePackageContents>();

			string[] fileList = Directory.GetFiles(sourceFolder, "*.xml");
			string pairedDeviceUpNPString = null;
			foreach(string file in fileList)
			{
				if (File.Exists(file + ".sig"))
				{
					UpdatePackageContents packageContents = ReadFile(sourceFolder, file, ref pairedDeviceUpNPString);
					if (packageContents != null)
					{
						updatePackages.Add(packageContents);
					}
				}
			}
			return updatePackages;
		}

		/// <summary>
		/// A blank TargetDeviceIdentifier matches any device once the FILEREQUIRED check passes.
		/// "prefix:subsys" requires the PCB number to start with prefix and the subsystem ID to
		/// match, ignoring case. An identifier with '-' or exactly four characters is a PCB number
		/// prefix. Anything else must equal the serial number exactly.
		/// </summary>
		public static bool IsComponentTargetedMatch(FirmwareComponent component, ProductInformation productInformation)
		{
			bool matches = true;
			if (component.RequiresComponentNameFileToExist)
			{
				// The component name is tested as a path relative to the current working
				// directory; a missing file fails the match before the target is examined.
				matches = File.Exists(component.Name);
			}
			if (matches && string.IsNullOrWhiteSpace(component.TargetDeviceIdentifier) == false)
			{
				if (component.TargetDeviceIdentifier.Contains("-") || component.TargetDeviceIdentifier.Contains(":") || component.TargetDeviceIdentifier.Length == 4)
				{
					if (component.TargetDeviceIdentifier.Contains(":"))
					{
						string[] target = component.TargetDeviceIdentifier.Split(':');
						matches = productInformation.PcbNumber.StartsWith(target[0]) && productInformation.SubsysID.ToUpper() == target[1].ToUpper();
					}
					else
					{
						matches = productInformation.PcbNumber.StartsWith(component.TargetDeviceIdentifier);
					}
				}
				else
				{
					matches = component.TargetDeviceIdentifier == productInformation.SerialNumber;
				}
			}
			return matches;
		}

		/// <summary>
		/// Creates a package whose components, component lists and BEFOREUPDATE lists are new.
		/// ProductIdentifierList, ExcludedPcbRevisionList, both product-information objects and the
		/// SupportFile objects are shared with the source. FileLock is not copied, and a
		/// prerequisite package is copied recursively.
		/// </summary>
		public static MatroxSv2FirmwareComponents.UpdatePackageContents Copy(MatroxSv2FirmwareComponents.UpdatePackageContents fileContents)
		{
			MatroxSv2FirmwareComponents.UpdatePackageContents sv2Package = new MatroxSv2FirmwareComponents.UpdatePackageContents();
			sv2Package.FileName = fileContents.FileName;
			sv2Package.UnbrandedProductIdentifier = fileContents.UnbrandedProductIdentifier;
			sv2Package.DevicePath = fileContents.DevicePath;
			sv2Package.PasswordProtected = fileContents.PasswordProtected;
			sv2Package.MaximumHardwareVersion = fileContents.MaximumHardwareVersion;
			sv2Package.MinimumHardwareVersion = fileContents.MinimumHardwareVersion;
			sv2Package.OriginalProductInformation = fileContents.OriginalProductInformation;
			sv2Package.OemProductInformation = fileContents.OemProductInformation;

			#region "dynamic" fields
			sv2Package.ProductIdentifierList = fileContents.ProductIdentifierList;
			sv2Package.ExcludedPcbRevisionList = fileContents.ExcludedPcbRevisionList;
			sv2Package.Version = fileContents.Version;
			sv2Package.RequiresEula = fileContents.RequiresEula;
			sv2Package.NewServiceStack = fileContents.NewServiceStack;
			if (fileContents.PreRequisiteUpdatePackage != null)
			{
				sv2Package.PreRequisiteUpdatePackage = Copy(fileContents.PreRequisiteUpdatePackage);
			}
			sv2Package.PreRequisiteUpdateVersion = fileContents.PreRequisiteUpdateVersion;
			sv2Package.PreRequisiteUpdateToCondition = fileContents.PreRequisiteUpdateToCondition;
			sv2Package.FirmwareComponentList = new List<FirmwareComponent>();
			sv2Package.CompleteFirmwareComponentList = new List<FirmwareComponent>();
			// Each component is copied once, and the same new object goes into both lists, as in
			// ReadFile; CompleteFirmwareComponentList is rebuilt from FirmwareComponentList.
			foreach (FirmwareComponent component in fileContents.FirmwareComponentList)
			{
				FirmwareComponent newComponent = FirmwareComponent.Copy(component);
				sv2Package.FirmwareComponentList.Add(newComponent);
				sv2Package.CompleteFirmwareComponentList.Add(newComponent);
			}
			foreach (SupportFile supportFile in fileContents.SupportFileList)
			{
				// The list is new, but its SupportFile entries are the source's objects, so
				// FileLock set by ValidateComponents on one package appears on the other.
				sv2Package.SupportFileList.Add(supportFile);
			}
			#endregion
			sv2Package.ServicesToStopBeforeUpdate = new List<string>();
			foreach (string stopService in fileContents.ServicesToStopBeforeUpdate)
			{
				sv2Package.ServicesToStopBeforeUpdate.Add(stopService);
			}
			sv2Package.ServicesToStartBeforeUpdate = new List<string>();
			foreach (string startService in fileContents.ServicesToStartBeforeUpdate)
			{
				sv2Package.ServicesToStartBeforeUpdate.Add(startService);
			}
			sv2Package.CommandsToRunBeforeUpdate = new List<string>();
			foreach (string runCommand in fileContents.CommandsToRunBeforeUpdate)
			{
				sv2Package.CommandsToRunBeforeUpdate.Add(runCommand);
			}
			return sv2Package;
		}
	}
}
