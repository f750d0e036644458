using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalraVan.Encryption.Internal.PresentSet
{
    /// <summary>
    /// Contains encoding properties.
    /// </summary>
    internal sealed class EncodingProperties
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
        private static readonly EncodingProperties Defaults = 
            new EncodingProperties(
                true,
                null,
                true,
                true);

        /// <summary>
        /// Instances come only from the default and the setter-style methods below. No member
        /// changes a field after construction.
        /// </summary>
        private EncodingProperties(bool armor,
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
        public static EncodingProperties Default
        {
            get
            {
                // The defaults are armor on, no comment, integrity check on and compression on.
                // One shared instance is returned, since nothing can change it.
                return Defaults;
            }
        }

        /// <summary>
        /// Gets a value indicating whether [armor].
        /// </summary>
        /// <value><c>true</c> if [armor]; otherwise, <c>false</c>.</value>
        public bool Armor 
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
        public bool IntegrityCheck
        {
            get
            {
                return this._integrityCheck;
            }
        }

        public IReadOnlyDictionary<string, string> Comment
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
        public bool IsCompressed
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
        public EncodingProperties WithArmor(bool armored)
        {
            // When the value is unchanged, this same instance is returned rather than a copy.
            if (this.Armor == armored)
            {
                return this;
            }

            return new EncodingProperties(armored, this.Comment, this.IntegrityCheck, this.IsCompressed);
        }

        /// <summary>
        /// Sets encoding comment.
        /// </summary>
        /// <param name="comment">The comment.</param>
        /// <returns>The encoding properties.</returns>
        public EncodingProperties WithComment(IDictionary<string, string> comment)
        {
            // Always returns a new instance. The dictionary is copied, so later changes to the
            // caller's dictionary do not reach these properties. null clears the comments.
            return new EncodingProperties(
                this.Armor, 
                comment == null
                    ? null
                    : new ReadOnlyDictionary<string, string>(
                        comment.ToDictionary(c => c.Key, c => c.Value)), 
                this.IntegrityCheck, 
                this.IsCompressed);
        }

        /// <summary>
        /// Sets encoding integrity check.
        /// </summary>
        /// <param name="integrityCheck">if set to <c>false</c> [integrity check].</param>
        /// <returns>The encoding properties.</returns>
        public EncodingProperties WithIntegrityCheck(bool integrityCheck)
        {
            // When the value is unchanged, this same instance is returned.
            if (this.IntegrityCheck == integrityCheck)
            {
                return this;
            }

            return new EncodingProperties(this.Armor, this.Comment, integrityCheck, this.IsCompressed);
        }

        /// <summary>
        /// Sets encoding compression.
        /// </summary>
        /// <param name="compressed">if set to <c>false</c> [compressed].</param>
        /// <returns>The encoding properties.</returns>
        public EncodingProperties WithCompression(bool compressed)
        {
            // When the value is unchanged, this same instance is returned.
            if (this.IsCompressed == compressed)
            {
                return this;
            }

            return new EncodingProperties(this.Armor, this.Comment, this.IntegrityCheck, compressed);
        }
    }
}
