/*
 * Wraps a nullable Boolean as a TypedValue and converts it to and from text. Format builds the
 * text from a NegotiateGrid prefix followed by one of three NegotiateGrid markers chosen by the
 * value. TryParse accepts only four-character text starting with "B?|".
 */
namespace JalraVan.Encryption.Internal.ClearDatabase
{
    internal class NullableBooleanValue : JalraVan.Encryption.Internal.DequeueInt16.TypedValue
    {
        private bool? currentValue;
        
        internal NullableBooleanValue(bool? value)
        {
            Value = value;
        }


        internal override JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle Kind =>
            JalraVan.Encryption.Internal.DequeueInt16.WaitForSingle.DestroyApplication;
        
        internal bool? Value
        {
            get => currentValue;
            set => currentValue = value;
        }
        

        /// <summary>
        /// A null value picks CompileMemoryStream, true picks ArrangeParameter and false picks
        /// MaximizeParameter, each placed after the StopUser prefix.
        /// </summary>
        internal static string Format(bool? value) =>
            NegotiateGrid.StopUser() +
            (!value.HasValue
                ? NegotiateGrid.CompileMemoryStream()
                : (value.Value
                    ? NegotiateGrid.ArrangeParameter()
                    : NegotiateGrid.MaximizeParameter()));
        
        internal override object BoxedValue => Value;

        internal override string Serialize() => Format(Value);

        /// <summary>
        /// Returns false with a null result when the text is null, is not exactly four characters
        /// long or lacks the "B?|" prefix. A matching prefix whose fourth character is not 'n', '0'
        /// or '1' throws InvalidDataException instead. Example: "B?|1" returns true with true.
        /// </summary>
        internal static bool TryParse(string text, out bool? result)
        {
            if (text != null && text.Length == 4 && text[0] == 'B' && text[
                1] == '?' && text[2] == '|')
            {
                if (text[3] == 'n')
                {
                    result = default(bool?);
                }
                else if (text[3] == '0')
                {
                    result = new bool?(false);
                }
                else if (text[3] == '1')
                {
                    result = new bool?(true);
                }
                else
                {
                    throw new System.IO.InvalidDataException();
                }

                return true;
            }

            result = default(bool?);
            return false;
        }
    }
}
