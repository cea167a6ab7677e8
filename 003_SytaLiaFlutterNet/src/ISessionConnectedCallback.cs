namespace SytaLiaFlutterNet
{
    /// <summary>
    /// Implemented by the app host; called once the session has connected.
    /// </summary>
    public interface ISessionConnectedCallback
    {
        void Invoke();
    }
}
