namespace JalraVan.Encryption.Internal.CypherIEnumerable
{
    /// <summary>
    /// Stands for the product's hidden strings, which this source does not hold. A member returns
    /// the text that the code itself fixes (the comment marker, line breaks, a hash name, a
    /// parameter name); every other member returns its own name.
    /// </summary>
    internal static class DebugMessage
    {
        internal static string BeginResponse() => nameof(BeginResponse);
        internal static string BuildConsole() => "\r\n";
        internal static string ClearIEnumerable() => nameof(ClearIEnumerable);
        internal static string CypherActivation() => nameof(CypherActivation);
        internal static string DequeueDateTimeOffset() => "";
        internal static string DesignWindow() => nameof(DesignWindow);
        internal static string DestroyDate() => nameof(DestroyDate);
        internal static string DestroyFunction() => nameof(DestroyFunction);
        internal static string DocumentSource() => "\r";
        internal static string EnsureLicense() => "prefix";
        internal static string EnsureMemoryStream() => "body";
        internal static string EnumerateCache() => nameof(EnumerateCache);
        internal static string InterpretSource() => "publicKeyXml";
        internal static string IntroduceString() => "\n";
        internal static string NegotiateLong() => "Comment: ";
        internal static string ObserveLayout() => "SHA256";
        internal static string ReadDateTime() => "suffix";
        internal static string StopAction() => nameof(StopAction);
    }
}
