/*
 * Base for typed values: each supplies its kind, its boxed value and its text form.
 */
namespace JalraVan.Encryption.Internal.DequeueInt16
{
    internal abstract class TypedValue
    {
        internal abstract WaitForSingle Kind { get; }
        
        internal abstract object BoxedValue { get; }
        
        internal abstract string Serialize();
    }
}
