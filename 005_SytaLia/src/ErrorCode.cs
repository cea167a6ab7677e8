namespace SytaLia
{
    /// <summary>
    /// Values are the native numeric codes, so they must not be renumbered. Several names share
    /// 2000, so converting 2000 back to a name cannot tell session, publisher or subscriber errors
    /// apart.
    /// </summary>
    public enum ErrorCode : int
    {
        /// <summary>
        /// Unknown error.
        /// </summary>
        UnknownError = -1,

        /// <summary>
        /// Generic SDK error.
        /// </summary>
        GenericSDKError = 1,

        /// <summary>
        /// The session is not able to authenticate.
        ///
        /// Either the API key and/or token is not valid.
        ///
        /// When receiving this error, obtain a new API key
        /// and token from a valid source and then call Session.Connect().
        /// </summary>
        AuthorizationFailure = 1004,

        /// <summary>
        /// This session ID is not valid.
        /// </summary>
        InvalidSessionId = 1005,

        /// <summary>
        /// The connection was not able to connect to the session.
        ///
        /// This is a transient condition and you may want to try
        /// calling session.Connect() again.
        /// </summary>
        ConnectionFailed = 1006,

        /// <summary>
        /// A messaging server could not be located to host this session.
        /// </summary>
        NoMessagingServer = 1503,

        /// <summary>
        /// The connection was not able to connect to the session
        /// because the session creator's country is in a blocked list,
        /// or because the IP address of the client is in a blocked list.
        /// </summary>
        ConnectionRefused = 1023,

        /// <summary>
        /// Raised when the session is not in a state that permits the requested operation.
        /// </summary>
        SessionStateFailed = 1020,

        /// <summary>
        /// This session already has two participants, and is using
        /// peer to peer mode. This is a persistent condition.
        /// </summary>
        P2PSessionMaxParticipants = 1403,

        /// <summary>
        /// Connecting did not finish within the allowed time.
        /// </summary>
        SessionConnectionTimeout = 1021,

        /// <summary>
        /// The session encountered an internal error.
        ///
        /// This is a transient condition and you may want to try
        /// calling session.Connect() again.
        /// </summary>
        SessionInternalError = 2000,

        /// <summary>
        /// The signal type is invalid.
        /// </summary>
        SessionInvalidSignalType = 1461,

        /// <summary>
        /// The data parameter is too large
        /// </summary>
        SessionSignalDataTooLong = 1413,

        /// <summary>
        /// The type parameter is too large
        /// </summary>
        SessionSignalTypeTooLong = 1414,

        /// <summary>
        /// An established connection was lost, unlike ConnectionFailed, which is raised while
        /// connecting.
        /// </summary>
        ConnectionDropped = 1022,

        SessionDisconnected = 1010,

        /// <summary>
        ///  The publisher encountered an internal error.
        /// </summary>
        PublisherInternalError = 2000,

        PublisherWebRTCError = 1610,

        /// <summary>
        /// Publishing could not begin, for example before the session is connected.
        /// </summary>
        PublisherUnableToPublish = 1500,

        PublisherUnexpectedPeerConnectionDisconnection = 1710,

        PublisherCannotAccessCamera = 1650,

        PublisherCameraAccessDenied = 1670,

        ConnectionTimedOut = 1542,

        SubscriberWebRTCError = 1600,

        SubscriberServerCannotFindStream = 1604,

        /// <summary>
        /// The stream cannot be subscribed to because it already has as many subscribers as
        /// allowed.
        /// </summary>
        SubscriberStreamLimitExceeded = 1605,

        /// <summary>
        ///  The subscriber encountered an internal error.
        /// </summary>
        SubscriberInternalError = 2000,

        UnknownPublisherInstance = 2003,

        UnknownSubscriberInstance = 2004,

        /// <summary>
        /// A required argument was null or out of range.
        /// </summary>
        SessionNullOrInvalidParameter = 1011,

        VideoCaptureFailed = 3000,

        CameraFailed = 3010,

        VideoRenderFailed = 4000,

        SessionSubscriberNotFound = 1112,

        SessionPublisherNotFound = 1113,

        PublisherTimeout = 1541,

        SessionBlockedCountry = 1026,

        SessionConnectionLimitExceeded = 1027,

        SessionUnexpectedGetSessionInfoResponse = 2001,

        SessionIllegalState = 1015,

        SessionUnableToForceMute = 1540,

        /// <summary>
        /// The 6000 range covers end-to-end encryption: a missing, invalid or mismatched secret, or
        /// a failure while encrypting or decrypting.
        /// </summary>
        EncryptionSecretMissing = 6000,

        EncryptionInternalError = 6001,

        DecryptionInternalError = 6002,

        EncryptionSecretMismatch = 6003,

        InvalidEncryptionSecret = 6004,
    };
}
