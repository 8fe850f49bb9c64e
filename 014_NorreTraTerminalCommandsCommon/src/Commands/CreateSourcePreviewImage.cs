using NorreTra.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.IO.Pipes;
using System.Linq;

namespace NorreTra.TerminalCommands.Common.Commands
{
    public class CreateSourcePreviewImage : BaseCommand
    {
        /// <summary>
        /// Creates a new instance of a <see cref="CreateSourcePreviewImage"/> term instance.
        /// <para>Calls the base constructor to parse the command line parameters.</para>
        /// </summary>
        /// <param name="parameters">
        /// The command line parameters provided for this command. 
        /// </param>
        public CreateSourcePreviewImage(string parameters) : base(parameters)
        {
        }
        private string path = string.Empty;
        private string fileName = string.Empty;

        /// <summary>
        /// The name that uniquely identifies the Presentation Source.
        /// </summary>
        [NorreTraParameter(0, typeof(string), ValidationType = DataValidation.ValidFileName)]
        public string SourceName { get; set; }
        /// <summary>
        /// The width and height in pixels of the image to create. Neither may exceed 4096.
        /// </summary>
        [NorreTraParameter("/Size:", typeof(Size))]
        public Size PreviewSize { get; set; }

        /// <summary>
        /// The path and file name of the image to create. A .BMP extension is added when none is given.
        /// </summary>
        [NorreTraParameter("/Name:", typeof(string), ValidationType = DataValidation.ValidPathName)]
        public string Name { get; set; }

        /// <summary>
        /// This command always return true. If an error occur, it will not occur at the validity level.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Executes the command using the given <paramref name="parameters"/>.
        /// </summary>
        /// <param name="parameters">
        /// The parameters required by the command. Null parameters are allowed as long as all parameters required by the command are already set on command instance creation.
        /// </param>
        /// <returns>
        /// The result of the command as a string.
        /// </returns>
        public override string Execute(string parameters)
        {
            if (!IsStarted)
                return Messages.ReturnCodes.NotStarted;
            else
            {
                try
                {
                    // The preview is supported only on Windows and never on an OPX.
                    if (NorreTraCapsListGenerator.IsOPX() || Environment.OSVersion.Platform != PlatformID.Win32NT)
                        return Messages.ReturnCodes.InvalidCommand;
                    else if (PreviewSize == null || PreviewSize.Width > 4096 || PreviewSize.Height > 4096 || String.IsNullOrEmpty(this.Name))
                        return Messages.ReturnCodes.InvalidParameter;
                    var result = GetOutputLocation();
                    // GetOutputLocation returns either an error code or the full output file path,
                    // so these two codes are checked first.
                    if (result.Equals(Messages.ReturnCodes.FileError) || result.Equals(Messages.ReturnCodes.InvalidParameter))
                        return result;
                    var retour = NorreTraRemote.CreateImagePreview(this.SourceName, (int)PreviewSize.Width, (int)PreviewSize.Height, result, null);
                    if (retour != NorreTraResult.Ok)
                        return retour.ToString();
                    // Unmounts only when running on non-Windows, the same condition under which
                    // GetOutputLocation may have mounted the share.
                    if (NorreTraUtils.IsNetworkPath(this.Name) && Environment.OSVersion.Platform != PlatformID.Win32NT)
                    {
                        // Unmount network drive
                        if (!NetworkShare.UnmountNetworkShare(path))
                            return Messages.ReturnCodes.InternalError;
                    }
                    return Messages.ReturnCodes.Ok;
                }
                catch (IOException)
                {
                    return Messages.ReturnCodes.InternalError;
                }
            }
        }
        private string GetOutputLocation()
        {
            SplitFileFromPath();
            // A network target on non-Windows is written through a mount point, either an existing
            // one or /mnt.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && NorreTraUtils.IsNetworkPath(this.Name))
            {
                if (path.StartsWith(@"smb:", StringComparison.InvariantCultureIgnoreCase))
                    path.Remove(0, 4);
                var rootDirectory = string.Empty;
                if (!NetworkShare.IsNetworkShareMounted(path, out rootDirectory))
                {
                    if (NetworkShare.MountNetworkShareCifs(path, null, @"/mnt", string.Empty))
                        path = @"/mnt";
                    else
                        return Messages.ReturnCodes.FileError;
                }
                else
                    path = rootDirectory;
            }
            else
            {
                if (NorreTraCapsListGenerator.IsOPX())
                    return Messages.ReturnCodes.InvalidParameter;
                else if (!String.IsNullOrEmpty(path))
                {
                    // When a directory is given, its parent must already exist.
                    if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                        return Messages.ReturnCodes.FileError;
                }
                else
                    path = NorreTraUtils.GetImagePreviewDirLocation(Environment.OSVersion.Platform);
            }
            var finalPath = System.IO.Path.Combine(path, fileName);
            // A name with no extension gets ".BMP". For example, "shot" becomes "shot.BMP".
            if (System.IO.Path.GetExtension(finalPath) == string.Empty)
                finalPath += ".BMP";
            return finalPath;
        }
        private void SplitFileFromPath()
        {
            // Network names are split on the last "/" when one is present, otherwise on the last
            // "\". The path part keeps its trailing separator.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT && NorreTraUtils.IsNetworkPath(this.Name))
            {
                if (this.Name.Contains("/"))
                {
                    path = Name.Substring(0, Name.LastIndexOf(@"/") + 1);
                    fileName = Name.Substring(Name.LastIndexOf("/") + 1);
                }
                else
                {
                    path = Name.Substring(0, Name.LastIndexOf(@"\") + 1);
                    fileName = Name.Substring(Name.LastIndexOf(@"\") + 1);
                }
            }
            else
            {
                this.path = System.IO.Path.GetDirectoryName(this.Name);
                this.fileName = System.IO.Path.GetFileName(this.Name);
            }
        }
    }
}
