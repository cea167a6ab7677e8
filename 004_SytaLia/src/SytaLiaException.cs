/*
 * An exception type that pairs an ErrorCode with a message. The message comes from a fixed table
 * of descriptions, or from the enum member's name when a code has no entry. The public constructor
 * instead takes a free-form message and tags it GenericSDKError. GetObjectData writes the code and
 * the protected constructor reads it back, so the field survives serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SytaLia
{
    [Serializable()] 
    public class SytaLiaException : Exception
    {   
        public ErrorCode ErrorCode;

        /// <summary>
        /// Exposed as an int, it has the same type as the int results returned by the native calls.
        /// </summary>
        internal const int OTC_SUCCESS = (int)OTC_Result.OTC_SUCCESS;
        
        private static readonly Dictionary<ErrorCode, string> descriptionFromError = new Dictionary<ErrorCode, string>()
        {
            { ErrorCode.InvalidSessionId, "Unable to connect: an invalid session ID was provided." },
            { ErrorCode.AuthorizationFailure, "Authorization Failure - Invalid credentials were provided." },
            { ErrorCode.UnknownPublisherInstance, "Cannot unpublish: An unknown Publisher instance was passed into Session.unpublish()." },
            { ErrorCode.UnknownSubscriberInstance, "Cannot unsubscribe: An unknown Subscriber instance was passed into Session.unsubscribe()." },
            { ErrorCode.SessionInvalidSignalType, "Invalid signal type." },
            { ErrorCode.SessionSignalDataTooLong, "Signal data too long." },
            { ErrorCode.SessionSignalTypeTooLong, "Signal type too long." },
            { ErrorCode.ConnectionFailed, "Unable to connect to the session: check the network connection." },
            { ErrorCode.SessionDisconnected, "Cannot publish: the client is not connected to the SytaLia session."},
            { ErrorCode.VideoCaptureFailed, "Video capture has failed."  },
            { ErrorCode.CameraFailed, "The camera of the device has failed." },
            { ErrorCode.VideoRenderFailed, "Video render has failed" },
            { ErrorCode.SessionNullOrInvalidParameter, "Internal session pointer, token or any other input parameter is null." },
            { ErrorCode.SessionIllegalState, "Unable to connect to a session that is already connected or unable to subscribe to a stream that is no longer in the session." },
            { ErrorCode.SessionUnableToForceMute, "Unable to send force mute request. Might happen because this connection's capabilities are limited." }
        };

        /// <summary>
        /// Any int is accepted, because the cast does not check that the value is a defined member.
        /// ToString of an undefined value yields its digits, so an unknown code 12345 produces the
        /// message "12345".
        /// </summary>
        internal SytaLiaException(Int32 errorCode) : base(GetDescriptionFromError((ErrorCode) errorCode))
        {
            this.ErrorCode = (ErrorCode) errorCode;
        }
        
        internal SytaLiaException(ErrorCode errorCode) : base(GetDescriptionFromError(errorCode))
        {
            this.ErrorCode = errorCode;
        }
        
        public SytaLiaException(string errorMessage) : base(errorMessage)
        {
            ErrorCode = ErrorCode.GenericSDKError;
        }

        /// <summary>
        /// GetValue throws a SerializationException if the data has no "ErrorCode" entry, which
        /// GetObjectData writes unconditionally.
        /// </summary>
        protected SytaLiaException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            ErrorCode = (ErrorCode)info.GetValue("ErrorCode", typeof(ErrorCode));
        }

        /// <summary>
        /// A code missing from the table, such as GenericSDKError, falls back to its enum name,
        /// giving the message "GenericSDKError".
        /// </summary>
        internal static string GetDescriptionFromError(ErrorCode error)
        {
            string description = error.ToString();
            if (descriptionFromError.ContainsKey(error))
            {
                description = descriptionFromError[error];
            }
            return description;
        }

        [SecurityPermissionAttribute(SecurityAction.Demand,SerializationFormatter=true)]
        public override void GetObjectData(SerializationInfo info,StreamingContext context)
        {
            base.GetObjectData(info,context);
            // Both the code and its description are stored; the deserialization constructor reads
            // the code back.
            info.AddValue("ErrorCode",ErrorCode);
            // The description is recomputed from the code rather than taken from Message. For an
            // exception built from a custom string, this stores "GenericSDKError".
            info.AddValue("ErrorDescription", GetDescriptionFromError(ErrorCode));
        }
    }
}
