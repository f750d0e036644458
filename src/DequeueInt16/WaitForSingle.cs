namespace JalraVan.Encryption.Internal.DequeueInt16
{
    /// <summary>
    /// The kind of a typed value, as each TypedValue reports it.
    /// </summary>
    internal enum WaitForSingle
    {
        CypherLayout,
        DestroyApplication,
        EliminateString,
        WriteVariable,
        WriteWindow,
        SignGrid,
        DequeueError,
        VerifyRecord,
        MinimizeDate,
    }
}
