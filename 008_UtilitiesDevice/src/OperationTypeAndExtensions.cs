/*
 * Maps each OperationType to the text that NetInterfaceMonitor reports in place of an address for
 * operations other than ADD.
 */
using System;

namespace Utilities.Device
{
    public static class OperationTypeAndExtensions
    {
        public static string ToFriendlyString(this OperationType operationType)
        {
            switch (operationType)
            {
                case OperationType.DELETE:
                    return "None";
                case OperationType.BONDINGCHANGE:
                    return "Not relevant";
                case OperationType.ADD:
                    return string.Empty;
                default:
                    // Any enum value without a case throws, so a new OperationType member needs a
                    // case here.
                    throw new NotSupportedException();
            }
        }
    }
}
