// Stand-in for the USB serial port (CDC ACM) that an RWx device shows on the PC: a Linux pseudo-terminal.
// The device side keeps the master end; the product opens the slave end (/dev/pts/N) with System.IO.Ports, through
// a link named for the device, as a USB serial port's name stays with its device (a freed pts number goes to the next).
// A pseudo-terminal has no modem-control lines, so setting DTR/RTS fails there; a USB serial port accepts
// them. ModemLines makes System.IO.Ports' native library see the lines accepted on a pseudo-terminal, and a
// port already open busy for a second open, as a USB serial port is even for root (which TIOCEXCL lets through).
using System.Runtime.InteropServices;

namespace RenraRa.AllaBex.Stubs
{
    internal sealed class PseudoTerminal : IDisposable
    {
        private readonly int master;
        private readonly int slave;

        /// <param name="name">The port's name, a link in the temp folder.</param>
        public PseudoTerminal(string name)
        {
            ModemLines.Install();
            if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed: " + Marshal.GetLastPInvokeError());
            }

            var termios = new byte[256];
            tcgetattr(slave, termios);
            cfmakeraw(termios);
            tcsetattr(slave, 0, termios);
            PortName = Path.Combine(Path.GetTempPath(), name);
            File.Delete(PortName);
            File.CreateSymbolicLink(PortName, Marshal.PtrToStringAnsi(ptsname(master)));
        }

        public string PortName { get; }

        /// <summary>Reads what the PC sent; 0 when nothing came within the timeout.</summary>
        public int Read(byte[] buffer, int timeoutMilliseconds)
        {
            var fds = new PollFd { Fd = master, Events = 1 };
            if (poll(ref fds, 1, timeoutMilliseconds) <= 0)
            {
                return 0;
            }

            var count = (int)read(master, buffer, buffer.Length);
            return count < 0 ? throw new IOException("read failed: " + Marshal.GetLastPInvokeError()) : count;
        }

        public void Write(byte[] data)
        {
            for (int written = 0; written < data.Length;)
            {
                var count = (int)write(master, data[written..], data.Length - written);
                written += count < 0 ? throw new IOException("write failed: " + Marshal.GetLastPInvokeError()) : count;
            }
        }

        public void Dispose()
        {
            File.Delete(PortName);
            close(slave);
            close(master);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termios, IntPtr winsize);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc", SetLastError = true)] private static extern int poll(ref PollFd fds, nuint count, int timeout);
        [DllImport("libc", SetLastError = true)] private static extern nint read(int fd, byte[] buffer, nint count);
        [DllImport("libc", SetLastError = true)] private static extern nint write(int fd, byte[] buffer, nint count);
        [DllImport("libc")] private static extern int close(int fd);
    }

    /// <summary>
    /// Routes the ioctl calls of System.IO.Ports' native library through <see cref="Ioctl"/>, which accepts the
    /// modem-control requests (TIOCMGET..TIOCMSET) that a pseudo-terminal refuses, as a USB serial port does.
    /// It rewrites the library's import slot for ioctl, found through its ELF dynamic section.
    /// </summary>
    internal static class ModemLines
    {
        private const int EBUSY = 16, ENOTTY = 25, TIOCEXCL = 0x540C, TIOCMGET = 0x5415, TIOCMSET = 0x5418, TIOCM_DTR = 0x002, TIOCM_RTS = 0x004, TIOCM_DSR = 0x100;
        private const uint TIOCGEXCL = 0x80045440;
        private delegate int IoctlHandler(int fd, nuint request, IntPtr argument);
        private static readonly IoctlHandler Handler = Ioctl;
        private static readonly Lazy<bool> Installed = new(Hook);

        public static void Install() => _ = Installed.Value;

        private static int Ioctl(int fd, nuint request, IntPtr argument)
        {
            if (request == TIOCEXCL)
            {
                lock (Handler) // the check and the claim in one step, for two opens at once
                {
                    if (ioctl(fd, TIOCGEXCL, out int exclusive) == 0 && exclusive != 0)
                    {
                        Marshal.SetLastSystemError(EBUSY);
                        return -1;
                    }
                    return ioctl(fd, request, argument);
                }
            }

            int result = ioctl(fd, request, argument);
            int error = Marshal.GetLastPInvokeError();
            if (result < 0 && error == ENOTTY && request >= TIOCMGET && request <= TIOCMSET)
            {
                if (request == TIOCMGET)
                {
                    Marshal.WriteInt32(argument, TIOCM_DTR | TIOCM_RTS | TIOCM_DSR);
                }
                return 0;
            }

            Marshal.SetLastSystemError(error);
            return result;
        }

        private static bool Hook()
        {
            var library = NativeLibrary.Load("libSystem.IO.Ports.Native", typeof(System.IO.Ports.SerialPort).Assembly, null);
            dladdr(NativeLibrary.GetExport(library, "SystemIoPortsNative_TermiosSetSignal"), out var info);
            long image = info.BaseAddress;
            long Address(long value) => value < image ? image + value : value;

            // program headers -> PT_DYNAMIC -> symbol, string and relocation tables
            long headers = image + Marshal.ReadInt64((IntPtr)(image + 32));
            int headerSize = (ushort)Marshal.ReadInt16((IntPtr)(image + 54)), headerCount = (ushort)Marshal.ReadInt16((IntPtr)(image + 56));
            long dynamic = Enumerable.Range(0, headerCount).Select(i => headers + i * headerSize)
                .Where(h => Marshal.ReadInt32((IntPtr)h) == 2).Select(h => image + Marshal.ReadInt64((IntPtr)(h + 16))).Single();

            var tags = new Dictionary<long, long>();
            for (long entry = dynamic; Marshal.ReadInt64((IntPtr)entry) != 0; entry += 16)
            {
                tags[Marshal.ReadInt64((IntPtr)entry)] = Marshal.ReadInt64((IntPtr)(entry + 8));
            }

            long symbols = Address(tags[6]), strings = Address(tags[5]);
            var tables = new[] { (Tag: 7L, Size: 8L), (Tag: 23L, Size: 2L) }.Where(t => tags.ContainsKey(t.Tag))
                .Select(t => (Start: Address(tags[t.Tag]), Length: tags[t.Size]));

            foreach (var (start, length) in tables)
            {
                for (long relocation = start; relocation < start + length; relocation += 24)
                {
                    long symbol = (long)((ulong)Marshal.ReadInt64((IntPtr)(relocation + 8)) >> 32);
                    var name = Marshal.PtrToStringAnsi((IntPtr)(strings + (uint)Marshal.ReadInt32((IntPtr)(symbols + symbol * 24))));
                    if (symbol == 0 || name != "ioctl")
                    {
                        continue;
                    }

                    long slot = image + Marshal.ReadInt64((IntPtr)relocation);
                    mprotect((IntPtr)(slot & ~4095L), 4096, 3);
                    Marshal.WriteIntPtr((IntPtr)slot, Marshal.GetFunctionPointerForDelegate(Handler));
                }
            }

            return true;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct DlInfo
        {
            public IntPtr FileName;
            public long BaseAddress;
            public IntPtr SymbolName;
            public IntPtr SymbolAddress;
        }

        [DllImport("libc", SetLastError = true)] private static extern int ioctl(int fd, nuint request, IntPtr argument);
        [DllImport("libc")] private static extern int ioctl(int fd, nuint request, out int value);
        [DllImport("libc")] private static extern int dladdr(IntPtr address, out DlInfo info);
        [DllImport("libc")] private static extern int mprotect(IntPtr address, nuint length, int protection);
    }
}
