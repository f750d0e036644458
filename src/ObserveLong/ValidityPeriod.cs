using System;
using System.Globalization;

// ReSharper disable once CheckNamespace
namespace JalraVan.Encryption.Internal.ObserveLong
{
    /// <summary>
    /// The period this licence is valid.
    /// </summary>
    internal struct ValidityPeriod
    {
        /// <summary>
        /// Not Before.
        /// </summary>
        private readonly DateTimeOffset notBefore;

        /// <summary>
        /// Not After.
        /// </summary>
        private readonly DateTimeOffset notAfter;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidityPeriod"/> structure.
        /// </summary>
        /// <param name="notBefore">Not Before.</param>
        /// <param name="notAfter">Not After.</param>
        internal ValidityPeriod(DateTimeOffset notBefore, DateTimeOffset notAfter)
        {
            this.notBefore = notBefore;
            this.notAfter = notAfter;
        }

        /// <summary>
        /// Gets Not Before.
        /// </summary>
        internal DateTimeOffset NotBefore
        {
            get
            {
                return this.notBefore;
            }
        }

        /// <summary>
        /// Gets Not After.
        /// </summary>
        internal DateTimeOffset NotAfter
        {
            get
            {
                return this.notAfter;
            }
        }

        /// <summary>
        /// Writes both bounds with the same format string that SignedAt uses for parsing, in
        /// invariant culture, between the shared opening, separator and closing strings.
        /// </summary>
        internal string FormatText()
        {
            return ClearDatabase.NegotiateGrid.TransmitMenu()
                + this.NotBefore.ToString(ClearDatabase.NegotiateGrid.FinalizeLicense(), CultureInfo.InvariantCulture)
                + ClearDatabase.NegotiateGrid.ExecuteStorage()
                + this.NotAfter.ToString(ClearDatabase.NegotiateGrid.FinalizeLicense(), CultureInfo.InvariantCulture)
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
        /// The given time is within the period.
        /// </summary>
        /// <param name="time">The date time offset to validate.</param>
        /// <returns>True if is valid.</returns>
        public bool Contains(DateTimeOffset time)
        {
            // Both bounds are inclusive, and DateTimeOffset compares UTC instants, so the same
            // moment written with a different offset still matches. A default-constructed period
            // holds only DateTimeOffset.MinValue.
            return this.NotBefore <= time && time <= this.NotAfter;
        }
    }
}
