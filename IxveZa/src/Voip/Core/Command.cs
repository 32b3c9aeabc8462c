namespace Voip.Core
{
    /// <summary>
    /// What a call asks its state machine to do; GetNext falls back to Error.
    /// </summary>
    public enum Command
    {
        Start,
        Continue,
        GoBack,
        Terminate,
        Error
    }
}
