/*
 * Maps integer error codes to names. The values are neither contiguous nor ordered, so casting an
 * arbitrary int can produce a value with no named member.
 */
namespace SytaLia
{
    public enum ErrorCode
    {
        /// <summary>
        /// UnknownError is the only negative value and GenericSDKError the only single-digit one.
        /// No member uses 0, so default(ErrorCode) has no name.
        /// </summary>
        UnknownError                                   = -1,
        GenericSDKError                                = 1,
        AuthorizationFailure                           = 1004,
        InvalidSessionId                               = 1005,
        ConnectionFailed                               = 1006,
        NoMessagingServer                              = 1503,
        ConnectionRefused                              = 1023,
        SessionStateFailed                             = 1020,
        P2PSessionMaxParticipants                      = 1403,
        SessionConnectionTimeout                       = 1021,
        /// <summary>
        /// SessionInternalError, PublisherInternalError and SubscriberInternalError all equal 2000.
        /// Once an int is cast to ErrorCode these three cannot be told apart, and ToString may
        /// return any one of the three names.
        /// </summary>
        SessionInternalError                           = 2000,
        SessionInvalidSignalType                       = 1461,
        SessionSignalDataTooLong                       = 1413,
        SessionSignalTypeTooLong                       = 1414,
        ConnectionDropped                              = 1022,
        SessionDisconnected                            = 1010,
        PublisherInternalError                         = 2000,
        PublisherWebRTCError                           = 1610,
        PublisherUnableToPublish                       = 1500,
        PublisherUnexpectedPeerConnectionDisconnection = 1710,
        PublisherCannotAccessCamera                    = 1650,
        PublisherCameraAccessDenied                    = 1670,
        ConnectionTimedOut                             = 1542,
        SubscriberWebRTCError                          = 1600,
        SubscriberServerCannotFindStream               = 1604,
        SubscriberStreamLimitExceeded                  = 1605,
        SubscriberInternalError                        = 2000,
        UnknownPublisherInstance                       = 2003,
        UnknownSubscriberInstance                      = 2004,
        SessionNullOrInvalidParameter                  = 1011,
        /// <summary>
        /// Codes from 3000 name capture failures and 4000 a render failure, apart from the 1000 and
        /// 2000 ranges used for session, publisher and subscriber codes.
        /// </summary>
        VideoCaptureFailed                             = 3000,
        CameraFailed                                   = 3010,
        VideoRenderFailed                              = 4000,
        SessionSubscriberNotFound                      = 1112,
        SessionPublisherNotFound                       = 1113,
        PublisherTimeout                               = 1541,
        SessionBlockedCountry                          = 1026,
        SessionConnectionLimitExceeded                 = 1027,
        SessionUnexpectedGetSessionInfoResponse        = 2001,
        SessionIllegalState                            = 1015,
        SessionUnableToForceMute                       = 1540
    }
}
