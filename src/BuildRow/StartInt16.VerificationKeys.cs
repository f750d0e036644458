namespace JalraVan.Encryption.Internal.BuildRow
{
    internal partial class StartInt16
    {
        /// <summary>
        /// The first licence verification key as public key XML: a hidden string that this source
        /// does not hold, so the cache stays empty and no licence verifies.
        /// </summary>
        private static string DebugConfiguration
        {
            get { return EnqueueWindow; }
        }

        /// <summary>
        /// The second licence verification key, likewise held nowhere in this source.
        /// </summary>
        private static string RecordCache
        {
            get { return ArrangeView; }
        }
    }
}
