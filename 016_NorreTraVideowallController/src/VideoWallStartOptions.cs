/*
 * Builds the controller's start-up flags from command-line style arguments. GetOptions starts from
 * defaults in which every flag is false and DatabaseName is null. It then scans each argument in
 * order, switching on any flag whose name matches. Arguments that match nothing are ignored, and
 * repeating a flag changes nothing.
 */
namespace NorreTra.VideowallController
{
    public class VideoWallStartOptions
    {
        public VideoWallStartOptions()
        {
            NoBackground = false;
            WindowsAlwaysOnTop = false;
            NoWindowsFrame = false;
            ShowID = false;
            NoLayout = false;
            PreQA = false;
            DatabaseName = null;
        }

        public bool NoBackground { get; set; }
        public bool WindowsAlwaysOnTop { get; set; }
        public bool NoWindowsFrame { get; set; }
        public bool ShowID { get; set; }
        public bool NoLayout { get; set; }
        public bool PreQA { get; set; }
        public string DatabaseName { get; set; }
    }

    public static class VideoWallStartOptionsExtension
    {
        public static VideoWallStartOptions GetOptions(string[] args)
        {
            var options = new VideoWallStartOptions();
            // Flag names must match the whole argument, ignoring case, so "ShowID" sets ShowID but
            // "showid=1" does not.
            foreach (var a in args)
            {
                if (a.Equals("nowindowsframe", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.NoWindowsFrame = true;
                }

                if (a.Equals("nobackground", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.NoBackground = true;
                }

                if (a.Equals("windowsalwaysontop", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.WindowsAlwaysOnTop = true;
                }

                if (a.Equals("showid", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.ShowID = true;
                }

                if (a.Equals("nolayout", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.NoLayout = true;
                }

                if (a.Equals("preqa", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    options.PreQA = true;
                }

                // This is a prefix match split on colons: "databasename:Main" yields parts
                // ["databasename", "Main"] and sets DatabaseName to "Main". For
                // "databasename:a:b", only "a" is kept. With no colon, the earlier value stays. A
                // later databasename argument overwrites an earlier one.
                if (a.StartsWith("databasename", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    string[] parts = a.Split(':');
                    if (parts.Length > 1)
                    {
                        options.DatabaseName = parts[1];
                    }
                }
            }

            return options;
        }
    }
}
