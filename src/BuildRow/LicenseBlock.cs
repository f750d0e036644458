using JalraVan.Encryption.Internal.CypherIEnumerable;
using JalraVan.Encryption.Internal.PushAction;

// ReSharper disable once CheckNamespace
namespace JalraVan.Encryption.Internal.BuildRow
{
    /// <summary>
    /// A delimited block with a fixed prefix and suffix.
    /// </summary>
    internal class LicenseBlock : DelimitedBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LicenseBlock"/> class.
        /// </summary>
        internal LicenseBlock()
            : base(DebugMessage.CypherActivation(), DebugMessage.ClearIEnumerable())
        {
        }
    }
}
