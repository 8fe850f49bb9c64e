/*
 * Remote commands on the videowall shell read and change one named layout's borders, per-client
 * key/value data, date-time overlay and audio track, and report appliance status, installed viewer
 * programs, image names and fonts. Most commands follow one shape: log entry, fetch the layout
 * through layoutNotifier, return LAYOUT_NOT_FOUND when it is missing, act, log exit. Any exception
 * is logged with its stack trace and turned into ERRORGENERAL, so callers get a result code rather
 * than an exception. Client data and audio track changes are written back to the layout's
 * ".Layout" file under Database.DatabaseLocation. Audio changes also clear the background track
 * kept in dataBase.Current.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.IO;
using System.Linq;

using NorreTra.Common;
using NorreTra.Common.Logging;
using NorreTra.Remoting;

namespace NorreTra.VideowallController
{
	using StatusInfo = NorreTra.Common.StatusInfo;

	#region Visual C++ compatible wrappers for commands that are also available in the command line tools
	public partial class VideoShell : INorreTraRemote
	{
		#region WINDOW MANAGEMENT
		/// <summary>
		/// Merges the given borders into the layout: a layout with no borders yet takes the
		/// caller's object as is, otherwise UpdateInfos folds the new values into the existing one.
		/// The whole layout info then goes to layoutNotifier.SetBorders; this method does not call
		/// SaveToDisk itself.
		/// </summary>
		public NorreTraResult SetBorders(string layoutName, BorderInfo borderInfo)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				if (layoutInfo.BorderInfo == null)
					layoutInfo.BorderInfo = borderInfo;
				else
					layoutInfo.BorderInfo.UpdateInfos(borderInfo);

				layoutNotifier.SetBorders(layoutName, layoutInfo);
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion

		#region NEW LAYOUT ELEMENTS
		#region CLIENT DATA
		/// <summary>
		/// Adds or overwrites one client data entry, keyed by clientID plus name and compared
		/// case-insensitively. For example, if an entry "Kiosk1"/"Title" exists, a call with
		/// "kiosk1"/"TITLE" replaces its value instead of adding a second entry. A new entry keeps
		/// the casing it was given.
		/// </summary>
		public NorreTraResult SetLayoutClientData(string layoutName, string clientID, string name, string value)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = null;
				ClientDataProvider clientData = null;
				layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				// The list is created on first use so the Find below has something to search on a
				// layout that never had client data.
				if (layoutInfo.ClientDatas == null)
					layoutInfo.ClientDatas = new List<ClientDataProvider>();

				clientData = layoutInfo.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
				if (clientData == null)
				{
					clientData = new ClientDataProvider(clientID, name, value);
					layoutInfo.ClientDatas.Add(clientData);
				}
				else
					clientData.Value = value;

				// The layout is saved as its name plus ".Layout", so layout "Lobby" goes to
				// Lobby.Layout in the database folder. If the write throws, the in-memory change
				// stays and the caller gets ERRORGENERAL.
				layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutName + ".Layout"));
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		/// <summary>
		/// value is set to empty first so the out parameter has a value on every early return. A
		/// missing entry also returns LAYOUT_NOT_FOUND, so the code alone does not tell the caller
		/// whether the layout or the key was missing.
		/// </summary>
		public NorreTraResult GetLayoutClientData(string layoutName, string clientID, string name, out string value)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				value = string.Empty;
				LayoutInfo layoutInfo = null;
				ClientDataProvider clientData = null;
				layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				if (layoutInfo.ClientDatas != null)
					clientData = layoutInfo.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

				if (clientData == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}
				
				// The stored value is returned wrapped in double quotes: a stored abc comes back
				// as "abc" with the quotes included. A null value gives just the two quote
				// characters, because string concatenation treats null as empty.
				value = "\"" + clientData.Value + "\"";
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				// C# requires an out parameter to be assigned on every exit, including the catch
				// path.
				value = string.Empty;
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		/// <summary>
		/// Removes the entry with the same case-insensitive clientID and name, then saves the
		/// layout. ClientDatas is not checked for null here, so on a layout that never had client
		/// data the Find call throws and the caller gets ERRORGENERAL, not LAYOUT_NOT_FOUND.
		/// </summary>
		public NorreTraResult DeleteLayoutClientData(string layoutName, string clientID, string name)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = null;
				layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				ClientDataProvider clientData = layoutInfo.ClientDatas.Find(x => x.ClientID.Equals(clientID, StringComparison.InvariantCultureIgnoreCase) && x.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
				if (clientData == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}
				
				// Only the single entry returned by Find is removed.
				layoutInfo.ClientDatas.Remove(clientData);
				layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutName + ".Layout"));
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion

		#region LAYOUT DATE TIME : SEARCH CLIENTID
		/// <summary>
		/// Only checks that the layout exists and then hands off to layoutNotifier, returning its
		/// result unchanged. The layout info is neither changed nor saved here.
		/// </summary>
		public NorreTraResult ShowLayoutDateTime(string layoutName, DateTimeOverlayInfo dateTimeOverlayInfo)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				NorreTraResult operationResult = layoutNotifier.ShowLayoutDateTime(layoutName, dateTimeOverlayInfo);
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return operationResult;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		/// <summary>
		/// Same shape as ShowLayoutDateTime: checks the layout exists, then passes on the
		/// notifier's result unchanged.
		/// </summary>
		public NorreTraResult HideLayoutDateTime(string layoutName)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				this.Log().Debug(string.Format("Layout found"));
				NorreTraResult operationResult = layoutNotifier.HideLayoutDateTime(layoutName);
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return operationResult;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion

		#region LAYOUT AUDIO
		/// <summary>
		/// An early exit returns NOERROR without stopping, playing or saving when nothing changes.
		/// That happens when both names are empty (null and "" count alike), or when both are set
		/// and equal ignoring case, so current "Intro" with new "intro" does nothing.
		/// </summary>
		public NorreTraResult SetLayoutAudioTrack(string layoutName, string newAudioTrackName)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				LayoutInfo layoutInfo = layoutNotifier.GetLayoutInfo(layoutName);
				if (layoutInfo == null)
				{
					this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
					return NorreTraResult.LAYOUT_NOT_FOUND;
				}

				if ((string.IsNullOrEmpty(newAudioTrackName) && string.IsNullOrEmpty(layoutInfo.AudioTrackName)) ||
					(!string.IsNullOrEmpty(newAudioTrackName) && !string.IsNullOrEmpty(layoutInfo.AudioTrackName) &&
					 newAudioTrackName.Equals(layoutInfo.AudioTrackName, StringComparison.InvariantCultureIgnoreCase)))
				{
					return NorreTraResult.NOERROR;
				}
				// An empty new name removes the layout's track and leaves the handler null. A
				// non-empty name must resolve through audioTrackManager. An unknown name returns
				// LAYOUT_NOT_FOUND before any playback is touched or anything is saved.
				var newAudioTrackHandler = (AudioTrackHandler) null;
				if (!string.IsNullOrEmpty(newAudioTrackName)) //New Audio Track must reside into Database.
				{
					newAudioTrackHandler = audioTrackManager.GetAudioTrack(newAudioTrackName);
					if (newAudioTrackHandler == null)
					{
						this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
						return NorreTraResult.LAYOUT_NOT_FOUND;
					}
				}
				//do actions only if layoutName is the current layout
				if (layoutInfo.Name.Equals(layoutNotifier.ActiveLayout, StringComparison.InvariantCultureIgnoreCase))
				{
					//There was a global soundtrack running
					if (!string.IsNullOrEmpty(dataBase.Current.BackgroundAudioTrackName))
					{
						//stop it
						var globalAudioTrackHandler = audioTrackManager.GetAudioTrack(dataBase.Current.BackgroundAudioTrackName);
						// Playback changes only when this layout is the active one. The steps run
						// in a set order: stop the background track, stop the layout's old track,
						// then play the new one, so the new track ends up the only one started
						// here. The background name is cleared and saved even when no handler is
						// found for it.
						if (globalAudioTrackHandler != null)
							globalAudioTrackHandler.Stop();

						dataBase.Current.BackgroundAudioTrackName = string.Empty;
						dataBase.SaveCurrentState();
					}
					//If there is currently an existing audioTrack stop it
					if (!string.IsNullOrEmpty(layoutInfo.AudioTrackName))
					{
						// The layout's previous track is stopped before the new one is played.
						AudioTrackHandler currentAudioTrackHandler = null;
						currentAudioTrackHandler = audioTrackManager.GetAudioTrack(layoutInfo.AudioTrackName);
						if (currentAudioTrackHandler != null)
							currentAudioTrackHandler.Stop();
					}
					//And run new audio track
					if (newAudioTrackHandler != null)
						newAudioTrackHandler.Play();
				}
				// The new name is stored and saved whether or not the layout is active. For an
				// inactive layout only the stored name changes and nothing plays. An empty name is
				// stored as given.
				layoutInfo.AudioTrackName = newAudioTrackName;
				layoutInfo.SaveToDisk(Path.Combine(Database.DatabaseLocation, layoutName + ".Layout"));
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion
		#endregion

		/// <summary>
		/// Signature matches a System.Timers Elapsed handler. It removes the identification overlay
		/// when a handler exists and does nothing otherwise.
		/// </summary>
		private void DeleteIdentificationWindow(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (identificationWindowHandler != null)
				identificationWindowHandler.DeleteID();
		}

		/// <summary>
		/// Fills the caller's StatusInfo from the start options and current state. StaticCapture is
		/// always reported false. SchedulerState is assigned twice, and the value that stays comes
		/// from dataBase.Current.IsSchedulerStarted.
		/// </summary>
		public NorreTraResult GetStatus(ref StatusInfo statusInfo)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				statusInfo.ApplianceState = (IsStarted) ? StatusInfo.StartState.Started : StatusInfo.StartState.Stopped;
				statusInfo.NoLayout = startOptions.NoLayout;
				statusInfo.NoBackground = startOptions.NoBackground;
				statusInfo.AlwaysOnTop = startOptions.WindowsAlwaysOnTop;
				statusInfo.ShowID = startOptions.ShowID;
				statusInfo.NoWindowsFrame = startOptions.NoWindowsFrame;
				statusInfo.StaticCapture = false;

				statusInfo.CurrentLayout = layoutNotifier.ActiveLayout;
				statusInfo.SchedulerState = StatusInfo.StartState.Stopped;
				statusInfo.BackgroundAudioTrackName = dataBase.Current.BackgroundAudioTrackName;
				statusInfo.SchedulerState = (dataBase.Current.IsSchedulerStarted) ? StatusInfo.StartState.Started : StatusInfo.StartState.Stopped;
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		/// <summary>
		/// Builds entries shaped "Tag:path". On Windows it reads HKLM registry keys; on Unix it
		/// searches PATH. The list is sorted with the default string comparer. On any other
		/// platform the array is empty and the result is NOERROR.
		/// </summary>
		public NorreTraResult GetInstalledApps(out string[] installedApps)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				installedApps = null;
				var list = new List<string>();
				//flag VLC support
				var isVlcSupported = VLCLibrary.VlcAPI.IsVLCSupported();
				if (Environment.OSVersion.Platform == PlatformID.Win32NT)
				{
					//1)VLC registry entry is: HKEY_LOCAL_MACHINE\SOFTWARE\VideoLan\VLC:InstallDir
					if (isVlcSupported)
					{
						// VLC is looked up only when VlcAPI reports support. Its InstallDir has
						// "\vlc.exe" appended, so D:\Apps\VLC becomes "VLC:D:\Apps\VLC\vlc.exe".
						var vkey = @"SOFTWARE\\VideoLan\\VLC";
						var vexePath = string.Empty;
						var vRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(vkey);
						if (vRegKey != null)
							vexePath = vRegKey.GetValue("InstallDir") as string;
						if (!string.IsNullOrEmpty(vexePath))
						{
							vexePath += "\\vlc.exe";
							list.Add(string.Format("VLC:{0}", vexePath));
						}
					}

					//2)Powerpoint registry entry is:
					//HKLM\SOFTWARE\Classes\PowerPointViewer.Show.12 : (version 2007)
					//HKLM\SOFTWARE\Classes\PowerPointViewer.Show.11 : (version 2003)
					//HKLM\SOFTWARE\Classes\PowerPoint.Show.12\shell\Show\command : (version >2008)
					//HKLM\SOFTWARE\Classes\PowerPoint.Show.11\shell\Show\command : (version 2003)
					var pkey = @"SOFTWARE\\Classes\\PowerPointViewer.Show.12\\shell\\Show\\command";
					// The four PowerPoint keys are tried in order, viewer 12, viewer 11,
					// PowerPoint 12, PowerPoint 11, and the first one that opens is used.
					var pexePath = string.Empty;
					var pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pkey);
					if (pRegKey == null)
					{
						pkey = @"SOFTWARE\\Classes\\PowerPointViewer.Show.11\\shell\\Show\\command";
						pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pkey);
					}
					if (pRegKey == null)
					{
						pkey = @"SOFTWARE\\Classes\\PowerPoint.Show.12\\shell\\Show\\command";
						pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pkey);
					}
					if (pRegKey == null)
					{
						pkey = @"SOFTWARE\\Classes\\PowerPoint.Show.11\\shell\\Show\\command";
						pRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(pkey);
					}
					if (pRegKey != null)
					{
						// The key's default value is a command line. The " /s "%1"" argument and
						// then every quote are removed, so "D:\PPT\PPTVIEW.EXE" /s "%1" becomes
						// D:\PPT\PPTVIEW.EXE. If the default value is missing, Replace is called
						// on null and the whole call returns ERRORGENERAL.
						pexePath = pRegKey.GetValue(String.Empty) as string;
						pexePath = pexePath.Replace(" /s \"%1\"", string.Empty);
						pexePath = pexePath.Replace("\"", string.Empty);
						list.Add(string.Format("PowerPoint:{0}", pexePath));
					}

					//3)VNC Viewer key is HKEY_LOCAL_MACHINE\SOFTWARE\Classes\VNC.ConnectionInfo\shell\Open\Command
					var tkey = @"SOFTWARE\\Classes\\VNC.ConnectionInfo\\shell\\Open\\Command";
					var texePath = string.Empty;
					var tRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(tkey);
					if (tRegKey != null)
					{
						// Same cleanup as PowerPoint, but the argument removed is " -config "%1"".
						texePath = tRegKey.GetValue(string.Empty) as string;
						texePath = texePath.Replace(" -config \"%1\"", string.Empty);
						texePath = texePath.Replace("\"", string.Empty);
						list.Add(string.Format("VNC:{0}", texePath));
					}

					//4) Internet Explorer registry entry is HKLM:\SOFTWARE\Microsoft\Windows\CurrentVersion\ProgramFilesDir
					var ikey = @"SOFTWARE\\Microsoft\\Windows\\CurrentVersion";
					var iexePath = string.Empty;
					var iRegKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(ikey);
					if (iRegKey != null)
					{
						// The Internet Explorer path comes from ProgramFilesDir and is not checked
						// for existence. D:\Programs becomes "IE:D:\Programs\Internet
						// Explorer\iExplore.exe".
						iexePath = iRegKey.GetValue("ProgramFilesDir") as string;
						if (!string.IsNullOrEmpty(iexePath))
						{
							iexePath += System.IO.Path.DirectorySeparatorChar + @"Internet Explorer" + System.IO.Path.DirectorySeparatorChar + @"iExplore.exe";
							list.Add(string.Format("IE:{0}", iexePath));
						}
					}
				}
				else if (Environment.OSVersion.Platform == PlatformID.Unix)
				{
					// vnc is always searched for, and vlc only when supported. Each program is
					// looked for in the PATH folders in order, and the break keeps only the first
					// hit. With PATH "/usr/local/bin:/usr/bin" and vlc in both, the entry is
					// "vlc:/usr/local/bin/vlc". If PATH is unset, Split is called on null and the
					// result is ERRORGENERAL.
					var exes = new List<string>();
					if (isVlcSupported)
						exes.Add("vlc");
					exes.Add("vnc");
					var paths = Environment.GetEnvironmentVariable("PATH").Split(':');
					foreach (var exe in exes)
					{
						foreach (var path in paths)
						{
							if (System.IO.File.Exists(System.IO.Path.Combine(path, exe)))
							{
								list.Add(exe + ':' + System.IO.Path.Combine(path, exe));
								break;
							}
						}
					}
				}
				//sort
				list.Sort();
				//output
				installedApps = list.ToArray();
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return NorreTraResult.NOERROR;
			}
			catch (Exception exception)
			{
				installedApps = null;
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		#region Image Management
		/// <summary>
		/// The path flag picks what is returned: true gives the images folder, false gives the
		/// image names. For names, NO_SITEMANAGER_DATABASE is passed through but leaves the output
		/// null, and any other failure becomes ERRORGENERAL. On success the names are joined with
		/// CRLF, so ["a.png","b.png"] becomes "a.png\r\nb.png".
		/// </summary>
		public NorreTraResult Image(out string imagesListOrPath, bool path)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				imagesListOrPath = null;
				NorreTraResult operationResult;
				if (path)
				{
					operationResult = imagesManager.GetImagesLocation(out imagesListOrPath);
				}
				else
				{
					var imagesName = (string[])null;
					operationResult = imagesManager.GetImagesNames(out imagesName);
					switch (operationResult)
					{
						case NorreTraResult.NOERROR:
						case NorreTraResult.NO_SITEMANAGER_DATABASE:
							break;
						default:
							operationResult = NorreTraResult.ERRORGENERAL;
							break;
					}
					if (operationResult == NorreTraResult.NOERROR)
					{
						imagesListOrPath = string.Join("\r\n", imagesName);
					}
				}
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return operationResult;
			}
			catch (Exception exception)
			{
				imagesListOrPath = null;
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}

		/// <summary>
		/// Passes on the images manager's result unchanged.
		/// </summary>
		public NorreTraResult ClearDatabase_Images()
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				var operationResult = imagesManager.ClearImage();
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return operationResult;
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion
		#region Database Management
		/// <summary>
		/// Maps the true/false result of removing the desktop info file to NOERROR or ERRORGENERAL.
		/// </summary>
		public NorreTraResult ClearDatabase_OutputLayout()
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				bool removed = dataBase.RemoveDesktopInfoFromDisk();
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return (removed ? NorreTraResult.NOERROR : NorreTraResult.ERRORGENERAL);
			}
			catch (Exception exception)
			{
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion

		#region Fonts
		/// <summary>
		/// Collects installed font family names from System.Drawing, skipping exact, case-sensitive
		/// duplicates. An empty list returns LAYOUT_NOT_FOUND instead of NOERROR, while the empty
		/// list is still handed back.
		/// </summary>
		public NorreTraResult GetFontList(out List<string> fontList)
		{
			try
			{
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Entered");
				fontList = new List<string>();
				var list_installed_fonts = new InstalledFontCollection();
				foreach (var ff in list_installed_fonts.Families)
				{
					if (!fontList.Contains(ff.Name))
						fontList.Add(ff.Name);
				}
				this.Log().Debug("{0} - {1}", NorreTraUtils.GetCurrentMethodName(), "Exited");
				return (fontList.Count > 0 ? NorreTraResult.NOERROR : NorreTraResult.LAYOUT_NOT_FOUND);
			}
			catch (Exception exception)
			{
				fontList = null;
				this.Log().Error("{0} : {1}.", "Application crashed. Call stack", exception.StackTrace);
				return NorreTraResult.ERRORGENERAL;
			}
		}
		#endregion
	}
	#endregion
}
