/*
 * Adapts an I2C interface from TTK3_CsApi to this program's I2CInterface, forwarding most calls to
 * it. Open fetches the interface for deviceId and opens it. Each bus method then checks that field
 * and throws a message naming the call when it is null. Register reads here are split into a write
 * of the offset or command bytes followed by a separate read. Multi-field writes are packed into
 * one buffer before being forwarded. Clock control, locking and the offset-write delay are not
 * carried out: SetClock throws, GetClock returns -1, Lock and Unlock do nothing, and the delay is
 * only stored.
 */
using System;
using System.Text;
using TTK3_CsApi;

namespace Intel.GALDETRO.Services.I2C
{
    public class Ttk3Device : I2CInterface
    {

        #region private fields
        /// <summary>
        /// Set by Open. It stays null before Open, and also when no interface is returned for
        /// deviceId, and in both cases every bus call throws.
        /// </summary>
        TTK3_CsApi.I2CInterface i2cInterface;
        /// <summary>
        /// Stored by _SetDelayAfterOffsetWrite and not read anywhere else in this class.
        /// </summary>
        int delay;
        private string deviceId;
        #endregion

        #region public methods
        /// <summary>
        /// Constructor
        /// </summary>
        public Ttk3Device()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="deviceId"></param>
        public Ttk3Device(string deviceId)
        {
            this.deviceId = deviceId;
        }

        /// <summary>
        /// Does nothing when Open never obtained an interface. The field is not cleared, so later
        /// calls pass the null check and reach the closed interface.
        /// </summary>
        public void Close()
        {
            if (i2cInterface != null)
            {
                I2CInterfaceControl.CloseInterface(i2cInterface);
            }
        }

        /// <summary>
        /// If no interface is found for deviceId, the field stays null and nothing is opened. The
        /// failure only shows on the next bus call.
        /// </summary>
        public void Open()
        {
            i2cInterface = I2CInterfaceControl.GetI2cInterface(deviceId);
            if (i2cInterface != null)
            {
                i2cInterface.Open();
            }

        }


        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            if (i2cInterface != null)
            {
                return i2cInterface.ReadBuffer(deviceAddress, size);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadBuffer' in TTK3 I2C 'Ttk3Device'");
            }
        }

        /// <summary>
        /// The offset write and the read are two separate calls on the interface. Whether a stop
        /// falls between them is up to the TTK3 interface.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, offset);
                return i2cInterface.ReadBuffer(deviceAddress, size);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadBuffer' in TTK3 I2C 'Ttk3Device'");
            }

        }

        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            if (i2cInterface != null)
            {
                // An empty wtBuffer skips the write, leaving a plain read of size bytes.
                if (wtBuffer.Length > 0)
                {
                    i2cInterface.Write(deviceAddress, wtBuffer);
                }
                return i2cInterface.ReadBuffer(deviceAddress, size);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadBuffer' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public byte ReadByte(byte deviceAddress)
        {
            if (i2cInterface != null)
            {
                return i2cInterface.ReadByte(deviceAddress);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadByte' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            if (i2cInterface != null)
            {
                i2cInterface.ReadModifyWriteUInt32(deviceAddress, offset, andMask, orMask);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadModifyWriteUInt32' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public uint ReadUInt32(byte deviceAddress, int size)
        {
            if (i2cInterface != null)
            {
                return i2cInterface.ReadUInt32(deviceAddress, size);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'ReadUInt32' in TTK3 I2C 'Ttk3Device'");
            }
        }

        /// <summary>
        /// ToUInt32 needs at least four bytes back, and any bytes past the fourth are ignored.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] arr = ReadBuffer(deviceAddress, size, wtBuffer);
            return BitConverter.ToUInt32(arr, 0);
        }

        public uint ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            byte[] arr = ReadBuffer(deviceAddress, offset, size);
            return BitConverter.ToUInt32(arr, 0);
        }

        /// <summary>
        /// Command then offset are sent as a two-byte write before the read of size bytes.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            byte[] arr = new byte[2];
            arr[0] = command;
            arr[1] = offset;
            arr = ReadBuffer(deviceAddress, size, arr);
            return BitConverter.ToUInt32(arr, 0);
        }

        public void SendStop(bool doStop)
        {
            if (i2cInterface != null)
            {
                i2cInterface.SendStop(doStop);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'SendStop' in TTK3 I2C 'Ttk3Device'");
            }

        }

        /// <summary>
        /// Returns -1 because this class keeps no clock rate.
        /// </summary>
        public int GetClock()
        {
            return -1;
        }

        /// <summary>
        /// Does nothing, because this class keeps no lock of its own.
        /// </summary>
        public void Lock()
        {
        }


        public void SetClock(int inKhz)
        {
            throw new NotSupportedException();
        }

        public void Unlock()
        {
        }

        public void Write(byte deviceAddress, byte[] wtData)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, wtData);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void Write(byte deviceAddress, byte offset)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, offset);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void Write(byte deviceAddress, byte offset, uint data)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, offset, data);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, wtData, size);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void Write(byte deviceAddress, byte offset, byte data)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, offset, data);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, offset, data);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        /// <summary>
        /// The six-byte frame is the command, the offset, then the four bytes of data in
        /// BitConverter machine order.
        /// </summary>
        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] arr = new byte[6];
            if (i2cInterface != null)
            {
                arr[0] = command;
                arr[1] = offset;
                Buffer.BlockCopy(BitConverter.GetBytes(data), 0, arr, 2, 4);
                i2cInterface.Write(deviceAddress, arr);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        /// <summary>
        /// The buffer holds the offset followed by the first size bytes of data, sent as one write.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            byte[] arr = new byte[size + 1];

            if (i2cInterface != null)
            {
                arr[0] = offset;
                Buffer.BlockCopy(data, 0, arr, 1, size);
                i2cInterface.Write(deviceAddress, arr);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }

        }
        /// <summary>
        /// Uses the same interface Write(byte, byte) overload as the offset-only Write, so a single
        /// data byte and an offset byte are sent the same way.
        /// </summary>
        public void WriteByte(byte deviceAddress, byte data)
        {
            if (i2cInterface != null)
            {
                i2cInterface.Write(deviceAddress, data);
            }
            else
            {
                throw new Exception("Call 'Open' function prior to 'Write' in TTK3 I2C 'Ttk3Device'");
            }
        }

        /// <summary>
        /// Only records the value. No read in this class waits for it.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            delay = timeInMilliSec;
        }
        #endregion
    }
}
