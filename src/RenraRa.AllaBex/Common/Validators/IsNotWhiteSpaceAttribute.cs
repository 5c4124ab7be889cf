using System;
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.Common.Validators
{
    /// <summary>
    /// Asserts that a string (or ONLY a string) property (or field) does not consist only of whitespace characters.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class IsNotWhiteSpaceAttribute : ValidationAttribute
    {
        /// <summary>
        /// Default error message
        /// </summary>
        public const string DefaultErrorMessage = "The {0} field must not contain only WhiteSpace characters";

        /// <summary>
        /// Constructor that forces error message
        /// </summary>
        public IsNotWhiteSpaceAttribute() : base(DefaultErrorMessage)
        {
        }
        /// <summary>
        /// Returns true if IIF the WHOLE property is not made up of whitepsace characters
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsValid(object value)
        {
            if (value is string stringvalue)
            {
                // An empty string passes here; pair with IsNotEmpty to reject it. Only non-empty
                // strings made entirely of whitespace fail.
                if (stringvalue.Equals(String.Empty))
                    return true;

                // determined tests, any use of whitespace which includes tab (0x0009) and par (0x2029)
                return !string.IsNullOrWhiteSpace(stringvalue);
            }

            // Null and non-string values always pass.
            return true;
        }


    }
}
