// Stand-in for an RW5 / SmartAerial+ device on its USB serial link. It speaks the device's framing (a 5-byte
// header: flags and id, 24-bit length, checksum; then a JSON message {Operation, Id, Payload} or an array of
// them) on a pseudo-terminal, keeps its own state (serial number, hardware, environment, settings, known and
// visible networks) and answers from it. Power commands make it leave the link; the DFU ones raise RebootToDfu.
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;
using RenraRa.AllaBex.Common.Extensions;
using RenraRa.AllaBex.RwxDevice.Model;
using RenraRa.AllaBex.RwxDevice.Model.Wifi;
using RenraRa.AllaBex.RWxCommon.Extensions;
using RenraRa.AllaBex.RWxCommon.Numerals;

namespace RenraRa.AllaBex.Stubs
{
    public sealed class RwxDeviceStandIn : IDisposable
    {
        /// <summary>A network in the device's reach; Authentication is "open", "passphrase" or "enterprise".</summary>
        public sealed record Network(string Ssid, string Authentication, string Passphrase = null);

        private PseudoTerminal terminal;
        private Thread reader;
        private volatile bool running;
        private bool disposed;
        private MemoryStream wifiParams = new();
        private bool connectFailed;
        private bool rebootingToDfu;
        private int frameId;

        public RwxDeviceStandIn(HardwareType hardware, string environment = "production")
        {
            var digits = NumeralEncoder.CustomBase32.Digits;
            SerialNumber = digits[(int)hardware] + new string(Enumerable.Range(0, 25).Select(_ => digits[Random.Shared.Next(digits.Length)]).ToArray());
            Hardware = hardware;
            Environment = environment;
            Boot();
        }

        /// <summary>Raised when the device is told to reboot into DFU, after it has left the serial link.</summary>
        public event Action<RwxDeviceStandIn> RebootToDfu;

        /// <summary>Raised when the device has booted again onto a serial link (at PortName).</summary>
        public event Action<RwxDeviceStandIn> Booted;

        public string PortName => terminal.PortName;
        public string SerialNumber { get; }
        public HardwareType Hardware { get; }
        public string Environment { get; }
        public bool Registered { get; private set; }
        public int WiFiSettingsPincode { get; private set; }
        public List<Network> Networks { get; } = new();
        public HashSet<string> KnownNetworks { get; } = new();
        public string ConnectedSsid { get; private set; }

        /// <summary>Leaves the serial link, as when the device is unplugged.</summary>
        public void Dispose()
        {
            disposed = true;
            running = false;
            reader.Join();
        }

        /// <summary>Boots the application: the device shows up on a new serial link.</summary>
        internal void Boot()
        {
            if (disposed)
            {
                return;
            }

            terminal = new PseudoTerminal("ttyRWx" + SerialNumber);
            running = true;
            rebootingToDfu = false;
            reader = new Thread(Run) { IsBackground = true, Name = "RWx stand-in " + SerialNumber };
            reader.Start();
            Booted?.Invoke(this);
        }

        private void Run()
        {
            var received = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                while (running)
                {
                    received.AddRange(buffer.Take(terminal.Read(buffer, 100)));
                    while (running && received.Count >= 5)
                    {
                        if ((byte)received.Take(5).Sum(b => b) != 0)
                        {
                            received.RemoveAt(0); // not a header: move on by one byte
                            continue;
                        }

                        int length = received[1] << 16 | received[2] << 8 | received[3];
                        if (received.Count < 5 + length)
                        {
                            break;
                        }

                        var json = Encoding.UTF8.GetString(received.GetRange(5, length).ToArray());
                        received.RemoveRange(0, 5 + length);
                        Receive(JToken.Parse(json));
                    }
                }
            }
            catch (IOException)
            {
                // the link broke
            }
            finally
            {
                terminal.Dispose();
            }

            if (rebootingToDfu)
            {
                RebootToDfu?.Invoke(this);
            }
        }

        private void Receive(JToken request)
        {
            if (request is JArray batch)
            {
                Send(new JArray(batch.Select(m => Answer((JObject)m)).Where(m => m != null)), 0);
                return;
            }

            var reply = Answer((JObject)request);
            if (reply != null)
            {
                Send(reply, reply.ContainsKey("Code") ? 0x40 : 0);
            }

            if ((string)request["Operation"] == "WiFiConnect")
            {
                Send(new JObject { ["Operation"] = "WiFiStatus", ["Payload"] = JToken.FromObject(WiFiStatus()) }, 0x80);
                Send(new JObject { ["Operation"] = "WiFiScan", ["Payload"] = JToken.FromObject(Scan()) }, 0x80);
            }
        }

        private JObject Answer(JObject request)
        {
            var operation = (string)request["Operation"];
            var payload = request["Payload"] as JObject;
            var reply = new JObject { ["Operation"] = operation };
            if (request["Id"] != null)
            {
                reply["Id"] = request["Id"];
            }

            try
            {
                object result = operation switch
                {
                    "DeviceStatus" => Status(),
                    "Settings" => Settings(payload),
                    "WiFiStatus" => WiFiStatus(),
                    "WiFiScan" => Scan(),
                    "WiFiConnect" => Connect((string)payload["Ssid"], (string)payload["Password"]),
                    "WiFiParams" => StoreWiFiParams(payload),
                    "Power" => Power((PowerCode)(int)payload["Code"]),
                    _ => throw new Fault(DeviceError.UnknownCommand),
                };

                if (result == null)
                {
                    return null;
                }
                reply["Payload"] = JToken.FromObject(result);
            }
            catch (Fault fault)
            {
                reply["Code"] = (int)fault.Error;
                reply["Severity"] = 1;
            }

            return reply;
        }

        internal DeviceStatus Status() => new()
        {
            HardwareInfo = new DeviceHardwareInfo { DeviceId = SerialNumber.RWxDeviceId(), SerialNumber = SerialNumber, Hardware = Hardware },
            SoftwareInfo = new DeviceSoftwareInfo { ApplicationType = "Application", ApplicationVersion = "1.0.0", Environment = Environment },
        };

        private DeviceSettings Settings(JObject change)
        {
            switch ((string)change?["op"])
            {
                case null:
                    break;
                case "Registered":
                    Registered = (bool)change["enable"];
                    break;
                case "WiFiSettingsPincode" when (int)change["pincode"] is >= 0 and <= 999999:
                    WiFiSettingsPincode = (int)change["pincode"];
                    break;
                case "WiFiSettingsPincode":
                    throw new Fault(DeviceError.InvalidParameter);
                default:
                    throw new Fault(DeviceError.UnknownCommand);
            }

            return new DeviceSettings { Registered = Registered, WiFiSettingsPincode = WiFiSettingsPincode };
        }

        private WiFiNetwork Describe(Network network) => new()
        {
            Ssid = network.Ssid,
            Authentication = network.Authentication,
            IsKnown = KnownNetworks.Contains(network.Ssid),
        };

        private WiFiStatus WiFiStatus() => new()
        {
            State = ConnectedSsid != null ? WiFiConnectionState.Connected
                : connectFailed ? WiFiConnectionState.Failed : WiFiConnectionState.Disconnected,
            Profile = Networks.Where(n => n.Ssid == ConnectedSsid).Select(Describe).FirstOrDefault(),
        };

        private WiFiScanResult Scan() => new() { Networks = Networks.Select(Describe).ToArray() };

        private object Connect(string ssid, string password)
        {
            var network = Networks.FirstOrDefault(n => n.Ssid == ssid);
            connectFailed = network == null || network.Authentication != "open"
                && (password == null ? !KnownNetworks.Contains(ssid) : network.Passphrase != password);
            ConnectedSsid = connectFailed ? null : ssid;
            if (!connectFailed)
            {
                KnownNetworks.Add(ssid);
            }

            return null; // the outcome comes as a device-initiated status
        }

        /// <summary>"reset" starts a chunked transfer; "store" adds a block.</summary>
        private object StoreWiFiParams(JObject request)
        {
            var data = request["data"]?.ToObject<byte[]>() ?? Array.Empty<byte>();
            int? blocks = (int?)request["blocks"], position = (int?)request["pos"];

            switch ((string)request["op"])
            {
                case "reset":
                    wifiParams = new MemoryStream();
                    wifiParams.Write(data);
                    break;
                case "store":
                    if (blocks == null)
                    {
                        wifiParams = new MemoryStream();
                    }
                    wifiParams.Write(data);
                    if (blocks == null || position == blocks - 1)
                    {
                        StoreEnterpriseAuth(wifiParams.ToArray());
                    }
                    break;
                default:
                    throw new Fault(DeviceError.UnknownCommand);
            }

            return new { };
        }

        private void StoreEnterpriseAuth(byte[] bytes)
        {
            if (bytes.Length != Marshal.SizeOf<WPAEnterpriseAuth>() || !SHA256.HashData(bytes.AsSpan(0, bytes.Length - 32)).SequenceEqual(bytes[^32..]))
            {
                throw new Fault(DeviceError.InvalidParameter);
            }

            var auth = bytes.ToStruct<WPAEnterpriseAuth>(StructExtensionMethods.Endianness.Little);
            KnownNetworks.Add(Encoding.UTF8.GetString(auth.SSID).TrimEnd('\0'));
        }

        private object Power(PowerCode code)
        {
            running = false;
            rebootingToDfu = code is PowerCode.FotaStartBoot or PowerCode.FotaStartExtended;
            return null;
        }

        private void Send(JToken message, int flags)
        {
            var payload = Encoding.UTF8.GetBytes(message.ToString(Newtonsoft.Json.Formatting.None));
            var header = new byte[] { (byte)(flags | (Interlocked.Increment(ref frameId) & 0x3F)), (byte)(payload.Length >> 16), (byte)(payload.Length >> 8), (byte)payload.Length, 0 };
            header[4] = (byte)-(header[0] + header[1] + header[2] + header[3]);
            terminal.Write(header.Concat(payload).ToArray());
        }

        private sealed class Fault : Exception
        {
            public Fault(DeviceError error) => Error = error;
            public DeviceError Error { get; }
        }
    }
}
