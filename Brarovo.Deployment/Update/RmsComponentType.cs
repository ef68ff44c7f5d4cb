namespace Brarovo.Deployment.Update
{
    /// <summary>
    /// Компонент, запустивший обновление; после установки он перезапускается.
    /// </summary>
    public enum RmsComponentType
    {
        Unknown,
        Agent,
        Front,
        Office
    }
}
