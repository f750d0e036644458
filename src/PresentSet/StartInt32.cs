using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalraVan.Encryption.Internal.PresentSet
{
    /// <summary>
    /// Contains encoding properties.
    /// </summary>
    internal sealed class StartInt32
    {
        /// <summary>
        /// A flag to indicate if armout encoding should be applied.
        /// </summary>
        /// <remarks>If the armor encoding is disabled the message content contains the binary data.</remarks>
        private readonly bool _armor;

        /// <summary>
        /// A flag to indicate that integrity check is performed.
        /// </summary>
        private readonly bool _integrityCheck;

        /// <summary>
        /// Armor header entries, as key to value. null means no headers.
        /// </summary>
        private readonly IReadOnlyDictionary<string, string> _comment;

        /// <summary>
        /// Makes a flag that indicates that compression is applied.
        /// </summary>
        private readonly bool _isCompressionCompressed;

        /// <summary>
        /// Holds the default properties.
        /// </summary>
        private static readonly StartInt32 Source = 
            new StartInt32(
                true,
                null,
                true,
                true);

        /// <summary>
        /// Instances come only from the default and the setter-style methods below. No member
        /// changes a field after construction.
        /// </summary>
        private StartInt32(bool armor,
            IReadOnlyDictionary<string, string> comment,
            bool integrityCheck,
            bool isCompressionCompressed)
        {
            // Encoding properties definition
            this._armor = armor;
            this._comment = comment;
            this._integrityCheck = integrityCheck;
            this._isCompressionCompressed = isCompressionCompressed;
        }

        /// <summary>
        /// Gets the default encoding properties.
        /// </summary>
        /// <value>The default encoding properties.</value>
        public static StartInt32 DestroySignature
        {
            get
            {
                // The defaults are armor on, no comment, integrity check on and compression on.
                // One shared instance is returned, since nothing can change it.
                return Source;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [armor].
        /// </summary>
        /// <value><c>true</c> if [armor]; otherwise, <c>false</c>.</value>
        public bool AssertView 
        {
            get
            {
                return this._armor;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [integrity check].
        /// </summary>
        /// <value><c>true</c> if [integrity check]; otherwise, <c>false</c>.</value>
        public bool ClearSet
        {
            get
            {
                return this._integrityCheck;
            }
        }

        public IReadOnlyDictionary<string, string> DocumentDateTime
        {
            get
            {
                return this._comment;
            }
        }

        /// <summary>
        /// Determines whether this instance is compression compressed.
        /// </summary>
        /// <returns>Boolean value.</returns>
        public bool CreateAttachment
        {
            get
            {
                return this._isCompressionCompressed;
            }
        }

        /// <summary>
        /// Sets encoding armor.
        /// </summary>
        /// <param name="armored">if set to <c>false</c> [armored].</param>
        /// <returns>The encoding properties.</returns>
        public StartInt32 StopProcedure(bool armored)
        {
            // When the value is unchanged, this same instance is returned rather than a copy.
            if (this.AssertView == armored)
            {
                return this;
            }

            return new StartInt32(armored, this.DocumentDateTime, this.ClearSet, this.CreateAttachment);
        }

        /// <summary>
        /// Sets encoding comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns>The encoding properties.</returns>
        public StartInt32 WriteLong(IDictionary<string, string> comment)
        {
            // Always returns a new instance. The dictionary is copied, so later changes to the
            // caller's dictionary do not reach these properties. null clears the comments.
            return new StartInt32(
                this.AssertView, 
                comment == null
                    ? null
                    : new ReadOnlyDictionary<string, string>(
                        comment.ToDictionary(c => c.Key, c => c.Value)), 
                this.ClearSet, 
                this.CreateAttachment);
        }

        /// <summary>
        /// Sets encoding integrity check.
        /// </summary>
        /// <param name="integrityCheck">if set to <c>false</c> [integrity check].</param>
        /// <returns>The encoding properties.</returns>
        public StartInt32 EliminateDateTime(bool integrityCheck)
        {
            // When the value is unchanged, this same instance is returned.
            if (this.ClearSet == integrityCheck)
            {
                return this;
            }

            return new StartInt32(this.AssertView, this.DocumentDateTime, integrityCheck, this.CreateAttachment);
        }

        /// <summary>
        /// Sets encoding compression.
        /// </summary>
        /// <param name="compressed">if set to <c>false</c> [compressed].</param>
        /// <returns>The encoding properties.</returns>
        public StartInt32 InitializeLicense(bool compressed)
        {
            // When the value is unchanged, this same instance is returned.
            if (this.CreateAttachment == compressed)
            {
                return this;
            }

            return new StartInt32(this.AssertView, this.DocumentDateTime, this.ClearSet, compressed);
        }
    }
}
