using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace Utilities.Device
{
    /// <summary>
    /// The standard .NET Event<TEventArgs> mechanism that uses event handlers to 
    /// dispatch events to subscribers doesn't work across AppDomain boundaries (.Net Remoting) 
    /// when one of the subscribers raises the RemotingException exception. 
    /// To overcome that limitation, we created a thread safe remoting friendly event that cleans 
    /// up remote subscribers that aren't reachable anymore.
    /// </summary>
    public class RemotingFriendlyEvent<T> : MarshalByRefObject
    {
        #region Fields

        private readonly object syncLock = new object();

        private event EventHandler<T> InternalEvent;

        /// <summary>
        /// Holds handlers that threw RemotingException. They are unsubscribed at the start of the
        /// next Signal, not immediately.
        /// </summary>
        private readonly List<EventHandler<T>> delegatesToRemove = new List<EventHandler<T>>();

        #endregion

        #region Public methods

        /// <summary>
        /// Registers an event handler.
        /// </summary>
        public void Register(EventHandler<T> handler)
        {
            lock (syncLock)
            {
                InternalEvent += handler;
            }
        }

        /// <summary>
        /// Unregisters an event handler.
        /// </summary>
        public void Unregister(EventHandler<T> handler)
        {
            lock (syncLock)
            {
                InternalEvent -= handler;
            }                       
        }

        /// <summary>
        /// Dispatches an event to registered handlers.
        /// </summary>
        public void Signal(Object sender, T eventArgs, Boolean dispatchAsynchronously = false)
        {
            Delegate[] delegatesToInvoke = null;

            lock (syncLock)
            {
                if (InternalEvent != null)
                {
                    // Pending removals are applied under the lock before taking the snapshot, so
                    // dead subscribers are not invoked again.
                    foreach (EventHandler<T> observer in this.delegatesToRemove)
                    {
                        InternalEvent -= observer;
                    }
                    this.delegatesToRemove.Clear();

                    // At this point: No need to lock because any events being added from now on will not
                    // be in the list of events returned by GetInvocationList.  When this function is
                    // complete, the list of events returned by GetInvocationList is no longer valid.
                    if (InternalEvent != null)
                    {
                        delegatesToInvoke = InternalEvent.GetInvocationList();
                    }
                }

                if (delegatesToInvoke == null)
                {
                    // An empty array lets the loop below run without a null check.
                    delegatesToInvoke = new Delegate[0];
                }
            }

            foreach (var del in delegatesToInvoke)
            {
                if (dispatchAsynchronously)
                {
                    // Asynchronous dispatch returns before handlers run; their order and
                    // completion are not awaited.
                    Task.Run(() => DispatchDelegate(del, sender, eventArgs));
                }
                else
                {
                    DispatchDelegate(del, sender, eventArgs);
                }
            }
        }

        /// <summary>
        /// Overridden to return a null lifetime.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand,
                                                                 Flags = System.Security.Permissions.
                                                                     SecurityPermissionFlag.Infrastructure)]
        public override object InitializeLifetimeService()
        {
            // A null lifetime keeps this remoted object alive instead of letting its lease expire.
            return null;
        }

        #endregion

        #region Private methods

        private void DispatchDelegate(Delegate del, object sender, T eventArgs)
        {
            EventHandler<T> handler = null;

            try
            {
                // Locking on the delegate serializes calls to the same subscriber when several
                // Signals dispatch asynchronously.
                lock (del)
                {
                    handler = (EventHandler<T>)del;
                    handler(sender, eventArgs);
                }
            }
            catch (RemotingException)
            { 
                // Only RemotingException marks a subscriber for removal; any other exception
                // propagates to the dispatcher.
                lock (this.syncLock)
                {
                    // The subscriber is unavailable, so remove it from subscribers list.
                    this.delegatesToRemove.Add(handler);
                }
            }
        }

        #endregion
    }
}
