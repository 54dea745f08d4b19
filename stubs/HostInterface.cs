// Stand-in: the host interface service (register access through a debug probe) and its probe
// discovery. Not the real service: discovery reads the I2C_PROBE_TYPE environment variable.
using System;

namespace Intel.GALDETRO.Services.HostInterface
{
    /// <summary>
    /// Register access through the host link; addresses are absolute.
    /// </summary>
    public interface IHostInterface
    {
        void HTwriteUint(UInt64 address, uint data);

        uint HTreadUint(UInt64 address);

        byte HTreadByte(UInt64 address);

        void HTwriteBuffer(UInt64 address, byte[] data);

        byte[] HTreadBuffer(UInt64 address, int size);
    }

    public enum HostInterfaceType
    {
        None,
        XDP,
        IPC
    }

    public class HInterfaceFactory
    {
        /// <summary>
        /// The probe named by I2C_PROBE_TYPE (XDP or IPC), or None when it is unset or names
        /// neither.
        /// </summary>
        public static HostInterfaceType AutoProbeTypeDiscover()
        {
            HostInterfaceType type;
            if (Enum.TryParse(Environment.GetEnvironmentVariable("I2C_PROBE_TYPE"), true, out type))
            {
                return type;
            }
            return HostInterfaceType.None;
        }
    }
}
