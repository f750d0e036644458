namespace JalraVan.Encryption.Internal.Message
{
    /// <summary>
    /// Command numbers that the library sends to the host's callback.
    /// </summary>
    internal static class CategorizeResource
    {
        /// <summary>
        /// The licence challenge. A number of its own, which CommandProcessor.Execute does not handle.
        /// </summary>
        internal const int ShortDialog = 2;
    }
}
