namespace JalraVan.Encryption.Internal.BuildRow
{
    internal partial class StartInt16
    {
    }
}
