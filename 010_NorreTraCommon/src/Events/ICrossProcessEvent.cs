/*
 * Disposable cross-process event: set it, start or cancel waits, read its state.
 */
using System;

namespace NorreTra.Common.Events
{
    public interface ICrossProcessEvent : IDisposable
    {
        void Set();
        void StartWait();
        void CancelWait();
        CrossProcessEventData GetEventStateDate();
    }
}
