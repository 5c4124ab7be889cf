/*
 * Exception for a failed transaction, carrying an error code plus an optional user-facing message,
 * a gateway error code and a 3-D Secure action token, which are set through init properties.
 */
using RenraRa.AllaBex.Payments.Gateway;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace RenraRa.AllaBex.Payments;

[Serializable]
public class TransactionFailedException : Exception
{
    [ExcludeFromCodeCoverage]
    protected TransactionFailedException(SerializationInfo serializationInfo, StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    {
    }

    /// <summary>
    /// Only the code is required here; the other details are set with an object initializer when
    /// they are known.
    /// </summary>
    public TransactionFailedException(TransactionErrorCode code, string message)
        : base(message)
    {
        Code = code;
    }

    public TransactionErrorCode Code { get; }
    public string UserMessage { get; init; }
    public string GatewayErrorCode { get; init; }
    public string ThreeDSecureActionToken { get; init; }
}
