namespace JaltaLin.Contracts
{
    /// <summary>
    /// The settings of one video provider that IVideoEngine.Connect hands on to its engine.
    /// </summary>
    public interface IVideoConnectionSettings
    {
    }
}
