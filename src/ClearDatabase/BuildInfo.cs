/*
 * Holds fixed build constants and derives two runtime values: a timestamp parsed with an exact
 * pattern, both supplied by NegotiateGrid, and a version string formatted from Major, Minor and
 * NegotiateGrid text.
 */
using System;
using System.Globalization;
using JalraVan.Reflection;

namespace JalraVan.Encryption.Internal.ClearDatabase
{
    internal class BuildInfo
    {
        internal const int Major = 1;
        internal const int Minor = 2;
        internal const string DecryptParameter = "";
        internal const string ManageAttachment = "0.0-10ca40e40cb0";
        internal const int ArrangeSource = 0;

        internal const int DecypherCache = 0;
        internal const bool TransformTime = false;
        internal const string BuildInt16 = "default";

        /// <summary>
        /// Parsed once at type initialization; AssumeUniversal reads zoneless text as UTC, and a
        /// parse failure surfaces as TypeInitializationException.
        /// </summary>
        internal static readonly DateTime ValidateSet = DateTime.ParseExact(NegotiateGrid.ComputeInt64(), NegotiateGrid.ObserveTimeSpan(), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);

        internal static string Version
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, NegotiateGrid.SurveyResponse(), Major, Minor, NegotiateGrid.CommentSHA1());
            }
        }
    }
}
