/*
 * Wraps a string that may be null as a TypedValue. Format writes the EvaluateMethod prefix, then
 * either the CompileMemoryStream marker for null or the ObserveError marker followed by the
 * string. TryParse reads text beginning with "S|".
 */
namespace JalraVan.Encryption.Internal.PushAction
{
    internal class NullableStringValue : JalraVan.Encryption.Internal.DequeueInt16.TypedValue
    {
        private string currentValue;
        
        internal NullableStringValue(string value)
        {
            Value = value;
        }


        internal override JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle Kind =>
            JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle.DequeueError;
        
        internal string Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        internal static string Format(string value) =>
            JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.EvaluateMethod() +
            (value == null
                ? JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.CompileMemoryStream()
                : JalraVan.Encryption.Internal.ClearDatabase.NegotiateGrid.ObserveError() + value);
        
        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);

        /// <summary>
        /// Needs at least three characters. An 'n' at index 2 gives null and ignores whatever
        /// follows it. A '.' gives the rest of the text, so "S|." yields an empty string. Any other
        /// third character throws InvalidDataException, while text that does not match "S|" returns
        /// false with null.
        /// </summary>
        internal static bool TryParse(string text, out string result)
        {
            if (text != null && text.Length > 2 && text[0] == 'S' && text[1] ==
                '|')
            {
                if (text[2] == 'n')
                {
                    result = null;
                }
                else if (text[2] == '.')
                {
                    result = text.Substring(3);
                }
                else
                {
                    throw new System.IO.InvalidDataException();
                }

                return true;
            }

            result = null;
            return false;
        }
    }
}
