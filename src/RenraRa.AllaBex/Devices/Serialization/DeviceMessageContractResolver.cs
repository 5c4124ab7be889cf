/*
 * A Json.NET contract resolver for device messages. It drops status properties from output, and
 * omits Id when it is empty and Code and Severity when they are zero. It builds DeviceMessage and
 * DeviceMessage<T> through their longest constructor, so read-only values such as the operation
 * name are filled. Ignored properties are named with lambdas and looked up by declaring type.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RenraRa.AllaBex.Messaging;

namespace RenraRa.AllaBex.Devices.Serialization;

public class DeviceMessageContractResolver : DefaultContractResolver {
    private readonly HashSet<Type> greedyCtorTypes = new();
    private readonly Dictionary<Type, HashSet<string>> ignored = new();

    public DeviceMessageContractResolver () {

        // these are exposed as public properties, but represent status information which means that
        // it is sent back from the device. so, they should never be sent to device.
        Ignore<DeviceMessage>( m => m.IsFault );
        // IsFault and Flags are value types, so the lambda's conversion to object yields a
        // UnaryExpression, which Ignore unwraps.
        Ignore<DeviceMessage>( m => m.IsDeviceInitiated );
        Ignore<DeviceMessage>( m => m.Flags );
        // Stored under Message, the type that declares Properties, because IsIgnored matches on
        // the declaring type.
        Ignore<Message>( m => m.Properties );

        // register the greedy construction
        RegisterForGreedyConstruction( typeof( DeviceMessage ) );
        // The open generic definition is stored, and CreateObjectContract maps constructed types
        // such as DeviceMessage<int> back to it.
        RegisterForGreedyConstruction( typeof( DeviceMessage<> ) );
    }

    protected override JsonProperty CreateProperty ( MemberInfo member, MemberSerialization memberSerialization ) {
        var property = base.CreateProperty( member, memberSerialization );

        property.ShouldSerialize = obj => {

            if ( IsIgnored( property ) ) {
                return false;
            }

            if ( obj is not DeviceMessage message ) {
                return true;
            }

            // Applies only to DeviceMessage instances: an empty Id and a zero Code or Severity are
            // left out, so a plain request carries none of them.
            return property.PropertyName switch {
                "Id" => message.Id != Guid.Empty,
                "Code" => message.Code != 0,
                "Severity" => message.Severity != 0,
                _ => true,
            };
        };
        // Members that are not properties, such as fields, count as writable.
        property.Writable = ( member as PropertyInfo )?.CanWrite ?? true;
        property.ShouldDeserialize = obj => true;

        return property;
    }

    protected void RegisterForGreedyConstruction ( Type type ) => greedyCtorTypes.Add( type );

    protected override JsonObjectContract CreateObjectContract ( Type objectType ) {

        var contract = base.CreateObjectContract( objectType );

        if ( !greedyCtorTypes.Contains( objectType.IsConstructedGenericType ? objectType.GetGenericTypeDefinition() : objectType ) ) {
            return contract;
        }

        // Orders constructors by parameter count and takes the last, so the longest wins; for
        // DeviceMessage that is (operation, payload, id).
        var ctor = objectType
            .GetConstructors()
            .OrderBy( c => c.GetParameters().Length )
            .LastOrDefault();

        if ( ctor == null ) {
            return contract;
        }

        // in place of the parameters of the constructor the base resolver found
        contract.CreatorParameters.Clear();
        foreach ( var parameter in CreateConstructorParameters( ctor, contract.Properties ) ) {
            contract.CreatorParameters.Add( parameter );
        }

        // The creator parameters are matched to the constructor's parameters, and the values read
        // for them are passed to it in parameter order.
        contract.OverrideCreator = ctor.Invoke;
        return contract;
    }

    public void Ignore<T> ( System.Linq.Expressions.Expression<Func<T, object>> expr ) {
        var body = expr.Body;

        // Expressions that are neither a member access nor a converted member access throw
        // ArgumentException.
        PropertyInfo? propertyInfo = body switch {
            System.Linq.Expressions.MemberExpression m => m.Member as PropertyInfo,
            System.Linq.Expressions.UnaryExpression m => ( m.Operand as System.Linq.Expressions.MemberExpression )!.Member as PropertyInfo,
            _ => throw new ArgumentException( $"{expr} does not refer to a property.", nameof(expr) ),
        };

        var declaringType = propertyInfo?.DeclaringType;

        if ( ignored.TryGetValue( declaringType!, out var propertyNames ) is false ) {
            propertyNames = new();
            ignored[ declaringType! ] = propertyNames;
        }

        // Names are kept in a set per declaring type, so ignoring the same property twice has no
        // further effect.
        propertyNames.Add( propertyInfo!.Name );
    }

    protected bool IsIgnored ( JsonProperty property ) {

        if ( ignored.TryGetValue( property.DeclaringType!, out var propertyNames ) is false ) {
            return false;
        }

        return propertyNames.Contains( property.PropertyName! );
    }
}
