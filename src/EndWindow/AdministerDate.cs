using System;
using JalraVan.Encryption.Internal.BuildRow;
using JalraVan.Encryption.Internal.DequeueInt16;
using JalraVan.Encryption.Internal.ObserveLong;

namespace JalraVan.Encryption.Internal.EndWindow
{
    /// <summary>
    /// The licence payload: int32 version, int32 type and int32 length, then that many bytes of
    /// settings XML.
    /// </summary>
    internal class AdministerDate
    {
        /// <summary>
        /// The payload version.
        /// </summary>
        private readonly int version;

        /// <summary>
        /// The payload type.
        /// </summary>
        private readonly RunInt32 type;

        /// <summary>
        /// The length of the settings XML.
        /// </summary>
        private readonly int length;

        /// <summary>
        /// The settings read from the XML.
        /// </summary>
        private readonly UserSettings settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdministerDate"/> class.
        /// </summary>
        private AdministerDate(int version, RunInt32 type, int length, UserSettings settings)
        {
            this.version = version;
            this.type = type;
            this.length = length;
            this.settings = settings;
        }

        /// <summary>
        /// Gets the payload version.
        /// </summary>
        internal int InitiateTime
        {
            get { return this.version; }
        }

        /// <summary>
        /// Gets the payload type.
        /// </summary>
        internal RunInt32 DestroyDatabase
        {
            get { return this.type; }
        }

        /// <summary>
        /// Gets the length of the settings XML.
        /// </summary>
        internal int ActivateTime
        {
            get { return this.length; }
        }

        /// <summary>
        /// Gets the settings read from the XML.
        /// </summary>
        internal UserSettings FinalizeAction
        {
            get { return this.settings; }
        }

        /// <summary>
        /// Gets the validity period, or null when the settings hold none.
        /// </summary>
        internal ValidityPeriod? VerifyVariable
        {
            get { return this.settings.FirstOption; }
        }

        /// <summary>
        /// Gets the version range, or null when the settings hold none.
        /// </summary>
        internal VersionRange? NegotiateInt32
        {
            get { return this.settings.SecondOption; }
        }

        /// <summary>
        /// Reads a payload. The three int32 fields are in host byte order; a length that runs past
        /// the data throws.
        /// </summary>
        /// <param name="data">The payload.</param>
        /// <returns>The payload read.</returns>
        internal static AdministerDate CypherInteger(byte[] data)
        {
            int length = BitConverter.ToInt32(data, 8);
            return new AdministerDate(
                BitConverter.ToInt32(data, 0),
                (RunInt32)BitConverter.ToInt32(data, 4),
                length,
                UserSettings.FromBytes(data, 12, length));
        }

        /// <summary>
        /// Returns the custom setting of that name, or null when there is none.
        /// </summary>
        /// <param name="name">The custom name.</param>
        /// <returns>The setting.</returns>
        internal TypedValue NotifyStorage(string name)
        {
            return this.settings.GetCustomValue(name);
        }
    }
}
