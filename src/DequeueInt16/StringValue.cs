/*
 * Wraps a plain string as a TypedValue. Format returns the value unchanged with no prefix, so
 * Serialize gives back the stored string, null included.
 */
namespace JalraVan.Encryption.Internal.DequeueInt16
{
    internal class StringValue : TypedValue
    {
        private string currentValue;
        
        internal StringValue(string value)
        {
            Value = value;
        }


        internal override WaitForSingle Kind => WaitForSingle.CypherLayout;
        
        internal string Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(string value) => value;
        
        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);
    }
}
