/*
 * Writes each VirtualWallInfo pushed by a VirtualWallManager to disk through VirtualWallDatabase.
 * Subscribe stores the manager's cancellation handle, which Unsubscribe disposes, so Subscribe
 * must run first. Completion and error notifications are ignored.
 */
using System;
using NorreTra.Common;
using ServiceStack.Text;
using NorreTra.Common.Logging;


namespace NorreTra.TerminalCommands.Common.OPXMaster
{
    public class VirtualWallSerializer : IObserver<VirtualWallInfo>
    {
        IDisposable cancellation;

        public virtual void Subscribe(VirtualWallManager manager)
        {
            cancellation = manager.Subscribe(this);
        }

        public virtual void Unsubscribe()
        {
            cancellation.Dispose();
        }

        public virtual void OnCompleted()
        {
        }

        public virtual void OnError(Exception e)
        {
        }

        public virtual void OnNext(VirtualWallInfo currentInfo)
        {
            ILogger log = LogManager.GetLogger<VirtualWallSerializer>();
            VirtualWallDatabase.SaveVirtualWallInfoToDisk(currentInfo);
        }
    }
}
