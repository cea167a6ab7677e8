/*
 * Defines the SDK's exception type, which carries an ErrorCode alongside its message. The message
 * comes from a fixed table of English descriptions keyed by ErrorCode. A code that is not in the
 * table uses the enum value's name instead, and the plain string constructor sets the code to
 * GenericSDKError. When the exception is serialized, the code and its description are written as
 * extra named values next to the base exception data.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace SytaLia
{
    /// <summary>
    /// SytaLia exception |
    /// Most SytaLia methods and events may throw a SytaLiaException.
    /// The exception has an ErrorCode and an a low level english description of the error, preferably for debugging.
    /// </summary>
    [Serializable()]
    public class SytaLiaException : Exception
    {
        /// <summary>
        /// Only the codes listed here get a readable sentence. The table is built once and is only
        /// read afterwards.
        /// </summary>
        static readonly Dictionary<ErrorCode, string> descriptionFromError = new Dictionary<ErrorCode, string>()
        {
            {ErrorCode.InvalidSessionId,"Unable to connect: an invalid session ID was provided."},
            {ErrorCode.AuthorizationFailure,"Authorization Failure - Invalid credentials were provided."},
            {ErrorCode.UnknownPublisherInstance,"Cannot unpublish: An unknown Publisher instance was passed into Session.unpublish()."},
            {ErrorCode.UnknownSubscriberInstance,"Cannot unsubscribe: An unknown Subscriber instance was passed into Session.unsubscribe()."},
            {ErrorCode.SessionInvalidSignalType , "Invalid signal type."},
            {ErrorCode.SessionSignalDataTooLong, "Signal data too long."},
            {ErrorCode.SessionSignalTypeTooLong, "Signal type too long."},
            {ErrorCode.ConnectionFailed , "Unable to connect to the session: check the network connection."},
            {ErrorCode.SessionDisconnected , "Cannot publish: the client is not connected to the SytaLia session."},
            {ErrorCode.VideoCaptureFailed , "Video capture has failed."},
            {ErrorCode.CameraFailed , "The camera of the device has failed."},
            {ErrorCode.VideoRenderFailed , "Video render has failed"},
            {ErrorCode.SessionNullOrInvalidParameter, "Internal session pointer, token or any other input parameter is null."},
            {ErrorCode.SessionIllegalState, "Unable to connect to a session that is already connected or unable to subscribe to a stream that is no longer in the session."},
            {ErrorCode.SessionUnableToForceMute, "Unable to send force mute request. Might happen because this connection's capabilities are limited."},
            {ErrorCode.EncryptionInternalError, "Internal error while encrypting a packet" },
            {ErrorCode.DecryptionInternalError, "Internal error while decrypting a packet" },
            {ErrorCode.EncryptionSecretMismatch, "Secret mismatch while decrypting a packet" }
        };

        /// <summary>
        /// ErrorCode - an errorcode associated with the exception. See ErrorCode documentation for more information.
        /// </summary>
        public ErrorCode ErrorCode;

        // Constructors
        internal SytaLiaException(int errorCode)
            : base(SytaLiaException.GetDescriptionFromError((ErrorCode)errorCode))
        {
            // The raw native integer is cast directly to ErrorCode. A number with no matching
            // member still casts, and its message falls back to the number's text.
            this.ErrorCode = (ErrorCode)errorCode;
        }

        internal SytaLiaException(ErrorCode errorCode)
            : base(SytaLiaException.GetDescriptionFromError(errorCode))
        {
            this.ErrorCode = errorCode;
        }
        /// <summary>
        /// Creates an SytaLiaException with a generic error code.
        /// </summary>
        /// <param name="errorMessage"></param>
        public SytaLiaException(string errorMessage)
            : base(errorMessage)
        {
            // A caller-supplied string is kept as the message, so the code is fixed to
            // GenericSDKError instead of being looked up.
            this.ErrorCode = ErrorCode.GenericSDKError;
        }

        /// <summary>
        /// Converts an ErrorCode to a string description of the error
        /// </summary>
        /// <param name="error"></param>
        /// <returns>A string description of the error</returns>
        internal static string GetDescriptionFromError(ErrorCode error)
        {
            // Starts from the enum name and replaces it only when the table has an entry. For
            // example, GenericSDKError has no entry, so the result is the text "GenericSDKError".
            var message = error.ToString();
            if (SytaLiaException.descriptionFromError.ContainsKey(error))
            {
                message = SytaLiaException.descriptionFromError[error];
            }
            return message;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The description is recomputed from the code instead of being taken from Message. For
            // an exception built from a string it is therefore "GenericSDKError", not the custom
            // text.
            info.AddValue("ErrorCode", this.ErrorCode);
            info.AddValue("ErrorDescription", SytaLiaException.GetDescriptionFromError(this.ErrorCode));
        }
    }
    }
