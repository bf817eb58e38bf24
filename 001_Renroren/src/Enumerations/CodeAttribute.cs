using System;

namespace Renroren.Enumerations
{
    /// <summary>
    /// The code an enumeration value is known by outside the app (e.g. a country's ISO code "ZA").
    /// Read it with <c>GetCode()</c> from Renroren.Extensions.EnumExtensions.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CodeAttribute : Attribute
    {
        /// <summary>
        /// A null code makes GetCode fall back to the member's name.
        /// </summary>
        public CodeAttribute(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }
}
