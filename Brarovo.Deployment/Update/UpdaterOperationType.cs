namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Операция, о ходе которой оповещает обновление.
    /// </summary>
    public enum UpdaterOperationType
    {
        DownloadingInstallerExecutable
    }
}
