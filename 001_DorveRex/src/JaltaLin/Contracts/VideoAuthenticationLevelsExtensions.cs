namespace JaltaLin.Contracts
{
    public static class VideoAuthenticationLevelsExtensions
    {
        /// <summary>
        /// Defines if authentication level required means that the user need to perform 
        /// any authentication (not just accepting the call or already accepted)
        /// </summary>
        /// <param name="authLevel">The required authentication level</param>
        /// <returns></returns>
        public static bool ShouldPerformAuthentication(this VideoAuthenticationLevels? authLevel)
        {
            // Null, Exempt and EmployeeVerification need no user authentication. Level4 and
            // FaceRecognition do.
            return authLevel != null 
                   && authLevel != VideoAuthenticationLevels.Exempt
                   && authLevel != VideoAuthenticationLevels.EmployeeVerification;
        }

        public static string AuthLevelToString(VideoAuthenticationLevels? authLevel)
        {
            // Level4 prints as "LoA4", other levels print their enum name, and null prints
            // "worksite default".
            return authLevel.HasValue ? authLevel.Value == VideoAuthenticationLevels.Level4 ? "LoA4" : authLevel.Value.ToString() : "worksite default";
        }
    }
}
