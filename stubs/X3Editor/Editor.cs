// Stands in for the X3 editor program that the launcher starts: it delivers a small menu tree and the window title,
// reports that it has loaded, asks for file names from File > Open... / Save As..., answers menu clicks with menu
// updates, and prints ("editor: ...") every menu click, file-dialog answer, opened file and shutdown it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.X3.ClientInterfaces;
using NationalInstruments.X3.LauncherService;
using NationalInstruments.X3.LauncherShared;

namespace NationalInstruments.X3.LauncherCore
{
	internal class Editor
	{
		const string SeparatorTag = "{1AF63942-536A-4F89-AC8D-69BC803EB302}";
		const string ProjectFilter = "Projects|*.ev3";

		readonly X3LauncherService service;
		readonly string crashReportPath;
		X3PromptForStorageNameOptions pendingPrompt;
		string project;
		bool showGrid = true;

		internal Editor (X3LauncherService service, string crashReportPath)
		{
			this.service = service;
			this.crashReportPath = crashReportPath;
		}

		static void Print (string text)
		{
			Console.WriteLine ("editor: " + text);
		}

		internal void Start ()
		{
			Print ("started" + (crashReportPath != null ? " (crash report of the last run: " + crashReportPath + ")" : ""));
			service.AppFullyLoaded ();
		}

		static X3MenuItem Item (string title, string tag, Key key = Key.None, ModifierKeys modifiers = ModifierKeys.Command, params X3MenuItem[] items)
		{
			return new X3MenuItem {
				Title = title,
				Tag = tag,
				MacShortcut = key == Key.None ? null : new MenuShortcut { Key = key, Modifiers = modifiers },
				MenuItems = items.ToList ()
			};
		}

		internal void DeliverInitialInfo ()
		{
			var menus = new List<X3MenuItem> {
				Item ("_File", "File", items: new[] {
					Item ("_New", "New", Key.N),
					Item ("_Open...", "Open", Key.O),
					Item ("", SeparatorTag),
					Item ("_Save", "Save", Key.S),
					Item ("Save _As...", "SaveAs", Key.S, ModifierKeys.Command | ModifierKeys.Shift),
					Item ("_Close Project", "CloseProject"),
					new X3MenuItem { Title = "E_xit", Tag = "Exit", IsWindowsOnly = true }
				}),
				Item ("_View", "View", items: new[] {
					Item ("Show _Grid", "ShowGrid", Key.G),
					Item ("Zoom _In", "ZoomIn", Key.Up),
					Item ("Zoom _Out", "ZoomOut", Key.Down)
				}),
				Item ("_Help", "HelpMenu", items: new[] {
					Item ("_Help Contents", "HelpContents", Key.F1, ModifierKeys.None)
				})
			};
			var file = menus [0].MenuItems;
			file.Single (i => i.Tag == "Save").IsEnabled = false;
			file.Single (i => i.Tag == "CloseProject").IsHidden = true;
			menus [1].MenuItems [0].IsChecked = showGrid;
			Print ("delivering menus and window title");
			service.DeliverInitialInfo (new DeliverInitialSilverlightSuppliedInfoRequest {
				WindowTitle = "Untitled - X3 Editor",
				LocalizedEditorHasCrashedString = "The editor has stopped unexpectedly.",
				Menus = menus,
				MacApplicationMenuTagsToTitles = new List<MenuTagTitle> {
					new MenuTagTitle { Key = "About", Value = "_About X3 Editor" },
					new MenuTagTitle { Key = "Quit", Value = "_Quit X3 Editor" }
				}
			});
		}

		internal void MenuClicked (string tag)
		{
			Print ("menu clicked: " + tag);
			switch (tag) {
			case "Open":
				Prompt (new X3PromptForStorageNameOptions { PromptForOpen = true, Multiselect = true, Filter = ProjectFilter, Title = "Open Project" });
				break;
			case "Save":
				if (project != null)
					Print ("saved " + project);
				else
					goto case "SaveAs";
				break;
			case "SaveAs":
				Prompt (new X3PromptForStorageNameOptions {
					Filter = ProjectFilter, Title = "Save Project As",
					InitialDirectory = project != null ? Path.GetDirectoryName (project) : null,
					DefaultFileName = project != null ? Path.GetFileName (project) : "Untitled.ev3"
				});
				break;
			case "CloseProject":
				SetProject (null);
				break;
			case "ShowGrid":
				showGrid = !showGrid;
				Update (new UpdateMenuItem { Tag = "ShowGrid", IsChecked = showGrid });
				break;
			}
		}

		void Prompt (X3PromptForStorageNameOptions options)
		{
			pendingPrompt = options;
			Print ((options.PromptForOpen ? "asking for a file to open: " : "asking for a file name to save: ") + options.Title);
			service.PromptForStorageName (options);
		}

		internal void FileDialogFinished (IEnumerable<string> paths, bool cancelled)
		{
			var chosen = paths == null ? new List<string> () : paths.ToList ();
			Print ("file dialog finished: " + (cancelled ? "cancelled" : string.Join ("; ", chosen)));
			var prompt = pendingPrompt;
			pendingPrompt = null;
			if (cancelled || prompt == null || chosen.Count == 0)
				return;
			if (prompt.PromptForOpen) {
				foreach (var path in chosen)
					Print ("opened " + path);
			} else {
				Print ("saved " + chosen [0]);
			}
			SetProject (chosen.Last ());
		}

		internal void OpenFileFromDisk (string path)
		{
			Print ("open file from disk: " + path);
			SetProject (path);
		}

		void SetProject (string path)
		{
			project = path;
			Update (new UpdateMenuItem { Tag = "Save", IsEnabled = path != null }, new UpdateMenuItem { Tag = "CloseProject", IsHidden = path == null });
		}

		void Update (params UpdateMenuItem[] updates)
		{
			service.BatchUpdateMenuItems (new BatchUpdateMenuItemRequest { Updates = updates.ToList () });
		}

		internal void Shutdown ()
		{
			Print ("shutdown requested; shutting down");
		}

		internal void Stop ()
		{
			Print ("stopped");
		}
	}
}
