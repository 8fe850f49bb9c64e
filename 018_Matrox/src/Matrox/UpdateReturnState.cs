/*
 * Outcomes an update run can return, from no update needed through success to error cases.
 */
namespace Matrox
{
    public enum UpdateReturnState
    {
        /// <summary>
        /// Numbered implicitly from zero, so reordering members changes their values, including the
        /// alias below.
        /// </summary>
        UpdateNotRequired,
        Success, 
        AbortedComponentUpdateFailed,
        CanContinueUpdate,
        RequiresRestartToContinue,
        MissingSourceFiles,
        DeviceCannotBeUpdated,
        ErrorCommunicationFailed,
        ErrorUpdateCannotComplete,
        ErrorAuthenticationFailed,
        ErrorLocked,
        StagingRequired,
        // The UI reads the engine's UpdateNotRequired under this name.
        AbortedNoUpdateRequired = UpdateNotRequired
    }
}
