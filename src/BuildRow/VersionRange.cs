using System;
using JalraVan.Encryption.Internal.SupportMessage;

namespace JalraVan.Encryption.Internal.BuildRow
{
    /// <summary>
    /// Range of versions.
    /// </summary>
    internal struct VersionRange
    {
        /// <summary>
        /// Inclusive minimum value.
        /// </summary>
        private readonly MajorMinorVersion minimum;

        /// <summary>
        /// Inclusive maximum value.
        /// </summary>
        private readonly MajorMinorVersion maximum;

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionRange"/> structure.
        /// </summary>
        /// <param name="minimum">Inclusive minimum value.</param>
        /// <param name="maximum">Inclusive maximum value.</param>
        internal VersionRange(MajorMinorVersion minimum, MajorMinorVersion maximum)
        {
            this.minimum = minimum;
            this.maximum = maximum;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VersionRange"/> structure.
        /// </summary>
        /// <param name="minimumMajor">The major version of the minimum value.</param>
        /// <param name="minimumMinor">The minor version of the minimum value.</param>
        /// <param name="maximumMajor">The major version of the maximum value.</param>
        /// <param name="maximumMinor">The minor version of the maximum value.</param>
        internal VersionRange(int minimumMajor, int minimumMinor, int maximumMajor, int maximumMinor)
        {
            this.minimum = new MajorMinorVersion(minimumMajor, minimumMinor);
            this.maximum = new MajorMinorVersion(maximumMajor, maximumMinor);
        }

        /// <summary>
        /// Gets the inclusive minimum value.
        /// </summary>
        internal MajorMinorVersion Minimum
        {
            get
            {
                return this.minimum;
            }
        }

        /// <summary>
        /// Gets the inclusive maximum value.
        /// </summary>
        internal MajorMinorVersion Maximum
        {
            get
            {
                return this.maximum;
            }
        }

        /// <summary>
        /// Uses the same opening, separator and closing strings as ValidityPeriod, with each bound
        /// formatted by MajorMinorVersion.FormatText.
        /// </summary>
        public string FormatText()
        {
            return ClearDatabase.NegotiateGrid.TransmitMenu()
                + this.Minimum.FormatText()
                + ClearDatabase.NegotiateGrid.ExecuteStorage()
                + this.Maximum.FormatText()
                + ClearDatabase.NegotiateGrid.TranslateLicense();
        }

        /// <summary>
        /// Return text format.
        /// </summary>
        /// <returns>Text format.</returns>
        public override string ToString()
        {
            return this.FormatText();
        }

        /// <summary>
        /// Majors outside the bounds fail at once, and the minor only counts when the major equals
        /// a bound's major. For 1.5 to 3.2, 1.4 fails, 2.0 and 2.99 pass because any minor is
        /// allowed between the bound majors, 3.2 passes and 3.3 fails.
        /// </summary>
        public bool Contains(int major, int minor)
        {
            bool result;

            if (major < this.Minimum.Major || major > this.Maximum.Major)
            {
                result = false;
            }
            else if (major == this.Minimum.Major)
            {
                result = minor >= this.Minimum.Minor;
            }
            else if (major == this.Maximum.Major)
            {
                result = minor <= this.Maximum.Minor;
            }
            else
            {
                result = true;
            }

            return result;
        }
    }
}
