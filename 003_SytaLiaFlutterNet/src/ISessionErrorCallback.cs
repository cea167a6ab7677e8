namespace SytaLiaFlutterNet
{
    /// <summary>
    /// Implemented by the app host; called with the error code and description of a session error.
    /// </summary>
    public interface ISessionErrorCallback
    {
        void Invoke(int errorCode, string description);
    }
}
