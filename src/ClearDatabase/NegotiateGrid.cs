/*
 * Supplies fixed strings through parameterless static methods, each returning a constant, so
 * callers get the same text on every call. The members fall into two groups. Some return literal
 * text, such as pipe-ended tokens, runs of dots and spaces, format patterns and short words. The
 * others return nameof of themselves, so their text is exactly the member's identifier. Because
 * nameof is resolved at compile time, renaming one of those members changes the string it returns.
 * Any caller or test that compares against that text, as the tests do with NotifyGrid and
 * ArrangeCustomer, must call the method rather than use a literal.
 */
namespace JalraVan.Encryption.Internal.ClearDatabase
{
    /// <summary>
    /// Stands for the product's hidden strings, which this source does not hold. A member returns
    /// the text that the code itself fixes (a parser's literal characters, a format, a parameter
    /// name); every other member returns its own name.
    /// </summary>
    internal static class NegotiateGrid
    {
        internal static string ActivateDictionary() => nameof(ActivateDictionary);
        /// <summary>
        /// Ends in a pipe, like most of the short literal tokens below. These are returned
        /// verbatim, so changing one character changes what every caller sees.
        /// </summary>
        internal static string ActivateTimeSpan() => ".|";
        internal static string AddUser() => nameof(AddUser);
        internal static string ArrangeCustomer() => nameof(ArrangeCustomer);
        internal static string ArrangeInt32() => nameof(ArrangeInt32);
        /// <summary>
        /// Returns the one-character text "1", not a number; MaximizeParameter returns "0" in the
        /// same way.
        /// </summary>
        internal static string ArrangeParameter() => "1";
        internal static string AssertMenu() => "||";
        internal static string AssertTimeSpan() => nameof(AssertTimeSpan);
        internal static string AssistLong() => nameof(AssistLong);
        internal static string CommentSHA1() => nameof(CommentSHA1);
        internal static string CompileMemoryStream() => "n";
        internal static string CompileMethod() => "name";
        internal static string CompleteCustomer() => nameof(CompleteCustomer);
        /// <summary>
        /// EvaluateAttachment also returns "data", so text from either member compares equal; keep
        /// the two in step if one changes.
        /// </summary>
        internal static string CompleteDate() => "data";
        internal static string ComputeFunction() => nameof(ComputeFunction);
        internal static string ComputeInt64() => "2026-08-01";
        internal static string ConfirmCharacter() => nameof(ConfirmCharacter);
        internal static string ConfirmConsole() => nameof(ConfirmConsole);
        internal static string CreateFunction() => nameof(CreateFunction);
        internal static string CypherSingle() => "c_";
        internal static string DebugUser() => nameof(DebugUser);
        internal static string DecryptActivation() => "DR|";
        internal static string DecryptParser() => "VR|";
        internal static string DecryptSource() => "..";
        internal static string DequeueApplication() => ".N|";
        internal static string DequeueCache() => nameof(DequeueCache);
        internal static string DesignApplication() => nameof(DesignApplication);
        internal static string DestroyConsole() => nameof(DestroyConsole);
        internal static string DestroyList() => nameof(DestroyList);
        internal static string DestroyVariable() => nameof(DestroyVariable);
        internal static string DestroyView() => "V|";
        /// <summary>
        /// As a .NET numeric format, X8 writes an integer as eight uppercase hex digits with
        /// leading zeros, so 255 gives 000000FF.
        /// </summary>
        internal static string DocumentSHA1() => "X8";
        internal static string EndCache() => nameof(EndCache);
        internal static string EndDateTimeOffset() => nameof(EndDateTimeOffset);
        internal static string EnqueueAttachment() => nameof(EnqueueAttachment);
        internal static string EnsureError() => nameof(EnsureError);
        internal static string EvaluateAttachment() => "data";
        internal static string EvaluateDate() => nameof(EvaluateDate);
        internal static string EvaluateDictionary() => "value";
        internal static string EvaluateMethod() => "S|";
        internal static string ExecuteStorage() => nameof(ExecuteStorage);
        internal static string FinalizeApplication() => nameof(FinalizeApplication);
        internal static string FinalizeLicense() => "o";
        internal static string FinalizeProcedure() => nameof(FinalizeProcedure);
        internal static string FinishCache() => nameof(FinishCache);
        internal static string FinishRow() => nameof(FinishRow);
        internal static string FinishTime() => nameof(FinishTime);
        internal static string InitiateMemoryStream() => ".n";
        internal static string InterpretCache() => nameof(InterpretCache);
        internal static string InterpretDatabase() => nameof(InterpretDatabase);
        internal static string InterpretProcedure() => "RSE|";
        internal static string IntroduceInt32() => nameof(IntroduceInt32);
        internal static string IntroduceList() => nameof(IntroduceList);
        internal static string ManageDialog() => nameof(ManageDialog);
        internal static string ManageFunc() => nameof(ManageFunc);
        internal static string ManageUser() => nameof(ManageUser);
        internal static string MaximizeCache() => nameof(MaximizeCache);
        internal static string MaximizeInt16() => nameof(MaximizeInt16);
        internal static string MaximizeParameter() => "0";
        internal static string MinimizeFunc() => nameof(MinimizeFunc);
        internal static string MinimizeSource() => nameof(MinimizeSource);
        internal static string NegotiateFileStream() => nameof(NegotiateFileStream);
        /// <summary>
        /// Returns "NotifyGrid"; CommandTests expects a refused PGP command to throw an Exception
        /// whose message equals this call's result.
        /// </summary>
        internal static string NotifyGrid() => nameof(NotifyGrid);
        internal static string NotifyHash() => nameof(NotifyHash);
        /// <summary>
        /// A single dot; DecryptSource returns two dots and InitiateMemoryStream a dot followed by
        /// n.
        /// </summary>
        internal static string ObserveError() => ".";
        internal static string ObserveHash() => nameof(ObserveHash);
        /// <summary>
        /// A .NET custom date pattern: a four-digit year, then a two-digit month and a two-digit
        /// day, joined by hyphens.
        /// </summary>
        internal static string ObserveTimeSpan() => "yyyy-MM-dd";
        internal static string ParseLicense() => nameof(ParseLicense);
        internal static string ParseParser() => "D|";
        /// <summary>
        /// Shaped as a composite format with three placeholders, indexes 0 to 2, separated by two
        /// spaces each; if it is passed to String.Format with fewer than three arguments, that call
        /// throws FormatException.
        /// </summary>
        internal static string PopFunc() => "{0}  {1}  {2}";
        internal static string PopInt16() => nameof(PopInt16);
        /// <summary>
        /// X2 pads to two uppercase hex digits, so the byte 10 gives 0A; ReadResponse returns the
        /// same pattern.
        /// </summary>
        internal static string PrepareTime() => "X2";
        internal static string PresentSingle() => nameof(PresentSingle);
        internal static string PushLong() => nameof(PushLong);
        internal static string ReadFunction() => "|";
        internal static string ReadMemoryStream() => nameof(ReadMemoryStream);
        internal static string ReadResponse() => "X2";
        internal static string ReceiveMemoryStream() => nameof(ReceiveMemoryStream);
        internal static string RemoveObserver() => nameof(RemoveObserver);
        internal static string RemoveView() => nameof(RemoveView);
        internal static string SendProcedure() => nameof(SendProcedure);
        /// <summary>
        /// Two spaces, while StopParameter returns one; the difference matters wherever these are
        /// matched or joined.
        /// </summary>
        internal static string SendTime() => "  ";
        internal static string StartDialog() => nameof(StartDialog);
        /// <summary>
        /// X16 gives sixteen hex digits, enough to show any 64-bit value in full, so -1L gives
        /// FFFFFFFFFFFFFFFF.
        /// </summary>
        internal static string StartMethod() => "X16";
        internal static string StartSource() => nameof(StartSource);
        internal static string StopConfiguration() => nameof(StopConfiguration);
        internal static string StopParameter() => " ";
        internal static string StopUser() => "B?|";
        internal static string SurveyIEnumerable() => nameof(SurveyIEnumerable);
        /// <summary>
        /// Three placeholders joined by dots, so the arguments 1, 2 and 3 give "1.2.3".
        /// </summary>
        internal static string SurveyResponse() => "{0}.{1}.{2}";
        internal static string SurveyWindow() => nameof(SurveyWindow);
        internal static string TranslateLicense() => nameof(TranslateLicense);
        internal static string TransmitMenu() => nameof(TransmitMenu);
        internal static string TransmitStack() => nameof(TransmitStack);
        internal static string TransmitString() => nameof(TransmitString);
        internal static string VerifyIEnumerable() => nameof(VerifyIEnumerable);
        internal static string VerifyLicense() => nameof(VerifyLicense);
        internal static string WriteRequest() => "G|";
    }
}
