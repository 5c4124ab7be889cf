using System;
using System.ComponentModel.DataAnnotations;

namespace RenraRa.AllaBex.Common.Validators
{
    /// <summary>
    /// Validates a simple type property that is NOT Zero (as in number)
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public class IsNotZeroAttribute : ValidationAttribute
    {
        /// <summary>
        /// Default error message
        /// </summary>
        public const string DefaultErrorMessage = "The {0} field must not be 0";

        /// <summary>
        /// Constructor that forces error message
        /// </summary>
        public IsNotZeroAttribute() : base(DefaultErrorMessage)
        {
        }

        /// <summary>
        /// Returns true if and only if the given value is a number valued non-zero
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool IsValid(object value)
        {
            // A boxed nullable holding a value boxes as its underlying type, so an int? of 5
            // matches case int. Null and any unlisted type fail.
            switch (value)
            {
                case byte u:
                    return u != 0;
                case short s:
                    return s != 0;
                case int i:
                    return i != 0;
                case long l:
                    return l != 0;
                case ushort us:
                    return us != 0;
                case uint ui:
                    return ui != 0;
                case ulong ul:
                    return ul != 0;
                // NaN is never equal to zero and so passes, while -0.0 equals zero and fails.
                case float f:
                    return f != 0.0F;
                case double d:
                    return d != 0.0D;
                // Decimal equality ignores scale, so 0.00 also fails.
                case decimal m:
                    return m != default;
                default:
                    return false;
            }
        }
    }

}
