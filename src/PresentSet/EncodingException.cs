using System;

namespace JalraVan.Encryption.Internal.PresentSet
{
    /// <summary>
    /// Raised when encoding fails for any reason other than invalid key info. The original error is
    /// kept as the inner exception.
    /// </summary>
    internal class EncodingException : Exception
    {
        #region Enums

        /// <summary>
        /// Represents <see cref="EncodingException"/> reasons.
        /// </summary>
        public enum ExceptionReason
        {
            /// <summary>
            /// Indicates that exception is unknown or can't be defined.
            /// </summary>
            AdministerQuery,
        }

        #endregion

        #region Fields and properties

        /// <summary>
        /// Holds the value for <see cref="Reason"/> property.
        /// </summary>
        private readonly ExceptionReason reason;

        /// <summary>
        /// Gets <see cref="EncodingException"/> reason.
        /// </summary>
        /// <value>The <see cref="EncodingException"/> reason.</value>
        public ExceptionReason Reason
        {
            get { return this.reason; }
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="EncodingException"/> class.
        /// </summary>
        /// <param name="reason">The <see cref="EncodingException"/> reason.</param>
        /// <param name="message">The exception message.</param>
        /// <param name="innerException">The exception inner exception.</param>
        public EncodingException(ExceptionReason reason, string message, Exception innerException)
            : base(message, innerException)
        {
            // The inner exception is passed to the base class, so the cause stays available
            // through InnerException.
            this.reason = reason;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EncodingException"/> class.
        /// </summary>
        /// <param name="reason">The <see cref="EncodingException"/> reason.</param>
        /// <param name="message">The exception message.</param>
        public EncodingException(ExceptionReason reason, string message)
            : base(message)
        {
            this.reason = reason;
        }

        #endregion
    }
}
