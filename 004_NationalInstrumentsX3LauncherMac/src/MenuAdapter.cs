/*
 * Builds the native macOS menu bar from a cross-platform menu tree and reports clicks back as
 * tag-based events. LoadMenus keeps only the first top-level menu, retitles and wires its prefixed
 * placeholder items, then converts each X3MenuItem recursively through LoadMenusHelper, which
 * records each native item against its tag in two dictionaries. UpdateMenuItems uses those tags to
 * change enabled, hidden and checked state; updates for tags with no native item yet are queued
 * and retried at the end of the next LoadMenus. Each wired item routes its clicks through
 * Handle_MenuItemClicked, which looks up the tag and raises OnMenuClicked.
 */
using MonoMac.AppKit;
using MonoMac.Foundation;
using NationalInstruments.X3.LauncherShared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.X3.Launcher.Mac
{
    /// <summary>
    /// Adapter to go from generic menus to native menu.
    /// </summary>
    public class MenuAdapter
    {
        /// <summary>
        /// Tag to native item, filled only by LoadMenusHelper; UpdateMenuItems can reach an item
        /// only if its tag is here.
        /// </summary>
        private Dictionary<string, NSMenuItem> _tagToMenuItemMap = new Dictionary<string, NSMenuItem>();
        /// <summary>
        /// Native item to tag, read on every click; also holds the SL_IMPLEMENTED_ application-menu
        /// items, which are absent from _tagToMenuItemMap, so updates for their tags are queued
        /// rather than applied.
        /// </summary>
        private Dictionary<NSMenuItem, string> _menuItemToTagMap = new Dictionary<NSMenuItem, string>();

        /// <summary>
        /// Updates whose tag had no native item when they arrived; LoadMenus replays them once
        /// after building the menus.
        /// </summary>
        private List<UpdateMenuItem> _delayedUpdateMenuItems = new List<UpdateMenuItem>();

        private NSMenu _mainMenu;

        /// <summary>
        /// Title prefixes marking placeholder items in the first main menu: both kinds get a title
        /// from MacApplicationMenuTagsToTitles, but only SL_IMPLEMENTED_ items report clicks.
        /// </summary>
        private const string SilverlightLocalizedMenuItemPrefix = "SL_LOCALIZED_";
        private const string SilverlightImplementedMenuItemPrefix = "SL_IMPLEMENTED_";

        public event EventHandler<MenuItemClickedEventArgs> OnMenuClicked;

        public MenuAdapter(NSMenu mainMenu)
        {
            _mainMenu = mainMenu;
            // With auto-enabling off, AppKit does not recompute item enablement, so the Enabled
            // values set by this class are the ones shown.
            _mainMenu.AutoEnablesItems = false;
        }

        private static Tuple<string, NSEventModifierMask> CreateCommandKeyShortcut(string letter)
        {
            return CreateKeyboardShortcut(letter, NSEventModifierMask.CommandKeyMask);
        }
        private static Tuple<string, NSEventModifierMask> CreateKeyboardShortcut(string letter, NSEventModifierMask modifier)
        {
            return new Tuple<string, NSEventModifierMask>(letter, modifier);
        }

        /// <summary>
        /// Removes every underscore, not only the first, e.g. "_Open" becomes "Open".
        /// </summary>
        private string RemoveWindowsSpecificCharactersFromTitle(string title)
        {
            return title.Replace("_", String.Empty);
        }

        /// <summary>
        /// Order matters: old menus are removed, the application menu is patched, new menus are
        /// built and registered, and only then are queued updates replayed against the new tag map.
        /// </summary>
        public void LoadMenus(DeliverInitialSilverlightSuppliedInfoRequest request)
        {
            List<X3MenuItem> menuItems = request.Menus;

            // Native objects autoreleased during the rebuild are released when this pool is
            // disposed at the end of the block.
            using (var pool = new NSAutoreleasePool())
            {
                // Remove everything but the main menu
                for (int i = _mainMenu.Count - 1; i >= 1; i--)
                {
                    // Removes from the end down to index 1 so earlier indices stay valid while
                    // deleting; index 0, the application menu, is kept.
                    _mainMenu.RemoveItemAt(i);
                }

                // Customize the first item of the main menu. The About, Window, and Help menus take their items
                // from elsewhere
                foreach (NSMenuItem mainMenuItem in _mainMenu.ItemAt(0).Submenu.ItemArray())
                {
                    // Requires the first main menu item to have a submenu; items without either
                    // prefix are left untouched.
                    if (mainMenuItem.Title.StartsWith(SilverlightImplementedMenuItemPrefix) || mainMenuItem.Title.StartsWith(SilverlightLocalizedMenuItemPrefix))
                    {
                        // The tag is the title with the prefix stripped, e.g.
                        // "SL_IMPLEMENTED_Preferences" gives "Preferences".
                        string tag = mainMenuItem.Title.Replace(SilverlightImplementedMenuItemPrefix, String.Empty).Replace(SilverlightLocalizedMenuItemPrefix, String.Empty);
                        if (mainMenuItem.Title.StartsWith(SilverlightImplementedMenuItemPrefix))
                        {
                            // This menu item is technically "localized" in the sense that it has its title changed by
                            // the menu xml file, but we don't want (sort of by design) to subscribe to the name changing
                            // type.

                            _menuItemToTagMap[mainMenuItem] = tag;
                            mainMenuItem.Activated += Handle_MenuItemClicked;
                        }

                        if (request.MacApplicationMenuTagsToTitles != null)
                        {
                            var entryWithTag = request.MacApplicationMenuTagsToTitles.Where(t => t.Key == tag).FirstOrDefault();
                            // If no entry matches the tag, the item keeps its prefixed title.
                            if (entryWithTag != null)
                            {
                                mainMenuItem.Title = RemoveWindowsSpecificCharactersFromTitle(entryWithTag.Value);
                            }
                        }
                    }
                }

                // Each top-level item is appended after the application menu, so the new menus
                // follow it in the menu bar in request order.
                foreach (X3MenuItem item in menuItems)
                {
                    NSMenuItem nativeMenuItem = new NSMenuItem();
                    LoadMenusHelper(nativeMenuItem, item);
                    _mainMenu.AddItem(nativeMenuItem);
                }

                // Now Update menu items based on delayed updates
                List<UpdateMenuItem> delayedUpdates = _delayedUpdateMenuItems.ToList();
                BatchUpdateMenuItemRequest batch = new BatchUpdateMenuItemRequest();
                batch.Updates = delayedUpdates;
                // The queue is copied and cleared before replaying because UpdateMenuItems appends
                // still-unknown tags back onto it; enumerating the list it modifies would throw,
                // and without clearing, entries would be duplicated.
                _delayedUpdateMenuItems.Clear();

                // Calling this causes the delayed update menus stored above to be attempted to reapplied.
                UpdateMenuItems(batch);
            }
        }

        /// <summary>
        /// Each flag is nullable and null means leave unchanged, e.g. IsEnabled = false with the
        /// others null only disables the item. An update for an unknown tag is queued whole,
        /// keeping arrival order.
        /// </summary>
        public void UpdateMenuItems(BatchUpdateMenuItemRequest batchUpdateMenuItemRequest)
        {
            foreach (var update in batchUpdateMenuItemRequest.Updates)
            {
                var tag = update.Tag;

                if (_tagToMenuItemMap.ContainsKey(tag))
                {
                    var menuItem = _tagToMenuItemMap[tag];

                    // NSMenu API too complicated to store and override these easily.
                    if (update.IsEnabled != null)
                    {
                        menuItem.Enabled = update.IsEnabled.Value;
                    }
                    if (update.IsHidden != null)
                    {
                        menuItem.Hidden = update.IsHidden.Value;
                    }
                    if (update.IsChecked != null)
                    {
                        // A checked item shows the On state (a checkmark); false clears it to Off.
                        menuItem.State = (update.IsChecked.Value) ? NSCellStateValue.On : NSCellStateValue.Off;
                    }
                }
                else
                {
                    _delayedUpdateMenuItems.Add(update);
                }
            }
        }

        /// <summary>
        /// Returns the AppKit key-equivalent string for a cross-platform key; Key.None and any key
        /// not listed give an empty string, which means no shortcut. Letters are lowercase because
        /// Shift is carried by the modifier mask.
        /// </summary>
        private string GetKeyEquivalent(Key key)
        {
            switch(key)
            {
                case Key.None: return String.Empty;
                // This is a verbatim string, so it holds the two characters backslash and r, not a
                // carriage return.
                case Key.Return: return @"\r"; // this gets somewhat hacked to look like the cross-platform treatment
                // The escape control character, U+001B.
                case Key.Escape: return "\u001b";
                case Key.Space: return " ";
                // The key equivalent is the function key's character (AppKit's NSFunctionKey code).
                case Key.Left: return string.Format("{0}", (char)NSFunctionKey.LeftArrow);
                case Key.Up: return string.Format("{0}", (char)NSFunctionKey.UpArrow);
                case Key.Right: return string.Format("{0}", (char)NSFunctionKey.RightArrow);
                case Key.Down: return string.Format("{0}", (char)NSFunctionKey.DownArrow);
                case Key.Delete: return string.Format("{0}", (char)NSFunctionKey.Delete);
                case Key.D0: return "0";
                case Key.D1: return "1";
                case Key.D2: return "2";
                case Key.D3: return "3";
                case Key.D4: return "4";
                case Key.D5: return "5";
                case Key.D6: return "6";
                case Key.D7: return "7";
                case Key.D8: return "8";
                case Key.D9: return "9";
                case Key.A: return "a";
                case Key.B: return "b";
                case Key.C: return "c";
                case Key.D: return "d";
                case Key.E: return "e";
                case Key.F: return "f";
                case Key.G: return "g";
                case Key.H: return "h";
                case Key.I: return "i";
                case Key.J: return "j";
                case Key.K: return "k";
                case Key.L: return "l";
                case Key.M: return "m";
                case Key.N: return "n";
                case Key.O: return "o";
                case Key.P: return "p";
                case Key.Q: return "q";
                case Key.R: return "r";
                case Key.S: return "s";
                case Key.T: return "t";
                case Key.U: return "u";
                case Key.V: return "v";
                case Key.W: return "w";
                case Key.X: return "x";
                case Key.Y: return "y";
                case Key.Z: return "z";
                case Key.F1: return string.Format("{0}", (char)NSFunctionKey.F1);
                case Key.F2: return string.Format("{0}", (char)NSFunctionKey.F2);
                case Key.F3: return string.Format("{0}", (char)NSFunctionKey.F3);
                case Key.F4: return string.Format("{0}", (char)NSFunctionKey.F4);
                case Key.F5: return string.Format("{0}", (char)NSFunctionKey.F5);
                case Key.F6: return string.Format("{0}", (char)NSFunctionKey.F6);
                case Key.F7: return string.Format("{0}", (char)NSFunctionKey.F7);
                case Key.F8: return string.Format("{0}", (char)NSFunctionKey.F8);
                case Key.F9: return string.Format("{0}", (char)NSFunctionKey.F9);
                case Key.F10: return string.Format("{0}", (char)NSFunctionKey.F10);
                case Key.F11: return string.Format("{0}", (char)NSFunctionKey.F11);
                case Key.F12: return string.Format("{0}", (char)NSFunctionKey.F12);
                case Key.Question: return "?";
                default: return String.Empty;
            }
        }

        /// <summary>
        /// ORs one AppKit flag per set modifier, e.g. Command | Shift gives CommandKeyMask |
        /// ShiftKeyMask; no modifiers give 0.
        /// </summary>
        private NSEventModifierMask GetKeyEquivalentModifierMask(ModifierKeys modifiers)
        {
            NSEventModifierMask ret = 0;

            if (modifiers.HasFlag(ModifierKeys.Alt))
            {
                ret |= NSEventModifierMask.AlternateKeyMask;
            }
            if (modifiers.HasFlag(ModifierKeys.Command))
            {
                ret |= NSEventModifierMask.CommandKeyMask;
            }
            if (modifiers.HasFlag(ModifierKeys.Control))
            {
                ret |= NSEventModifierMask.ControlKeyMask;
            }
            if (modifiers.HasFlag(ModifierKeys.Shift))
            {
                ret |= NSEventModifierMask.ShiftKeyMask;
            }

            return ret;
        }

        /// <summary>
        /// Copies one cross-platform item onto a native item, registers its tag, and recurses into
        /// its children to build a submenu.
        /// </summary>
        private void LoadMenusHelper(NSMenuItem nativeMenuItem, X3MenuItem x3Menu)
        {
            if (x3Menu.IsWindowsOnly)
            {
                // Returns before any property, handler or map entry is set, so the native item
                // gets no title, receives no updates and raises no clicks.
                return;
            }

            nativeMenuItem.Title = RemoveWindowsSpecificCharactersFromTitle(x3Menu.Title);
            nativeMenuItem.Enabled = x3Menu.IsEnabled;
            nativeMenuItem.Hidden = x3Menu.IsHidden;
            // The handler is attached before the tag is registered below; this is fine because
            // both happen in this same synchronous call, before any click can arrive.
            nativeMenuItem.Activated += Handle_MenuItemClicked;
            nativeMenuItem.State = x3Menu.IsChecked ? NSCellStateValue.On : NSCellStateValue.Off;

            if (x3Menu.MacShortcut != null)
            {
                nativeMenuItem.KeyEquivalent = GetKeyEquivalent(x3Menu.MacShortcut.Key);
                nativeMenuItem.KeyEquivalentModifierMask = GetKeyEquivalentModifierMask(x3Menu.MacShortcut.Modifiers);
            }

            // Add throws on a duplicate key, so tags must be unique across the whole tree.
            _tagToMenuItemMap.Add(x3Menu.Tag, nativeMenuItem);
            _menuItemToTagMap.Add(nativeMenuItem, x3Menu.Tag);

            // A submenu is created only when there is at least one child; an empty list leaves the
            // item as a plain command.
            if (x3Menu.MenuItems != null && x3Menu.MenuItems.Count > 0)
            {
                var submenu = new NSMenu();
                submenu.Title = nativeMenuItem.Title;
                // As with the main menu, this keeps AppKit from overriding the Enabled values set
                // on the children.
                submenu.AutoEnablesItems = false;

                foreach (X3MenuItem subItem in x3Menu.MenuItems)
                {
                    if (subItem.IsWindowsOnly)
                    {
                        continue;
                    }
                    else if (subItem.Tag.Equals("{1AF63942-536A-4F89-AC8D-69BC803EB302}"))
                    {
                        // A child with this fixed tag becomes a separator and is never registered
                        // in the tag maps.
                        submenu.AddItem(NSMenuItem.SeparatorItem);
                    }
                    else
                    {
                        NSMenuItem nativeSubItem = new NSMenuItem();
                        // Recursion follows the tree depth, and Windows-only children are skipped
                        // before this call.
                        LoadMenusHelper(nativeSubItem, subItem);
                        submenu.AddItem(nativeSubItem);
                    }
                }

                nativeMenuItem.Submenu = submenu;
            }
        }

        void Handle_MenuItemClicked(object sender, EventArgs e)
        {
            // With no subscribers, clicks are dropped.
            if (OnMenuClicked != null && sender is NSMenuItem)
            {
                var menuItem = sender as NSMenuItem;

                // Uses the indexer, which throws if the item is missing, but every item wired to
                // this handler is also added to _menuItemToTagMap.
                string tag = _menuItemToTagMap[menuItem];

                var eventArgs = new MenuItemClickedEventArgs(tag);
                OnMenuClicked(this, eventArgs);
            }
        }
    }

    /// <summary>
    /// Simple event args for menu clicks
    /// </summary>
    public class MenuItemClickedEventArgs : EventArgs
    {
        /// <summary>
        /// Generic clicked menu event
        /// </summary>
        /// <param name="tag"></param>
        public MenuItemClickedEventArgs(string tag)
        {
            // Carries the tag registered for the clicked native item, either an X3MenuItem.Tag or
            // a prefix-stripped application-menu tag.
            Tag = tag;
        }

        /// <summary>
        /// X3 Tag of the clicked menu
        /// </summary>
        public string Tag { get; private set; }
    }
}
