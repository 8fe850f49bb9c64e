using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace NationalInstruments.X3.Launcher.Mac
{
    public class MainWindowDelegate : NSWindowDelegate
    {
        /// <summary>
        /// From Apple's NSWindowDelegate:
        /// 
        /// "If the delegate does not implement this method, the 
        /// window inherits its behavior from its superclass. 
        /// In other words, this method returns true if there’s no delegate. 
        /// If there’s already been a WindowWillClose message, 
        /// this method returns true without consulting the delegate. 
        /// This method isn’t called in response to 
        /// a Close command selected from a window menu one is sent to the window itself."
        /// </summary>
        MainWindowController _controller;
        public MainWindowDelegate(MainWindowController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Delegates to the controller, which starts shutdown and refuses the immediate close.
        /// </summary>
        public override bool WindowShouldClose(MonoMac.Foundation.NSObject sender)
        {
            return _controller.ApplicationClosing();
        }
    }
}
