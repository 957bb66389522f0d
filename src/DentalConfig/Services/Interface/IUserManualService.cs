namespace DentalConfig.Services.Interface
{
    /// <summary>
    /// Service contract for user manual services.
    /// </summary>
    public interface IUserManualService
    {
        /// <summary>
        /// Gets a value that represents the state of English user manual.
        /// </summary>
        bool IsEnglishUserManualAvailable { get; }

        /// <summary>
        /// Gets a value that represents the state of local user manual.
        /// </summary>
        bool IsLocalUserManualAvailable { get; }

        /// <summary>
        /// Opens the user manual.
        /// </summary>
        /// <param name="targetChapter">
        /// The name of the topic (chapter) that should be opened.
        /// </param>
        void OpenUserManual(string targetChapter = null);
    }
}
