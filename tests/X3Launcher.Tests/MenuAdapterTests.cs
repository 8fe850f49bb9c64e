/*
 * Checks the Mac launcher's MenuAdapter and MainWindowController's file-filter parsing against
 * hand-built AppKit menus. Each menu test builds a main menu whose first item holds an application
 * submenu, sends requests to the adapter, then inspects the resulting NSMenu items. The filter
 * test reaches a private method through reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using MonoMac.AppKit;
using NationalInstruments.X3.Launcher.Mac;
using NationalInstruments.X3.LauncherShared;
using Xunit;

namespace X3Launcher.Tests
{
    /// <summary>The rules the menu and prompt jobs rest on, through the launcher's own classes.</summary>
    public class MenuAdapterTests
    {
        /// <summary>
        /// Builds a main menu with one "App" item and the given titles in its submenu, so loaded
        /// menus are expected to follow at index 1.
        /// </summary>
        static NSMenu MainMenu(params string[] applicationMenuTitles)
        {
            var appMenu = new NSMenu("App");
            foreach (var title in applicationMenuTitles)
                appMenu.AddItem(new NSMenuItem(title));
            var main = new NSMenu();
            main.AddItem(new NSMenuItem("App") { Submenu = appMenu });
            return main;
        }

        static X3MenuItem Item(string title, string tag, params X3MenuItem[] items) =>
            new X3MenuItem { Title = title, Tag = tag, MenuItems = items.ToList() };

        [Fact]
        public void UpdatesBeforeTheMenus_AreAppliedOnLoad_WindowsOnlyItemsSkipped_SeparatorTagGivesSeparator()
        {
            var main = MainMenu();
            var adapter = new MenuAdapter(main);
            // This update arrives before LoadMenus, while no "Save" item exists yet; the
            // assertions below expect it to be applied once the item is created.
            adapter.UpdateMenuItems(new BatchUpdateMenuItemRequest { Updates = { new UpdateMenuItem { Tag = "Save", IsEnabled = false, IsChecked = true } } });

            adapter.LoadMenus(new DeliverInitialSilverlightSuppliedInfoRequest
            {
                Menus = new List<X3MenuItem>
                {
                    Item("_File", "File", new X3MenuItem { Title = "_Save", Tag = "Save", MacShortcut = new MenuShortcut { Key = Key.Escape } },
                        Item("", "{1AF63942-536A-4F89-AC8D-69BC803EB302}"),
                        new X3MenuItem { Title = "E_xit", Tag = "Exit", IsWindowsOnly = true })
                }
            });

            Assert.Equal(2, main.Count);
            var file = main.ItemAt(1).Submenu.ItemArray();
            // Exit is Windows-only and is dropped, and the underscore in "_Save" is removed.
            Assert.Equal(new[] { "Save", "" }, file.Select(i => i.Title));
            Assert.False(file[0].Enabled);
            Assert.Equal(NSCellStateValue.On, file[0].State);
            // The Escape key is expected to become the escape character as the key equivalent.
            Assert.Equal("\u001b", file[0].KeyEquivalent);
            Assert.True(file[1].IsSeparatorItem);
        }

        [Fact]
        public void ApplicationMenu_PrefixedItemsAreRetitled_OnlyImplementedOnesReportClicks()
        {
            var main = MainMenu("SL_IMPLEMENTED_About", "SL_LOCALIZED_Quit", "Hide");
            var adapter = new MenuAdapter(main);
            var clicked = new List<string>();
            adapter.OnMenuClicked += (s, e) => clicked.Add(e.Tag);

            adapter.LoadMenus(new DeliverInitialSilverlightSuppliedInfoRequest
            {
                Menus = new List<X3MenuItem>(),
                MacApplicationMenuTagsToTitles = new List<MenuTagTitle>
                {
                    new MenuTagTitle { Key = "About", Value = "_About Editor" }, new MenuTagTitle { Key = "Quit", Value = "_Quit Editor" }
                }
            });

            var items = main.ItemAt(0).Submenu.ItemArray();
            // Prefixed titles take the values keyed by the text after the prefix, without
            // underscores, while the unprefixed "Hide" keeps its title.
            Assert.Equal(new[] { "About Editor", "Quit Editor", "Hide" }, items.Select(i => i.Title));
            foreach (var item in items)
                item.Click();
            // Of the three items, only the SL_IMPLEMENTED_ one raises OnMenuClicked, reporting the
            // tag "About".
            Assert.Equal(new[] { "About" }, clicked);
        }

        /// <summary>
        /// The first filter lists "*.*", so other types are allowed; the second lacks it, so they
        /// are not; an empty filter gives no type list and allows any type.
        /// </summary>
        [Theory]
        [InlineData("Projects|*.ev3;*.txt|All|*.*", new[] { "ev3", "txt" }, true)]
        [InlineData("Projects|*.ev3", new[] { "ev3" }, false)]
        [InlineData("", null, true)]
        public void FileDialogFilter_GivesAllowedTypes_AndWhetherOthersAreAllowed(string filter, string[] types, bool others)
        {
            // The constructor is skipped, so the private method must not rely on state set there.
            var controller = FormatterServices.GetUninitializedObject(typeof(MainWindowController));
            var method = typeof(MainWindowController).GetMethod("GetAllowedFileTypesFromFilter", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The second slot receives the method's out flag after Invoke.
            var args = new object[] { filter, null };

            Assert.Equal(types, (string[])method.Invoke(controller, args));
            Assert.Equal(others, (bool)args[1]);
        }
    }
}
