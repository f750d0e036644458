using System;

namespace JalraVan.Encryption.Internal.SignStorage
{
    /// <summary>
    /// Raised when key info fails its checks before encoding starts. PgpEncoder rethrows it
    /// unwrapped.
    /// </summary>
    internal class KeysException : Exception
    {
        #region Enums

        /// <summary>
        /// Represents keys query.
        /// </summary>
        public enum KeysQuery
        {
            /// <summary>
            /// Indicates that the keys are invalid.
            /// </summary>
            ArrangeInteger,
        }

        #endregion

        #region Fields and properties

        /// <summary>
        /// Holds the value for <see cref="Query"/> property.
        /// </summary>
        private readonly KeysQuery query;

        /// <summary>
        /// Gets query for keys.
        /// </summary>
        /// <value>The query for keys.</value>
        public KeysQuery Query { get { return this.query; } }

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="KeysException"/> class.
        /// </summary>
        /// <param name="query">The query for keys method.</param>
        /// <param name="message">The message.</param>
        /// <param name="innerException">The inner exception.</param>
        public KeysException(KeysQuery query, string message, Exception innerException)
            : base(message, innerException)
        {
            // The query value comes from KeysQuery, which has a single member.
            this.query = query;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="KeysException"/> class.
        /// </summary>
        /// <param name="query">The query for keys method.</param>
        /// <param name="message">The exception message.</param>
        public KeysException(KeysQuery query, string message)
            : base(message)
        {
            this.query = query;
        }

        #endregion
    }
}
