// Stand-in: the ThumbKing hardware device manager and its FTDI device, in place of the real
// manager, its server and the cable. One device, whose port 1 is an I2C port on a simulated bus.
using System;
using Intel.GALDETRO.Wrappers.FtdiWrapper;

namespace Intel.GALDETRO.Hardware.HardwareDeviceManager
{
    public enum DeviceType
    {
        FTDI
    }

    public delegate void ServerUpDown();

    public interface IServerStatusUpdate
    {
        event ServerUpDown ServerDownEvent;

        event ServerUpDown ServerUpEvent;
    }

    public interface IHardwareDeviceManager : IServerStatusUpdate
    {
        HardwareDevice GetDevice();
    }

    /// <summary>
    /// The cable's ports: port 0 is a plain port, port 1 the I2C port.
    /// </summary>
    public class HardwareDevice
    {
        public FtdiPort[] FtdiPorts = { new FtdiPort(), new FtdiPortI2C() };
    }

    public class HardwareDeviceManager : IHardwareDeviceManager
    {
        private HardwareDevice device = new HardwareDevice();

        public event ServerUpDown ServerDownEvent;

        public event ServerUpDown ServerUpEvent;

        public HardwareDevice GetDevice()
        {
            return device;
        }

        /// <summary>
        /// Raises ServerDownEvent, as the manager does when its server goes down.
        /// </summary>
        public void ReportServerDown()
        {
            if (ServerDownEvent != null)
                ServerDownEvent();
        }

        /// <summary>
        /// Raises ServerUpEvent, as the manager does when its server comes back.
        /// </summary>
        public void ReportServerUp()
        {
            if (ServerUpEvent != null)
                ServerUpEvent();
        }
    }

    public static class HardwareDeviceManagerInterfaceControl
    {
        private const string DeviceId = "TK-SIM-0001";
        private static HardwareDeviceManager manager = new HardwareDeviceManager();

        /// <summary>
        /// A null id gives the one device; an id that no device has throws.
        /// </summary>
        public static IHardwareDeviceManager GetDevice(DeviceType type, string deviceId)
        {
            if (deviceId != null && deviceId != DeviceId)
            {
                throw new Exception(String.Format("No {0} device with id '{1}'", type, deviceId));
            }
            return manager;
        }

        public static void CloseDeviceIntrerface(IHardwareDeviceManager device, string deviceId)
        {
        }
    }
}
