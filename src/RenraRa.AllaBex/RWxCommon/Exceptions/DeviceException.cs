/*
 * An exception that carries a DeviceError, optionally with the command string sent and a batch
 * index. Fields a constructor does not take stay null or zero.
 */
using RenraRa.AllaBex.RwxDevice.Model;
using System;

namespace RenraRa.AllaBex.RWxCommon.Exceptions
{
    [Serializable]
    public class DeviceException : Exception
    {
        public readonly DeviceError error;
        public readonly string command_sent;
        public readonly int batch_index;

        public DeviceException(DeviceError error) : base()
        {
            this.error = error;
        }

        public DeviceException(DeviceError error, string command_sent) : base()
        {
            this.error = error;
            this.command_sent = command_sent;
        }

        public DeviceException(DeviceError error, string command_sent, int batch_index) : base()
        {
            this.error = error;
            this.command_sent = command_sent;
            this.batch_index = batch_index;
        }

        /// <summary>
        /// Every constructor calls base() with no text, so base.Message is the runtime's default
        /// text. The error is always appended, the command only when it is non-null, and
        /// batch_index never appears.
        /// </summary>
        public override string Message
        {
            get
            {
                return base.Message
                    + $", DeviceError = {error}"
                    + (command_sent != null ? ", Command = " + command_sent : "");
            }
        }
    }
}
