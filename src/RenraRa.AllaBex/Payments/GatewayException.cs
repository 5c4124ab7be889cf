/*
 * Exception that carries the gateway errors behind a failed call and adds each to its text.
 * ToString writes the base exception text, then one line per error. Binary serialization stores
 * the errors under a named entry, and the protected constructor reads them back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Linq;
using Ardalis.GuardClauses;
using System.Text;

namespace RenraRa.AllaBex.Payments;

[Serializable]
public class GatewayException : Exception
{
    [ExcludeFromCodeCoverage]
    protected GatewayException(SerializationInfo info, StreamingContext context)
        : base(info, context)
    {
        // A missing or wrongly typed entry gives an empty sequence, so Errors stays non-null after
        // deserializing.
        Errors = (info.GetValue(nameof(Errors), typeof(IEnumerable<GatewayError>))
            as IEnumerable<GatewayError>) ?? Enumerable.Empty<GatewayError>();
    }

    public GatewayException(string message, IEnumerable<GatewayError> errors)
        : base(message)
    {
        // Rejecting null keeps Errors non-null, which ToString relies on when it calls Any.
        Guard.Against.Null<IEnumerable<GatewayError>>(errors, nameof(errors));

        Errors = errors;
    }

    public IEnumerable<GatewayError> Errors { get; }

    public override string ToString()
    {
        var builder = new StringBuilder(base.ToString());

        if (Errors.Any())
        {
            builder.AppendLine();
            foreach (var error in Errors)
            {
                builder.AppendLine(error.ToString());
            }
        }
        return builder.ToString();
    }

    [ExcludeFromCodeCoverage]
    public override void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        base.GetObjectData(info, context);
        info.AddValue(nameof(Errors), Errors);
    }
}
