using System;

namespace JalraVan.Reflection
{
    /// <summary>
    /// Provides the custom attribute for assembly to indicate full version of a particular <strong>target framework version</strong> (installed by default), e.g. 4.6.1.
    /// </summary>
    /// <remarks>
    /// The '<strong>AssemblyVersion</strong>' and '<strong>AssemblyFileVersion</strong>' cannot
    /// contain wildcards, e.g. 4.6.0.*, 1.2.*.*, 1.2.3.*.
    /// </remarks>
    /// <seealso cref="Attribute" />
    [AttributeUsage(AttributeTargets.Assembly)]
    internal class AssemblyFullVersionAttribute : Attribute
    {
        /// <summary>
        /// The full version of .Net Framework, e.g. 4.0, 4.5.2.
        /// </summary>
        private string _dotNetVersion;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyFullVersionAttribute"/> class.
        /// </summary>
        /// <param name="dotNetVersion">The full version of .Net Framework, e.g. 4.0, 4.5.2.</param>
        public AssemblyFullVersionAttribute(string dotNetVersion)
        {
            // Stored as given, with no format check, so null or any text is accepted.
            DotNetVersion = dotNetVersion;
        }

        /// <summary>
        /// Gets or sets the full version of .Net Framework, e.g. 4.0, 4.5.2.
        /// </summary>
        /// <value>The .Net Framework version.</value>
        public string DotNetVersion
        {
            get
            {
                return _dotNetVersion;
            }

            // The public setter lets the value also be given as a named argument in the assembly
            // attribute.
            set
            {
                _dotNetVersion = value;
            }
        }
    }
}
