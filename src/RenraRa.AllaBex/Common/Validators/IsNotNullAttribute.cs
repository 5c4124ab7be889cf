using System;
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.Common.Validators
{

    /// <summary>
    /// Asserts that a property (or field) is NOT null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class IsNotNullAttribute : ValidationAttribute
    {
        /// <summary>
        /// Default error message
        /// </summary>
        public const string DefaultErrorMessage = "The {0} field must not be null";

        /// <summary>
        /// Constructor that forces error message
        /// </summary>
        public IsNotNullAttribute() : base(DefaultErrorMessage)
        {
        }

        /// <summary>
        /// Returns true if the value is not null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsValid(object value)
        {
            // Any non-null value passes, including an empty string and Guid.Empty. Pair with
            // IsNotEmpty to reject those.
            return value != null;
        }
    }
}
