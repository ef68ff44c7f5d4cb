/*
 * Lists the states an update passes through; ExceptionGuardAsync sets Abort on cancellation and
 * Error on any other failure.
 */
namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Состояние обновления.
    /// </summary>
    public enum UpdaterStatusType
    {
        NotExecuted,
        LoadingUpdateInfo,
        UpdateVersionResolved,
        Downloading,
        Pause,
        Abort,
        Error,
        Complete
    }
}
