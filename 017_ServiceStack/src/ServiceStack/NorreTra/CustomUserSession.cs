using ServiceStack.Auth;


namespace ServiceStack.NorreTra
{
    /// <summary>
    /// Session type created by AuthFeature in AppHost. It only adds a log entry on logout.
    /// </summary>
    class CustomUserSession : AuthUserSession
    {
        /// <summary>
        /// Trigger after logout method is called
        /// </summary>
        /// <param name="authService">Authentication Service</param>
        public override void OnLogout(IServiceBase authService)
        {
            // Get logger
            ILogger logger = LogManager.GetLogger<NorreTraAppHost>();
            logger.Info("Logged out successfully");

            base.OnLogout(authService);
        }
    }
}
