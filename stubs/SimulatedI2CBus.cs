// Stand-in: a simulated I2C bus, with its EEPROM memories and the SMBus block bridge, in place of
// the wires, memories and bridges of the real hardware. Every adapter stand-in masters one.
using System;
using System.Collections.Generic;

namespace Stubs
{
    /// <summary>
    /// A device that answers on a simulated bus. Write and Read each stand for one addressed
    /// transfer, from the start to the stop or repeated start.
    /// </summary>
    public interface IBusDevice
    {
        void Write(byte[] data);

        byte[] Read(int count);
    }

    /// <summary>
    /// One I2C bus. Addresses are 8-bit; bit 0 (read) is ignored when a device is looked up.
    /// </summary>
    public class SimulatedI2CBus
    {
        #region Fields
        private Dictionary<byte, IBusDevice> devices = new Dictionary<byte, IBusDevice>();
        #endregion

        #region Constructors
        public SimulatedI2CBus()
        {
            for (int address = 0xA0; address <= 0xAE; address += 2)
            {
                devices[(byte)address] = new Eeprom();
            }
            devices[0xF0] = new SmbusBlockBridge(this);
        }
        #endregion

        #region Public Methods
        public void Attach(byte address, IBusDevice device)
        {
            devices[(byte)(address & 0xFE)] = device;
        }

        public bool Acknowledges(byte address)
        {
            return devices.ContainsKey((byte)(address & 0xFE));
        }

        /// <summary>
        /// Returns false when no device acknowledges the address.
        /// </summary>
        public bool Write(byte address, byte[] data)
        {
            if (!Acknowledges(address))
            {
                return false;
            }
            devices[(byte)(address & 0xFE)].Write(data ?? new byte[0]);
            return true;
        }

        /// <summary>
        /// Returns null when no device acknowledges the address.
        /// </summary>
        public byte[] Read(byte address, int count)
        {
            return Acknowledges(address) ? devices[(byte)(address & 0xFE)].Read(count) : null;
        }
        #endregion
    }

    /// <summary>
    /// A 256-byte memory: the first byte of a write sets the pointer, the rest are stored from
    /// there; a read returns bytes from the pointer on. The pointer wraps at 256.
    /// </summary>
    public class Eeprom : IBusDevice
    {
        private byte[] memory = new byte[256];
        private byte pointer;

        public void Write(byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }
            pointer = data[0];
            for (int i = 1; i < data.Length; i++)
            {
                memory[pointer++] = data[i];
            }
        }

        public byte[] Read(int count)
        {
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                result[i] = memory[pointer++];
            }
            return result;
        }
    }

    /// <summary>
    /// SMBus block bridge: [target, size, offset, data] writes [offset, data] to target;
    /// [target | 1, n, offset] arms a read, and the next read of k bytes returns k - 1 and then
    /// k - 1 bytes read from target at offset.
    /// </summary>
    public class SmbusBlockBridge : IBusDevice
    {
        private SimulatedI2CBus bus;
        private byte target;
        private byte offset;
        private bool armed;

        public SmbusBlockBridge(SimulatedI2CBus bus)
        {
            this.bus = bus;
        }

        public void Write(byte[] data)
        {
            if (data.Length < 3)
            {
                return;
            }
            if ((data[0] & 1) == 0)
            {
                byte[] forward = new byte[1 + data[1]];
                forward[0] = data[2];
                Buffer.BlockCopy(data, 3, forward, 1, Math.Min(data[1], data.Length - 3));
                bus.Write(data[0], forward);
            }
            else
            {
                target = data[0];
                offset = data[2];
                armed = true;
            }
        }

        public byte[] Read(int count)
        {
            byte[] result = new byte[count];
            if (!armed || count == 0)
            {
                return result;
            }
            armed = false;
            result[0] = (byte)(count - 1);
            byte[] read = bus.Write(target, new byte[] { offset }) ? bus.Read(target, count - 1) : null;
            if (read != null)
            {
                Buffer.BlockCopy(read, 0, result, 1, read.Length);
            }
            return result;
        }
    }
}
