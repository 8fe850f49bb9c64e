namespace NorreTra.VideowallController.Layouts
{
  using System;
  using System.IO;
  using NorreTra.Common;

  /// <summary>
  ///     Listens for notifications of layout changes and writes the changes to disk.
  /// </summary>
  public class LayoutSerializer : IObserver<LayoutInfoChangeItem>
  {
    #region Methods

    /// <summary>
    ///     Default method for .NET observer pattern.
    /// </summary>
    public void OnCompleted()
    {
    }

    /// <summary>
    ///     Default method for .NET observer pattern.
    /// </summary>
    /// <param name="error">The error received.</param>
    public void OnError(Exception error)
    {
    }


    /// <summary>
    /// Runs last among the observers, because Subscribe places serializers at the end of the list.
    /// </summary>
    public void OnNext(LayoutInfoChangeItem value)
    {
      // do not save modifications of layouts being deleted
      if ((value.ChangeFlags & LayoutChangesFlags.LAYOUT_DELETED) == 0)
      {
        // Every change other than a deletion needs a layout to save; a null layout throws.
        if (value.Layout == null)
        {
          throw new System.ArgumentNullException(typeof(LayoutInfo).ToString());
        }
        
        // need to lock the layout object during serialization, so it doesn't get corrupted
        lock (value.Layout)
        {
          // Every notification rewrites the whole layout file.
          value.Layout.SaveToDisk(GetLayoutFilePath(value.Layout.Name));
        }
      }
    }

    /// <summary>
    /// Same path rule as LayoutNotifier: the file must resolve inside the database folder or an
    /// ArgumentException is thrown.
    /// </summary>
    private static string GetLayoutFilePath(string layoutName)
    {
      string baseFolder = Path.GetFullPath(string.IsNullOrEmpty(Database.DatabaseLocation) ? "." : Database.DatabaseLocation);
      string filePath = Path.GetFullPath(Path.Combine(baseFolder, layoutName + ".Layout"));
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
    #endregion Methods
  }
}
