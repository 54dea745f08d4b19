// Stand-in: the TTK3 kit's C# API, in place of the kits and their driver. Two kits, each with an
// I2C interface on a simulated bus of its own.
using System;
using Stubs;

namespace TTK3_CsApi
{
    public static class I2CInterfaceControl
    {
        private static I2CInterface[] kits = { new I2CInterface("TTK3-SIM-1"), new I2CInterface("TTK3-SIM-2") };

        /// <summary>
        /// A null or empty id gives the first kit; an unknown id gives null.
        /// </summary>
        public static I2CInterface GetI2cInterface(string id)
        {
            if (String.IsNullOrEmpty(id))
            {
                return kits[0];
            }
            return Array.Find(kits, kit => kit.Id == id);
        }

        public static void CloseInterface(I2CInterface i2cInterface)
        {
            i2cInterface.Close();
        }
    }

    /// <summary>
    /// A kit's I2C master. Frames are those of the library's adapters; a transfer that is not
    /// acknowledged throws.
    /// </summary>
    public class I2CInterface
    {
        private SimulatedI2CBus bus = new SimulatedI2CBus();
        private bool isOpen;
        private bool doStop = true;

        public I2CInterface(string id)
        {
            Id = id;
        }

        internal string Id { get; private set; }

        /// <summary>
        /// The kit's bus, so that a caller can place a device on it.
        /// </summary>
        public SimulatedI2CBus Bus
        {
            get { return bus; }
        }

        public void Open()
        {
            isOpen = true;
        }

        public void Close()
        {
            isOpen = false;
        }

        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
        }

        #region Write
        public void Write(byte deviceAddress, byte[] wtData)
        {
            if (!isOpen || !bus.Write(deviceAddress, wtData))
            {
                throw new Exception(String.Format("TTK3 {0}: write to 0x{1:x2} failed", Id, deviceAddress));
            }
        }

        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] data = new byte[size];
            Buffer.BlockCopy(wtData, 0, data, 0, size);
            Write(deviceAddress, data);
        }

        public void Write(byte deviceAddress, byte offset)
        {
            Write(deviceAddress, new byte[] { offset });
        }

        public void Write(byte deviceAddress, byte offset, byte data)
        {
            Write(deviceAddress, new byte[] { offset, data });
        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            byte[] frame = new byte[data.Length + 1];
            frame[0] = offset;
            Buffer.BlockCopy(data, 0, frame, 1, data.Length);
            Write(deviceAddress, frame);
        }

        public void Write(byte deviceAddress, byte offset, uint data)
        {
            Write(deviceAddress, offset, BitConverter.GetBytes(data));
        }
        #endregion

        #region Read
        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            byte[] read = isOpen ? bus.Read(deviceAddress, size) : null;
            if (read == null)
            {
                throw new Exception(String.Format("TTK3 {0}: read from 0x{1:x2} failed", Id, deviceAddress));
            }
            return read;
        }

        public byte ReadByte(byte deviceAddress)
        {
            return ReadBuffer(deviceAddress, 1)[0];
        }

        /// <summary>
        /// Fewer than 4 bytes fill the low end.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, int size)
        {
            byte[] data = new byte[4];
            Buffer.BlockCopy(ReadBuffer(deviceAddress, size), 0, data, 0, size);
            return BitConverter.ToUInt32(data, 0);
        }

        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            Write(deviceAddress, offset);
            uint data = ReadUInt32(deviceAddress, 4);
            Write(deviceAddress, offset, (data & andMask) | orMask);
        }
        #endregion
    }
}
