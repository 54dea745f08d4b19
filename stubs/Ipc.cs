// Stand-in: the IPC debug service and its connection, in place of the real service. One target
// domain with two I2C buses, each a simulated bus; operations run when they are queued.
using System;
using System.Collections.Generic;
using Intel.Ipc.Interop;
using Stubs;

namespace Intel.Ipc.Interop
{
    public enum IPC_ConnectStatus
    {
        IPC_ConnectStatus_Disconnected,
        IPC_ConnectStatus_Connected
    }
}

namespace Intel.Ipc
{
    public enum DeviceTypes
    {
        I2C
    }

    public static class IpcConnection
    {
        private static bool connected;
        private static DeviceService deviceService = new DeviceService();
        private static I2cAccessService i2cAccessService = new I2cAccessService();
        private static OperationReceiptService operationReceiptService = new OperationReceiptService();

        public static IPC_ConnectStatus IPC_GetConnectionStatus(ref uint clientId)
        {
            clientId = connected ? 1u : 0u;
            return connected ? IPC_ConnectStatus.IPC_ConnectStatus_Connected : IPC_ConnectStatus.IPC_ConnectStatus_Disconnected;
        }

        public static void Connect(string ipcApiHost)
        {
            // The host argument is ignored in this stub and only a flag is set, unlike the IPC
            // API, which connects to the service at that host.
            connected = true;
        }

        public static void IPC_Disconnect()
        {
            connected = false;
        }

        public static DeviceService DeviceService
        {
            get { return deviceService; }
        }

        public static I2cAccessService I2cAccessService
        {
            get { return i2cAccessService; }
        }

        public static OperationReceiptService OperationReceiptService
        {
            get { return operationReceiptService; }
        }

        internal static void CheckConnected()
        {
            if (!connected)
            {
                throw new InvalidOperationException("IPC: not connected, call Connect first");
            }
        }
    }

    public class DeviceService
    {
        internal const uint TargetDomainId = 0x10;
        internal static readonly uint[] I2cBusIds = { 0x20, 0x21 };

        public uint[] GetTargetDomainDeviceIds()
        {
            IpcConnection.CheckConnected();
            return new uint[] { TargetDomainId };
        }

        public uint[] GetDeviceIdsOfTypes(uint deviceId, DeviceTypes[] deviceTypes)
        {
            IpcConnection.CheckConnected();
            bool wantsI2c = deviceId == TargetDomainId && Array.IndexOf(deviceTypes, DeviceTypes.I2C) >= 0;
            return wantsI2c ? (uint[])I2cBusIds.Clone() : new uint[0];
        }
    }

    public class I2cAccessService
    {
        private static SimulatedI2CBus[] buses = { new SimulatedI2CBus(), new SimulatedI2CBus() };

        /// <summary>
        /// The bus behind an I2C bus id, so that a caller can place a device on it.
        /// </summary>
        public static SimulatedI2CBus GetBus(uint deviceId)
        {
            int index = Array.IndexOf(DeviceService.I2cBusIds, deviceId);
            if (index < 0)
            {
                throw new ArgumentException(String.Format("IPC: no I2C bus with id 0x{0:x}", deviceId));
            }
            return buses[index];
        }

        public ulong Lock(uint deviceId)
        {
            ConnectedBus(deviceId);
            return IpcConnection.OperationReceiptService.Add(new byte[0]);
        }

        public ulong Unlock(uint deviceId)
        {
            ConnectedBus(deviceId);
            return IpcConnection.OperationReceiptService.Add(new byte[0]);
        }

        public ulong I2cRawWrite(uint deviceId, byte address, byte[] data, int length, uint options)
        {
            SimulatedI2CBus bus = ConnectedBus(deviceId);
            byte[] sent = new byte[length];
            Buffer.BlockCopy(data, 0, sent, 0, length);
            return IpcConnection.OperationReceiptService.Add(new byte[] { (byte)(bus.Write(address, sent) ? 1 : 0) });
        }

        /// <summary>
        /// The value is one status byte, 1 when acknowledged and 0 when not, then the bytes read.
        /// </summary>
        public ulong I2cRawRead(uint deviceId, byte address, int size, uint options)
        {
            byte[] read = ConnectedBus(deviceId).Read(address, size);
            byte[] value = new byte[read == null ? 1 : size + 1];
            if (read != null)
            {
                value[0] = 1;
                Buffer.BlockCopy(read, 0, value, 1, size);
            }
            return IpcConnection.OperationReceiptService.Add(value);
        }

        private SimulatedI2CBus ConnectedBus(uint deviceId)
        {
            IpcConnection.CheckConnected();
            return GetBus(deviceId);
        }
    }

    public class OperationReceiptService
    {
        private ulong lastId;
        private Dictionary<ulong, byte[]> values = new Dictionary<ulong, byte[]>();

        /// <summary>
        /// Operations run when they are queued, so there is nothing left to run.
        /// </summary>
        public void Flush(ulong operationId)
        {
            GetValueAsRawBytes(operationId);
        }

        public void Destroy(ulong operationId)
        {
            IpcConnection.CheckConnected();
            values.Remove(operationId);
        }

        public byte[] GetValueAsRawBytes(ulong operationId)
        {
            IpcConnection.CheckConnected();
            byte[] value;
            if (!values.TryGetValue(operationId, out value))
            {
                throw new ArgumentException(String.Format("IPC: no operation {0}", operationId));
            }
            return value;
        }

        internal ulong Add(byte[] value)
        {
            values[++lastId] = value;
            return lastId;
        }
    }
}
