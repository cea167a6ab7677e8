namespace SytaLia
{
    /// <summary>
    /// Used with the <see cref="SessionConnectionOptions.ICEViaTransport"/> property to
    /// determine which type of ICE candidates are sent to the WebRTC stack and used to send and receive media.
    /// </summary>
    /// <remarks>
    ///  The candidate types are described in the WebRTC spec.
    /// (https://tools.ietf.org/html/rfc5245#section-4.1.1)
    ///
    /// Sending all types of candidates (such as host candidates and server reflexive candidates
    /// may cause media to flow directly between clients (peer-to-peer) instead of via the
    /// SytaLia TURN servers.
    /// </remarks>
    public enum ICETransport
    {
        /// <summary>
        /// The client is given a complete list of ICE candidates.
        /// </summary>
        All,

        /// <summary>
        /// The client is given a list of ICE candidates that only includes candidates
        /// provided by the TURN server. Set the
        /// <see cref="SessionConnectionOptions.ICEViaServers"/> property
        /// to <c>ICEIncludeServers.Custom</c> and set the
        /// <see cref="SessionConnectionOptions.ICEViaCustomServers"/>
        /// property to a list that includes the TURN server's URL.
        /// </summary>
        Relayed
    }
}
