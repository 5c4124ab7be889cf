namespace RenraRa.AllaBex.Common.Email
{
    /// <summary>
    /// Values are implicit, 0 to 6 in declaration order. Inserting or reordering members renumbers
    /// every member after that point.
    /// </summary>
    public enum EmailType
    {
        /// <summary>
        /// New user registration
        /// </summary>
        UserRegistration,

        /// <summary>
        /// User modify login description or phone number
        /// </summary>
        UserLoginUpdate,

        /// <summary>
        /// User update password
        /// </summary>
        UserPasswordUpdate,

        /// <summary>
        /// User update contact
        /// </summary>
        UserContactUpdate,
        /// <summary>
        /// User forgot password
        /// </summary>
        UserForgotPassword,

        /// <summary>
        /// Internal: User add/remove role or system.
        /// </summary>
        UserChoicesUpdate,

        /// <summary>
        /// User to update activation codes (to be used)
        /// </summary>
        UserActivationCode
    }
}
