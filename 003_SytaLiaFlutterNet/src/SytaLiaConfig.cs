namespace SytaLiaFlutterNet
{
    /// <summary>
    /// Credentials the app host hands to DorveVoProxy.InitSession.
    /// </summary>
    public class SytaLiaConfig
    {
        public string ApiKey { get; set; }
        public string SessionId { get; set; }
        public string Token { get; set; }
    }
}
