/*
 * Bit flags that choose how an update behaves; every option has its own bit, so options combine
 * with bitwise OR.
 */
using System;

namespace Matrox
{
    [Flags]
    public enum UpdateParameters
    {
        /// <summary>
        /// Zero, so it sets no options at all.
        /// </summary>
        Default = 0,
        UpdateAllSelectedComponents = 1,
        SetCurrentDateTime = 2,
        ExtraLogging = 4,
        ForceParFileUpdate = 8,
        ResetConfigurationSettings = 16,
        ProductionUpdate = 32,
        BackupDuringDetection = 64,
        SetBrand = 128,
        TestTools = 256,
        NotifyUsbBeforeReboot = 512,
        /// <summary>
        /// 0x400 is 1024, the next free bit after 512.
        /// </summary>
        DoNothing = 0x400
    }
}
