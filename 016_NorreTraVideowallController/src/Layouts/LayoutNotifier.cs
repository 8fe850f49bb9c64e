/*
 * Keeps an in-memory list of layouts, loaded from the "*.Layout" files in the database folder, and
 * is the single place where layouts, their windows, overlays, borders and backgrounds are changed.
 * Nearly every public edit method looks the layout up by name, case-insensitively, changes the
 * cached object or a cloned copy, and then calls OnNext on each subscribed observer with a
 * LayoutInfoChangeItem. That item carries the layout, the affected window or null, a window index
 * (-1 for layout-level events), whether the layout is the ActiveLayout, and flags that say what
 * changed. Observers are kept in a shared list that the Unsubscriber also edits, and a
 * LayoutSerializer observer is always placed last so that it runs after the others.
 */
namespace NorreTra.VideowallController.Layouts
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using NorreTra.Common;

  /// <summary>
  ///     The layout notifier is stateful and will track the current state of all the layouts in the configurator.
  /// <remarks>
  ///     Subscribers can subscribe to be notified of changes to the layouts.
  ///     When the position or order of the observer list can imply the chronological order of notifications.
  /// </remarks>
  /// </summary>
  public class LayoutNotifier : IObservable<LayoutInfoChangeItem>
  {
    #region Fields

    /// <summary>
    ///     A list holding the observers in the order they are notified.
    /// </summary>
    private System.Collections.Generic.List<System.IObserver<LayoutInfoChangeItem>> observers;

    /// <summary>
    /// Layouts loaded from disk; a file that fails to load (LoadLayoutInfo returns null on any
    /// error) is left out.
    /// </summary>
    private List<LayoutInfo> layouts;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Reads every layout file once at construction; a file that fails to load is skipped rather
    /// than failing construction.
    /// </summary>
    public LayoutNotifier()
    {
      // initialize layout-related variables
      layouts = new List<LayoutInfo>();

      // don't forget to initialize the observers
      observers = new List<IObserver<LayoutInfoChangeItem>>();

      // populate locally cached layout info
      FileInfo[] dbFiles = new DirectoryInfo(Database.DatabaseLocation).GetFiles("*.Layout");
      foreach (FileInfo file in dbFiles)
      {
        // Strips the extension so LoadLayoutInfo can add it back, e.g. "Main.Layout" becomes
        // "Main".
        string fileName = file.Name.Remove(file.Name.Length - ".Layout".Length, ".Layout".Length);
        LayoutInfo layout = this.LoadLayoutInfo(Path.Combine(NorreTra.VideowallController.Database.DatabaseLocation, fileName));
        if (layout != null)
          this.layouts.Add(layout);
      }
    }

    #endregion Constructors

    #region Properties

    /// <summary>
    /// Holds the name of the layout currently shown; the methods below compare it
    /// case-insensitively and pass the result to observers as the item's active flag.
    /// </summary>
    public string ActiveLayout { get; set; }

    public string[] LayoutNames
    {
      get
      {
        // OfType also drops any null entries, so only loaded layouts contribute a name.
        return this.layouts.OfType<LayoutInfo>().Select(l => l.Name).ToArray();
      }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    ///     Returns the layout by the specified name.
    /// </summary>
    /// <param name="name">The layout to retrieve.</param>
    /// <returns>The layout</returns>
    public LayoutInfo GetLayoutInfo(string name)
    {
        // Returns null when no name matches; with duplicate names the first one added wins.
        LayoutInfo layout = this.layouts.Find(x => x.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        return layout;
    }

    /// <summary>
    ///     Subscribes an observer for layout changes.  If subscribed a second time, nothing is performed.
    /// </summary>
    /// <param name="observer">The observer to subscribe.</param>
    /// <returns>An un-subscriber for the observer.</returns>
    public IDisposable Subscribe(IObserver<LayoutInfoChangeItem> observer)
    {
      // A repeat subscription adds nothing, but it still returns a new unsubscriber for the same
      // observer.
      if (!observers.Contains(observer))
      {
        // LayoutSerializer needs to run after the other observers, so we'll put the others at the beginning of the list
        if (observer.GetType() == typeof(LayoutSerializer))
        {
          observers.Add(observer);
        }
        else
        {
          // Because each new observer goes to index 0, observers other than the serializer are
          // notified in the reverse of the order in which they subscribed.
          observers.Insert(0, observer);
        }
      }

      // The unsubscriber holds this same list, so disposing it removes the observer from this
      // notifier's notifications.
      return new Unsubscriber<LayoutInfoChangeItem>(observers, observer);
    }

    public void AddLayout(LayoutInfo layout)
    {
      // Names are not checked for duplicates here; GetLayoutInfo and the other lookups find
      // whichever matching layout was added first.
      this.layouts.Add(layout);

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(layout, null, -1, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.LAYOUT_ADDED));
      }
    }

    /// <summary>
    /// Copies the file on disk first and then reloads the copy, so the new layout starts with the
    /// saved state of the old one. It also renames the copy in memory and announces it through
    /// AddLayout. File.Copy throws if the target file already exists.
    /// </summary>
    public NorreTraResult CopyLayout(string oldName, string newName)
    {
      string oldFile = GetLayoutFilePath(oldName);
      string newFile = GetLayoutFilePath(newName);
      File.Copy(oldFile, newFile);
      // LoadLayoutInfo appends the extension itself, so only the bare name is combined with the
      // folder here.
      LayoutInfo layoutCopy = LoadLayoutInfo(Path.Combine(Database.DatabaseLocation, newName));
      layoutCopy.Name = newName;
      AddLayout(layoutCopy);
      return NorreTraResult.Success;
    }

    /// <summary>
    ///     Updates the window info in the specified layout.  Only non-null properties of the WindowInfo object are set.
    /// </summary>
    /// <param name="layout">The layout to modify.</param>
    /// <param name="windowIndex">The window info object to update.</param>
    /// <param name="changedWindowInfo">The window changes</param>
    public void UpdateWindow(string layout, int windowIndex, WindowInfo changedWindowInfo)
    {
      // Collects one flag per kind of change; observers receive the combined flags in a single
      // notification at the end.
      LayoutChangesFlags flags = LayoutChangesFlags.None;

      // The layout must exist and windowIndex must be a valid position in its Windows list.
      var layoutInfo = this.GetLayoutInfo(layout);
      var windowInfo = layoutInfo.Windows[windowIndex];

      // For each ProcAmp, a null field in the change means it is not being changed. A null current
      // value counts as its default (50 here, 0 for hue), so a change to that default value is not
      // flagged. Example: the current saturation is null and 50 is requested, so nothing is stored
      // and no flag is set.
      if (changedWindowInfo.ProcAmps.Saturation != null)
      {
        var saturation = windowInfo.ProcAmps.Saturation ?? 50;
        if (saturation != changedWindowInfo.ProcAmps.Saturation.Value)
        {
          windowInfo.ProcAmps.Saturation = changedWindowInfo.ProcAmps.Saturation;
          flags |= LayoutChangesFlags.WINDOW_PROCAMPS_CHANGED;
        }
      }

      if (changedWindowInfo.ProcAmps.Hue != null)
      {
        var hue = windowInfo.ProcAmps.Hue ?? 0;
        if (hue != changedWindowInfo.ProcAmps.Hue.Value)
        {
          windowInfo.ProcAmps.Hue = changedWindowInfo.ProcAmps.Hue;
          flags |= LayoutChangesFlags.WINDOW_PROCAMPS_CHANGED;
        }
      }

      if (changedWindowInfo.ProcAmps.Contrast != null)
      {
        var contrast = windowInfo.ProcAmps.Contrast ?? 50;
        if (contrast != changedWindowInfo.ProcAmps.Contrast.Value)
        {
          windowInfo.ProcAmps.Contrast = changedWindowInfo.ProcAmps.Contrast;
          flags |= LayoutChangesFlags.WINDOW_PROCAMPS_CHANGED;
        }
      }

      if (changedWindowInfo.ProcAmps.Brightness != null)
      {
        var brightness = windowInfo.ProcAmps.Brightness ?? 50;
        if (brightness != changedWindowInfo.ProcAmps.Brightness.Value)
        {
          windowInfo.ProcAmps.Brightness = changedWindowInfo.ProcAmps.Brightness;
          flags |= LayoutChangesFlags.WINDOW_PROCAMPS_CHANGED;
        }
      }

      // Filtering is copied whenever it is present, even if it is equal to the current value.
      if (changedWindowInfo.HasFiltering)
      {
        windowInfo.WindowFiltering = changedWindowInfo.WindowFiltering;
        flags |= LayoutChangesFlags.WINDOW_FILTERING_CHANGED;
      }

      if (changedWindowInfo.Source != null)
      {
        // The source is compared case-insensitively, so "Cam1" replacing "cam1" is not treated as
        // a change.
        if (windowInfo.Source == null ||
           !changedWindowInfo.Source.Equals(windowInfo.Source, StringComparison.InvariantCultureIgnoreCase))
        {
          windowInfo.Source = changedWindowInfo.Source;
          flags |= LayoutChangesFlags.WINDOW_SOURCE_CHANGED;
        }
      }

      if (changedWindowInfo.HasSize)
      {
        windowInfo.Size = changedWindowInfo.Size;
        flags |= LayoutChangesFlags.WINDOW_POSITION_CHANGED;
      }

      // The three geometric settings reset each other: coordinates set without a center also reset
      // the center, a center set without an angle resets the angle to 0, and an angle set without
      // a center resets the center.
      if (changedWindowInfo.HasGeometricCoordinates)
      {
        windowInfo.GeometricCoordinates = changedWindowInfo.GeometricCoordinates;

        if (!changedWindowInfo.HasGeometricRotationCenter)
        {
          windowInfo.GeometricRotationCenter = new Point<float>(float.MaxValue, float.MaxValue);
        }
        
        flags |= LayoutChangesFlags.WINDOW_GEOMETRIC_OPTION_CHANGED;
      }

      if (changedWindowInfo.HasGeometricRotationCenter)
      {
        windowInfo.GeometricRotationCenter = changedWindowInfo.GeometricRotationCenter;

        if (!changedWindowInfo.HasGeometricRotationAngle)
        {
          windowInfo.GeometricRotationAngle = 0f;
        }

        flags |= LayoutChangesFlags.WINDOW_GEOMETRIC_OPTION_CHANGED;
      }

      if (changedWindowInfo.HasGeometricRotationAngle)
      {
        windowInfo.GeometricRotationAngle = changedWindowInfo.GeometricRotationAngle;

        if (!changedWindowInfo.HasGeometricRotationCenter)
        {
          windowInfo.GeometricRotationCenter = new Point<float>(float.MaxValue, float.MaxValue);
        }

        flags |= LayoutChangesFlags.WINDOW_GEOMETRIC_OPTION_CHANGED;
      }

      // When a rotation is set and the window has no geometric rectangle (all four edges zero), or
      // the location is part of this change, the rectangle is rebuilt from the window's location
      // and size. Example: location (10,20) with size 100x50 gives Left 10, Top 20, Right 110,
      // Bottom 70.
      if (changedWindowInfo.HasGeometricRotationCenter || changedWindowInfo.HasGeometricRotationAngle)
      {
        if ((windowInfo.GeometricCoordinates.Left == 0f && windowInfo.GeometricCoordinates.Top == 0f && windowInfo.GeometricCoordinates.Right == 0f && windowInfo.GeometricCoordinates.Bottom == 0f && !changedWindowInfo.HasGeometricCoordinates) || changedWindowInfo.HasLocation)
        {
          windowInfo.GeometricCoordinates = new RectangleF(windowInfo.Location.X, // Left
                                                           windowInfo.Location.Y, // Top
                                                           (float)(windowInfo.Location.X + windowInfo.Size.Width), // Right
                                                           (float)(windowInfo.Location.Y + windowInfo.Size.Height)); // Bottom
        }
      }

      if (changedWindowInfo.HasLocation)
      {
         windowInfo.Location = changedWindowInfo.Location;
        flags |= LayoutChangesFlags.WINDOW_POSITION_CHANGED;
      }

      // The region is flagged only when the window had none before or the new one differs by
      // Equals.
      if (changedWindowInfo.HasRegion)
      {
        if (!windowInfo.HasRegion || !windowInfo.Region.Equals(changedWindowInfo.Region))
        {
          windowInfo.Region = changedWindowInfo.Region;
          flags |= LayoutChangesFlags.WINDOW_SOURCE_REGION_CHANGED;
        }
      }

      if (changedWindowInfo.HasZIndex)
      {
        // Shifts every window at or above the target z-index up by one to make room. Example:
        // z-indices 0,1,2; moving the window at 2 to 0 gives the others 1,2 and this window 0.
        // A window moved up goes one above its target, so that it stays above the window
        // there once the z-indices are renumbered: moving the window at 0 to 2 puts it on top.
        int zIndex = changedWindowInfo.ZIndex + (windowInfo.ZIndex < changedWindowInfo.ZIndex ? 1 : 0);
        foreach (var oldWindow in layoutInfo.Windows
                                            .FindAll(w => w.ZIndex >= zIndex))
        {
          oldWindow.ZIndex += 1;
        }
        
        windowInfo.ZIndex = zIndex;
        this.NormalizeZOrder(layoutInfo);

        flags |= LayoutChangesFlags.WINDOW_ZINDEX_CHANGED;
      }

      if (changedWindowInfo.HasBlendingType)
      {
        windowInfo.BlendingType = changedWindowInfo.BlendingType;
        flags |= LayoutChangesFlags.WINDOW_BLENDING_TYPE_CHANGED;
      }

      if (changedWindowInfo.HasAlpha)
      {
        windowInfo.Alpha = changedWindowInfo.Alpha;
        flags |= LayoutChangesFlags.WINDOW_BLENDING_ALPHA_CHANGED;
      }

      if (changedWindowInfo.HasSrcColorKey)
      {
        windowInfo.SrcColorKey = changedWindowInfo.SrcColorKey;
        flags |= LayoutChangesFlags.WINDOW_COLOR_KEY_CHANGED;
      }

      if (changedWindowInfo.HasSrcColorKeyRange)
      {
        windowInfo.SrcColorKeyLow = changedWindowInfo.SrcColorKeyLow;
        windowInfo.SrcColorKeyHigh = changedWindowInfo.SrcColorKeyHigh;
        flags |= LayoutChangesFlags.WINDOW_COLOR_KEY_RANGE_CHANGED;
      }

      if (changedWindowInfo.HasInverseSCKFlag)
      {
        windowInfo.InverseSCKFlag = changedWindowInfo.InverseSCKFlag;
        flags |= LayoutChangesFlags.WINDOW_INVERSESCKFLAG_CHANGED;
      }

      if (changedWindowInfo.HasBackColor)
      {
        windowInfo.BackColor = changedWindowInfo.BackColor;
        flags |= LayoutChangesFlags.WINDOW_BACKGROUND_COLOR_CHANGED;
      }

      // The caption is stored without any flag, so a caption-only change still notifies observers,
      // but with no flags set.
      if (changedWindowInfo.HasCaption)
      {
        windowInfo.Caption = changedWindowInfo.Caption;
      }

      // adjust blending options if window has image or is set to be a source:image window
      if ((flags & LayoutChangesFlags.WINDOW_SOURCE_CHANGED) > 0 || (flags & LayoutChangesFlags.WINDOW_IMAGE_OVERLAY_CHANGED) > 0)
      {
        windowInfo.AnalyzeBlendingOptions();
      }

      // A plain move or resize, with no geometric setting in the same call, clears the window's
      // geometry options.
      if ((flags & LayoutChangesFlags.WINDOW_POSITION_CHANGED) > 0 && (flags & LayoutChangesFlags.WINDOW_GEOMETRIC_OPTION_CHANGED) <= 0)
      {
        windowInfo.ResetGeometryOptions();
      }

      foreach (var action in this.observers)
      {
        // The same windowInfo object that was just changed in the cache is sent to observers,
        // together with the index the caller passed.
        action.OnNext(new LayoutInfoChangeItem(layoutInfo, windowInfo, windowIndex, layout.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), flags));
      }
    }

    /// <summary>
    /// The layout is looked up before the null check, so an unknown layout name is reported first.
    /// </summary>
    public void AddWindow(string layoutName, WindowInfo windowInfo)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      if (windowInfo == null)
      {
        throw new System.ArgumentNullException(typeof(LayoutInfo).ToString());
      }

      // Assuming the z-indices are already 0..n-1 (see NormalizeZOrder), using the count places
      // the new window on top. Example: with three windows the new one gets 3.
      windowInfo.ZIndex = layout.Windows.Count();

      layout.Windows.Add(windowInfo);

      foreach (var action in this.observers)
      {
        // The index is -1 even though the window goes to the end of the list; observers get the
        // window object itself instead.
        action.OnNext(new LayoutInfoChangeItem(layout, windowInfo, -1, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.WINDOW_ADDED));
      }
    }

    public void DeleteWindow(string layoutName, WindowInfo w, int windowIndex)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      if (w == null)
      {
        throw new System.ArgumentNullException(typeof(LayoutInfo).ToString());
      }

      // The caller must pass, as w, the window found at windowIndex: the item is removed by
      // position, but the z-order gap is closed using w.ZIndex.
      layout.Windows.RemoveAt(windowIndex);

      // Closes the gap in the z-order. Example: z 0,1,2, and deleting the window with z 1 leaves
      // 0,1.
      foreach (var window in layout.Windows.FindAll(x => x.ZIndex > w.ZIndex))
      {
        window.ZIndex -= 1;
      }

      foreach (var action in this.observers)
      {
        // The window argument is null because the window is gone; observers get only the index it
        // used to have.
        action.OnNext(new LayoutInfoChangeItem(layout, null, windowIndex, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.WINDOW_DELETED));
      }
    }

    public NorreTraResult SetWindowImageOverlay(string layoutName, uint windowIndex, ImageOverlayInfo imageOverlayInfo)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      // The comparison is done in long because one side is uint and the other int, so an empty
      // Windows list (Count - 1 = -1) returns the out-of-range result for any index.
      if (windowIndex > layout.Windows.Count - 1)
      {
        return NorreTraResult.Error_WindowIndexOutOfRange;
      }

      var windowInfo = layout.Windows[(int)windowIndex];
      // Only the cloned window is edited; the stored window is changed only for a layout that is
      // not active (see below).
      var deepcopyInfo = (WindowInfo)windowInfo.Clone();

      if (deepcopyInfo.ImageOverlayInfo == null)
      {
        deepcopyInfo.ImageOverlayInfo = imageOverlayInfo;
      }
      else
      {
        // update blending information of the current image
        int imageId = deepcopyInfo.ImageOverlayInfo.subWindowID;
        // Keeps the existing sub-window ID across the update and marks the overlay as not
        // displayed.
        deepcopyInfo.ImageOverlayInfo.UpdateImageOverlayInfo(imageOverlayInfo);

        deepcopyInfo.ImageOverlayInfo.subWindowID = imageId;
        deepcopyInfo.ImageOverlayInfo.isDisplayed = false;
      }

      deepcopyInfo.ImageOverlayInfo.AnalyzeBlendingOptions();

      // copy only if we are editing a non-active layout.
      if (!layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase))
      {
        windowInfo.ImageOverlayInfo = deepcopyInfo.ImageOverlayInfo;
      }

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(layout,
          deepcopyInfo, (int)windowIndex,
          layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          LayoutChangesFlags.WINDOW_IMAGE_OVERLAY_CHANGED));
      }

      return NorreTraResult.Success;
    }

    public NorreTraResult AddWindowTextOverlay(string layoutName, uint windowIndex, TextOverlayInfo textOverlayInfo)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      if (windowIndex > layout.Windows.Count - 1)
      {
        return NorreTraResult.Error_WindowIndexOutOfRange;
      }

      var windowInfo = layout.Windows[(int)windowIndex];

      if (windowInfo == null)
      {
        return NorreTraResult.Error_WindowIndexOutOfRange;
      }

      // Unlike the image overlay, the text overlay is appended to the stored window directly,
      // whether or not the layout is active.
      windowInfo.TextOverlayInfoList.Add(textOverlayInfo);

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(
          layout,
          windowInfo,
          (int)windowIndex,
          layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          LayoutChangesFlags.WINDOW_TEXT_OVERLAY_ADDED));
      }

      return NorreTraResult.Success;
    }

    public NorreTraResult ClearWindowOverlay(string layoutName, uint windowIndex)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      if (windowIndex > layout.Windows.Count - 1)
      {
        return NorreTraResult.Error_WindowIndexOutOfRange;
      }

      // change the image and text overlay at a specific windowindex.
      var windowInfo = layout.Windows[(int)windowIndex];

      // Nothing to clear: returns success without notifying any observer.
      if (!windowInfo.HasImageOverlayInfo && windowInfo.TextOverlayInfoList.Count <= 0)
      {
        return NorreTraResult.Success;
      }

      // if layout is not active, modify the overlay window info directly.
      if (!layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase))
      {
        windowInfo.TextOverlayInfoList.Clear();
        windowInfo.ImageOverlayInfo = null;
      }

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(layout, windowInfo, (int)windowIndex, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.WINDOW_OVERLAYS_DELETED));
      }

      return NorreTraResult.Success;
    }

    public NorreTraResult HideLayoutDateTime(string layoutName)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      foreach (var action in this.observers)
      {
        // Observers are notified before the overlay is cleared, so during OnNext the layout still
        // holds the overlay being removed.
        action.OnNext(new LayoutInfoChangeItem(layout, null, -1, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.LAYOUT_DATETIME_REMOVED));
      }

      layout.DateTimeOverlayInfo = null;

      return NorreTraResult.Success;
    }

    public NorreTraResult ShowLayoutDateTime(string layoutName, DateTimeOverlayInfo dateTimeOverlayInfo)
    {
      var layout = this.layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      // The window and image IDs of the previous date/time overlay carry over to the new one, or
      // are 0 when there was none.
      int prevWindowId = 0;
      int prevImageId = 0;

      if (layout.DateTimeOverlayInfo != null)
      {
        prevWindowId = layout.DateTimeOverlayInfo.windowID;
        prevImageId = layout.DateTimeOverlayInfo.imageID;
      }

      // The caller's object is stored and its IDs are overwritten, so it must not be null.
      layout.DateTimeOverlayInfo = dateTimeOverlayInfo;
      layout.DateTimeOverlayInfo.windowID = prevWindowId;
      layout.DateTimeOverlayInfo.imageID = prevImageId;

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(layout,
          null, -1,
          layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          LayoutChangesFlags.LAYOUT_DATETIME_ADDED));
      }

      return NorreTraResult.Success;
    }

    /// <summary>
    /// Stores nothing; it only forwards the caller's windowInfo and index to observers with the
    /// border flag.
    /// </summary>
    public void SetWindowBorder(string layoutName, int windowIndex, WindowInfo windowInfo)
    {
      var layout = layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layout == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      if (windowInfo == null)
      {
        throw new System.ArgumentNullException(typeof(LayoutInfo).ToString());
      }

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(layout, windowInfo, windowIndex, layout.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.WINDOW_BORDER_CHANGED));
      }
    }

    /// <summary>
    /// The layout object is used as given, without a lookup; layoutName appears only in the
    /// exception message.
    /// </summary>
    public void SetBorders(string layoutName, LayoutInfo layoutInfo)
    {
      if (layoutInfo == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(
          layoutInfo, null, 
          -1,
          layoutInfo.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          LayoutChangesFlags.LAYOUT_BORDER_CHANGED));
      }
    }

    /// <summary>
    ///     Loads the layout info object by the specified name.  Returns null if it cannot be loaded.
    /// </summary>
    /// <param name="name">The layout info to load.</param>
    /// <returns>The layout info object.</returns>
    public LayoutInfo LoadLayoutInfo(string name)
    {
      LayoutInfo l;

      try
      {
        // The name is a path without the extension. Loading also renumbers the z-order, and any
        // exception makes the method return null.
        l = LayoutInfoExtension.LoadFromDisk(name + ".Layout");
        this.NormalizeZOrder(l);
        return l;
      }
      catch (Exception)
      {
        l = new LayoutInfo();
        return null;
      }
    }

    /// <summary>
    /// Observers are notified while the layout is still in the cache; it is then removed, and the
    /// file is deleted even if no cached layout matched.
    /// </summary>
    internal void DeleteLayout(string layoutName)
    {
      var layoutInfo = layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layoutInfo != null)
      {
        foreach (var action in this.observers)
        {
          action.OnNext(new LayoutInfoChangeItem(layoutInfo, null, -1, layoutInfo.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.LAYOUT_DELETED));
        }

        layouts.Remove(layoutInfo);
      }

      try
      {
        // GetLayoutFilePath runs inside the try, so an invalid name, like any error while
        // deleting, is ignored here.
        File.Delete(GetLayoutFilePath(layoutName));
      }
      catch (Exception)
      {
      }

      // When the deleted layout was active, ActiveLayout becomes empty.
      if (layoutName.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase))
      {
        this.ActiveLayout = string.Empty;
      }
    }

    /// <summary>
    /// The cached layout must exist under oldName. It is renamed in place, observers are told, and
    /// ActiveLayout follows the new name before DeleteLayout removes the old file. The lookup in
    /// DeleteLayout then finds the renamed entry only when the two names differ just by case.
    /// </summary>
    internal void RenameLayout(string oldName, string newName)
    {
      var l = layouts.Find(x => x.Name.Equals(oldName, StringComparison.InvariantCultureIgnoreCase));
      l.Name = newName;
      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(l, null, -1, oldName.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase), LayoutChangesFlags.LAYOUT_RENAMED));
      }

      if (oldName.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase))
      {
        this.ActiveLayout = newName;
      }

      DeleteLayout(oldName);
    }

    public void SetLayoutColor(string layoutName, System.Drawing.Color backgroundColor)
    {
      var layoutInfo = layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layoutInfo == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      // Stored as a 32-bit ARGB integer.
      layoutInfo.BackgroundColor = backgroundColor.ToArgb();

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(
          layoutInfo,
          null,
          -1, layoutInfo.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          LayoutChangesFlags.LAYOUT_BACKGROUND_COLOR_CHANGED));
      }
    }

    public void SetLayoutImage(string layoutName, ImageOverlayInfo imageInfo)
    {
      var layoutInfo = layouts.Find(x => x.Name.Equals(layoutName, StringComparison.InvariantCultureIgnoreCase));

      if (layoutInfo == null)
      {
        throw new System.ArgumentException(string.Format("{0} not found.", layoutName));
      }

      // An empty ImageName gives the changed flag, and any other name gives the added flag.
      LayoutChangesFlags flag = string.IsNullOrEmpty(imageInfo.ImageName) ? LayoutChangesFlags.LAYOUT_IMAGE_CHANGED : LayoutChangesFlags.LAYOUT_IMAGE_ADDED;

      // use deep copy for scheduling 
      LayoutInfo deepcopyInfo = (LayoutInfo)layoutInfo.Clone();

      if (deepcopyInfo.BackgroundImage == null)
      {
        deepcopyInfo.BackgroundImage = imageInfo;
      }
      else
      {
        deepcopyInfo.BackgroundImage.UpdateImageOverlayInfo(imageInfo);
      }

      deepcopyInfo.BackgroundImage.AnalyzeBlendingOptions();

      foreach (var action in this.observers)
      {
        action.OnNext(new LayoutInfoChangeItem(
          deepcopyInfo,
          null,
          -1,
          deepcopyInfo.Name.Equals(this.ActiveLayout, StringComparison.InvariantCultureIgnoreCase),
          flag));
      }

      // update layout in the local cache
      int index = this.layouts.IndexOf(layoutInfo);

      // IndexOf returns -1 when the original is no longer in the cache; in that case the clone is
      // not stored.
      if (index != -1)
      {
        this.layouts[index] = deepcopyInfo;
      }
    }
    #endregion Methods

    #region Implementation

    /// <summary>
    /// Resolves a layout name to a full path inside the database folder, or inside the current
    /// directory when no location is set. A name that resolves outside the folder, e.g. "../x",
    /// throws ArgumentException.
    /// </summary>
    private static string GetLayoutFilePath(string layoutName)
    {
      string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(Database.DatabaseLocation) ? "." : Database.DatabaseLocation);
      string filePath = Path.GetFullPath(Path.Combine(baseFolder, layoutName + ".Layout"));
      // The trailing separator stops a sibling folder that shares the prefix from matching, e.g.
      // "/data/dbx/a.Layout" against base "/data/db/".
      if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        baseFolder += Path.DirectorySeparatorChar;
      }

      if (!filePath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase))
      {
        throw new System.ArgumentException(string.Format("{0} is not a valid layout name.", layoutName));
      }

      return filePath;
    }

    /// <summary>
    /// Renumbers the z-indices to 0..n-1 while keeping their order, e.g. 0,2,5 becomes 0,1,2.
    /// OrderBy is stable, so windows with equal z keep their list order.
    /// </summary>
    private void NormalizeZOrder(LayoutInfo info)
    {
        int z = 0;
        // ToList takes a snapshot of the sorted order before any ZIndex is rewritten.
        foreach (var window in info.Windows.OrderBy(w => w.ZIndex).ToList())
        {
            window.ZIndex = z++;
        }
    }

    #endregion Implementation

    #region Nested Types

    /// <summary>
    /// Returned by Subscribe; it shares the notifier's observer list and removes one observer from
    /// it when disposed.
    /// </summary>
    internal class Unsubscriber<LayoutInfoPair> : IDisposable
    {
      private List<IObserver<LayoutInfoPair>> observers;

      private IObserver<LayoutInfoPair> observer;

      internal Unsubscriber(List<IObserver<LayoutInfoPair>> observers, IObserver<LayoutInfoPair> observer)
      {
        this.observers = observers;
        this.observer = observer;
      }

      public void Dispose()
      {
        // Disposing more than once, or after the observer is already gone, does nothing.
        if (this.observers.Contains(this.observer))
        {
          this.observers.Remove(this.observer);
        }
      }
    }

    #endregion Nested Types
  }
}
