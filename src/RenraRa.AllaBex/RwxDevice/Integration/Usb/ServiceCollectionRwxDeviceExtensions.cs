/*
 * Registers the Windows-only RWX device services with the dependency injection container. Each
 * TryAdd call is skipped when that service type is already registered, so callers can supply their
 * own implementations first. A few concrete singletons are shared behind more than one interface.
 */
using System.Runtime.Versioning;

using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.Devices.Connectors.Usb;
using RenraRa.AllaBex.Devices.Infrastructure;
using RenraRa.AllaBex.Devices.Serialization;
using RenraRa.AllaBex.Messaging.Channels;
using RenraRa.AllaBex.Messaging.Serialization;
using RenraRa.AllaBex.RwxDevice.Infrastructure.Serialization;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace RenraRa.AllaBex.RwxDevice.Integration.Usb;

[SupportedOSPlatform("windows")]
public static class ServiceCollectionRwxDeviceExtensions
{
	public static IServiceCollection AddRwxDevice(this IServiceCollection services)
	{
		// One OperationResolver instance is created here, and the next two lines resolve that same
		// object, so message-type and operation lookups share it.
		services.TryAddSingleton(sp => new OperationResolver(RwxOperation.All, null));
		services.TryAddSingleton<IMessageTypeResolver>(sp => sp.GetRequiredService<OperationResolver>());
		services.TryAddSingleton<IOperationResolver>(sp => sp.GetRequiredService<OperationResolver>());

		// Headers
		services.TryAddSingleton<IHeaderProcessor, CommonHeaderProcessor>();

		// Channels
		services.TryAddSingleton<IChannelFactory, UsbChannelFactory>();

		// Message Contracts
		services.TryAddSingleton<DeviceMessageContractResolver, RwxMessageContractResolver>();

		services.TryAddSingleton<IDeviceFactory, RwxDeviceFactory>();

		services.TryAddSingleton<IRwxMutableDeviceManager, RwxDeviceManager>();
		// This resolves to the mutable manager's instance, so readers see devices added through
		// the mutable interface. A separate registration would create a second manager.
		services.TryAddSingleton<IRwxDeviceManager>(sp => sp.GetRequiredService<IRwxMutableDeviceManager>());

		services.TryAddSingleton<IUsbWatcher, UsbWatcher>();

		services.TryAddSingleton<IMessageSerializer, DeviceMessageSerializer>();

		return services;
	}
}
