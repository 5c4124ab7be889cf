using RenraRa.AllaBex.Devices;
using RenraRa.AllaBex.RwxDevice.Handlers;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.AFE;
using RenraRa.AllaBex.RwxDevice.Model.Snoop;
using RenraRa.AllaBex.RwxDevice.Model.UI;
using RenraRa.AllaBex.RwxUI.Model;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RenraRa.AllaBex.RwxDevice;

/// <summary>
/// The operations of the RWx device command set, with the payload type each one answers with.
/// </summary>
public static class RwxOperation
{
    public static readonly DeviceOperation DevicePing = new("DevicePing");
    public static readonly DeviceOperation DeviceStatus = new("DeviceStatus", typeof(DeviceStatus));
    public static readonly DeviceOperation DeviceOnline = new("DeviceOnline", typeof(DeviceOnlineReply));
    public static readonly DeviceOperation Power = new("Power");
    public static readonly DeviceOperation BatteryStatus = new("BatteryStatus", typeof(BatteryStatus));
    public static readonly DeviceOperation PowerManager = new("PowerManager", typeof(PowerManagerStatus));
    public static readonly DeviceOperation Settings = new("Settings", typeof(DeviceSettings));
    public static readonly DeviceOperation Stop = new("Stop");
    public static readonly DeviceOperation DiagnosticTasks = new("DiagnosticTasks", typeof(TaskList));
    public static readonly DeviceOperation TaskStatus = new("TaskStatus", typeof(TaskInfo));
    public static readonly DeviceOperation TaskStart = new("TaskStart", typeof(TaskInfo));
    public static readonly DeviceOperation TaskStop = new("TaskStop", typeof(TaskInfo));
    public static readonly DeviceOperation DiagReport = new("DiagReport", typeof(DiagnosticReport));
    public static readonly DeviceOperation DiagStart = new("DiagStart");
    public static readonly DeviceOperation DiagStop = new("DiagStop");
    public static readonly DeviceOperation DiagQuery = new("DiagQuery", typeof(DiagQueryResponse));
    public static readonly DeviceOperation DiagLaunchTest = new("DiagLaunchTest");
    public static readonly DeviceOperation DiagTestLabel = new("DiagTestLabel");
    public static readonly DeviceOperation UIView = new("UIView", typeof(RwxView));
    public static readonly DeviceOperation UISetView = new("UISetView");
    public static readonly DeviceOperation UIPopView = new("UIPopView");
    public static readonly DeviceOperation UIPushView = new("UIPushView");
    public static readonly DeviceOperation UILayoutList = new("UILayoutList", typeof(LayoutName[]));
    public static readonly DeviceOperation UIObjectList = new("UIObjectList", typeof(HierarchyEntry[]));
    public static readonly DeviceOperation UISupportedLanguages = new("UISupportedLanguages", typeof(LanguageDescription[]));
    public static readonly DeviceOperation UIEvent = new("UIEvent", typeof(RwxEvent));
    public static readonly DeviceOperation WiFiEnable = new("WiFiEnable");
    public static readonly DeviceOperation WiFiDisable = new("WiFiDisable");
    public static readonly DeviceOperation WiFiScan = new("WiFiScan", typeof(WiFiScanResult));
    public static readonly DeviceOperation WiFiStopScan = new("WiFiStopScan");
    public static readonly DeviceOperation WiFiStatus = new("WiFiStatus", typeof(WiFiStatus));
    public static readonly DeviceOperation WiFiProfile = new("WiFiProfile", typeof(WiFiNetwork));
    public static readonly DeviceOperation WiFiStorage = new("WiFiStorage", typeof(IEnumerable<WiFiNetwork>));
    public static readonly DeviceOperation WiFiConnect = new("WiFiConnect");
    public static readonly DeviceOperation WiFiDisconnect = new("WiFiDisconnect");
    public static readonly DeviceOperation WiFiForget = new("WiFiForget");
    public static readonly DeviceOperation WiFiParams = new("WiFiParams", typeof(BlobData));
    public static readonly DeviceOperation Installer = new("Installer", typeof(BlobData));
    public static readonly DeviceOperation Auth = new("Auth", typeof(BlobData));
    public static readonly DeviceOperation SessionReply = new("SessionReply");
    public static readonly DeviceOperation SessionError = new("SessionError");
    public static readonly DeviceOperation SessionClose = new("SessionClose");
    public static readonly DeviceOperation Subscription = new("Subscription", typeof(Subscription));
    public static readonly DeviceOperation GetSubscriptions = new("GetSubscriptions", typeof(SubscriptionArray));
    public static readonly DeviceOperation Trace = new("Trace", typeof(TraceReply));
    public static readonly DeviceOperation Identify = new("Identify", typeof(TransponderInfo), typeof(IdentifyTransponderOperationHandler));
    public static readonly DeviceOperation InitSnoop = new("InitSnoop");
    public static readonly DeviceOperation ReadSnoop = new("ReadSnoop", typeof(Report));

    /// <summary>
    /// Every operation above.
    /// </summary>
    public static IEnumerable<DeviceOperation> All { get; } = typeof(RwxOperation)
        .GetFields(BindingFlags.Public | BindingFlags.Static)
        .Select(x => (DeviceOperation)x.GetValue(null))
        .ToArray();
}
