using System.Globalization;

// ReSharper disable once CheckNamespace
namespace JalraVan.Encryption.Internal.SupportMessage
{
    /// <summary>
    /// A major version, minor version pair.
    /// </summary>
    internal struct MajorMinorVersion
    {
        /// <summary>
        /// The major version. Zero if not set.
        /// </summary>
        private readonly int major;

        /// <summary>
        /// The minor version. Zero if not set.
        /// </summary>
        private readonly int minor;

        /// <summary>
        /// Initializes a new instance of the <see cref="MajorMinorVersion"/> structure.
        /// </summary>
        /// <param name="major">The major version.</param>
        /// <param name="minor">The minor version.</param>
        internal MajorMinorVersion(int major, int minor)
        {
            this.major = major;
            this.minor = minor;
        }

        /// <summary>
        /// Gets the major version.
        /// </summary>
        internal int Major
        {
            get
            {
                return this.major;
            }
        }

        /// <summary>
        /// Gets the minor version.
        /// </summary>
        internal int Minor
        {
            get
            {
                return this.minor;
            }
        }

        internal string FormatText()
        {
            // Invariant culture keeps the digits free of culture-specific forms. For major 2 and
            // minor 5 the text is "2", the separator string, then "5". A default-constructed value
            // formats as zero and zero.
            return this.Major.ToString(CultureInfo.InvariantCulture)
                + ClearDatabase.NegotiateGrid.ObserveError()
                + this.Minor.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Return text format.
        /// </summary>
        /// <returns>Text format.</returns>
        public override string ToString()
        {
            return this.FormatText();
        }
    }
}
