namespace RenraRa.AllaBex.ServiceModel.ErrorHandling
{
    /// <summary>
    /// Defines a standardized model for reporting errors in Api calls
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        /// <param name="code">The error code.</param>
        /// <param name="message">The error message.</param>
        public Error(string code, string message)
        {
            // Values are stored exactly as given; a null or empty code or message is not rejected
            // here.
            Code = code;
            Message = message;
        }

        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>
        /// The error code.
        /// </value>
        public string Code { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string Message { get; }
    }
}
