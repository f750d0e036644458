namespace JalraVan.Encryption.Internal.EndWindow
{
    /// <summary>
    /// The payload type that a licence payload carries; read as a number, with no named values.
    /// </summary>
    internal enum RunInt32
    {
    }
}
