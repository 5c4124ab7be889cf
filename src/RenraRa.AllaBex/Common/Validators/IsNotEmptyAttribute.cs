using System;
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.Common.Validators
{
    /// <summary>
    /// Asserts that a property (or field) is NOT considered empty.
    /// Applies for string and Guid only
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class IsNotEmptyAttribute : ValidationAttribute
    {
        /// <summary>
        /// Default error message
        /// </summary>
        public const string DefaultErrorMessage = "The {0} field must not contain the empty value";

        /// <summary>
        /// Constructor that forces error message
        /// </summary>
        public IsNotEmptyAttribute() : base(DefaultErrorMessage)
        {
        }

        /// <summary>
        /// Returns true if we have a string or GUID AND it is not empty/all-zeros
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsValid(object value)
        {
            // Null and any type other than string or Guid fail. An empty string and Guid.Empty
            // fail, but a whitespace-only string passes.
            return value is string stringValue ? stringValue != string.Empty : value is Guid guidValue && guidValue != default(Guid);
        }
    }
}
