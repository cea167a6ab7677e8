namespace SytaLia
{
    /// <summary>
    /// Used with the <see cref="SessionConnectionOptions.ICEViaServers"/> property to
    /// determine which type of ICE servers (STUN and TURN) are passed to the WebRTC stack.
    /// </summary>
    public enum ICEIncludeServers
    {
        /// <summary>
        /// WebRTC uses all ICE servers.
        /// </summary>
        All,

        /// <summary>
        /// WebRTC uses a list of self-provided ICE servers.
        /// </summary>
        Custom
    }
}
