/*
 * Implements I2CInterface over the XDP/ITP debug wrapper, whose single I2C call on ITP2commands
 * takes a stop flag, a read length and a write buffer. Open creates and initializes that wrapper,
 * and every transfer goes through it, so Open must run before any read or write. Writes pass a
 * read length of 0 with the bytes to send, while reads pass the byte count with an optional write
 * buffer. The doStop flag set by SendStop is passed on every call. Lock, Unlock, Close and the
 * delay setting do nothing.
 */
using System;
using Intel.GALDETRO.Wrappers.XDPWrapper;

namespace Intel.GALDETRO.Services.I2C
{

    public class ItpDevice : I2CInterface
    {
        /// <summary>
        /// Created in Open and null until then.
        /// </summary>
        private ITP2commands itp2Wrapper;
        /// <summary>
        /// Defaults to true and is passed unchanged to every wrapper call.
        /// </summary>
        private bool doStop = true;

        public ItpDevice()
        {
        }

        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
        }

        /// <summary>
        /// Accepted but ignored, so no delay is added after an offset write.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
        }

        public void Open()
        {
            itp2Wrapper = new ITP2commands();
            itp2Wrapper.InitializeI2C();
        }

        public void Close()
        {
        }

        public void SetClock(int inKhz)
        {
            throw new NotImplementedException();
        }

        public int GetClock()
        {
            throw new NotImplementedException();
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            // Prefixes the offset to the first size bytes of data before sending.
            byte[] wtData = new byte[size+1];
            wtData[0] = offset;
            Buffer.BlockCopy(data, 0, wtData, 1, size);

            try
            {
                Write(deviceAddress, wtData);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            byte[] wtData = new byte[data.Length + 1];
            wtData[0] = offset;
            Buffer.BlockCopy(data, 0, wtData, 1, data.Length);
            try
            {
                Write(deviceAddress, wtData);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes unit to device
        /// </summary>
        /// <param name="deviceAddress">device address</param>
        /// <param name="offset">offset to registers</param>
        /// <param name="data">data to write</param>
        public void Write(byte deviceAddress, byte offset, uint data)
        {
            // Data bytes follow the offset in host byte order from BitConverter.
            byte[] wtData = new byte[5];
            wtData[0] = offset;
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, wtData, 1, 4);

            try
            {
                Write(deviceAddress, wtData);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte offset, byte data)
        {
            try
            {
                Write(deviceAddress, new byte[]{offset,data});
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte offset)
        {
            try
            {
                Write(deviceAddress, new byte[] { offset});
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte[] wtData)
        {
            // Every other write ends here. It passes a read length of 0, and the wrapper's return
            // value is ignored.
            itp2Wrapper.I2C(deviceAddress, doStop, 0, wtData);
        }

        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] temp = new byte[size];
            Buffer.BlockCopy(wtData, 0, temp, 0, size);

            try
            {
                Write(deviceAddress, temp);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] wtData = new byte[6];
            wtData[0] = command;
            wtData[1] = offset;
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, wtData, 2, 4);
            try
            {
                Write(deviceAddress, wtData);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void WriteByte(byte deviceAddress, byte data)
        {
            try
            {
                Write(deviceAddress, new byte[] {data});
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            byte[] wtData = new byte[1];
            wtData[0] = offset;
            // The offset write and the size-byte read are issued in one wrapper call.
            return itp2Wrapper.I2C(deviceAddress, doStop, size, wtData);
        }

        public uint ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            // The zero-filled four-byte buffer lets a shorter read still convert. A 2-byte result
            // {0x34,0x12} yields 0x00001234 on a little-endian host.
            byte[] data = new byte[] { 0, 0, 0, 0 };
            byte[] wtData = new byte[1];
            wtData[0] = offset;
            byte[] result = itp2Wrapper.I2C(deviceAddress, doStop, size, wtData);
            Buffer.BlockCopy(result, 0, data, 0, result.Length);
            return BitConverter.ToUInt32(data, 0);
        }

        public uint ReadUInt32(byte deviceAddress, int size)
        {
            byte[] data = new byte[] { 0, 0, 0, 0 };
            // The write buffer is null, so nothing precedes the read in this call.
            byte[] result = itp2Wrapper.I2C(deviceAddress, doStop, size, null);
            Buffer.BlockCopy(result, 0, data, 0, result.Length);
            return BitConverter.ToUInt32(data, 0);
        }

        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            return itp2Wrapper.I2C(deviceAddress, doStop, size, wtBuffer);
        }

        public uint ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] data = new byte[] { 0, 0, 0, 0 };
            // Uses the same zero padding as the offset overload, with the caller's buffer sent in
            // the same call as the read.
            byte[] result = itp2Wrapper.I2C(deviceAddress, doStop, size, wtBuffer);
            Buffer.BlockCopy(result, 0, data, 0, result.Length);
            return BitConverter.ToUInt32(data, 0);
        }

        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            byte[] data = new byte[] { 0, 0, 0, 0 };
            // Sends command then offset, reads size bytes in the same call and pads them to four
            // bytes.
            byte[] wtData = new byte[2];
            wtData[0] = command;
            wtData[1] = offset;
            byte[] result = itp2Wrapper.I2C(deviceAddress, doStop, size, wtData);
            Buffer.BlockCopy(result, 0, data, 0, result.Length);
            return BitConverter.ToUInt32(data, 0);
        }

        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            return itp2Wrapper.I2C(deviceAddress, doStop, size, null);
        }

         public byte ReadByte(byte deviceAddress)
        {
            try
            {
                // Returns the first byte of a one-byte read.
                byte[] data = ReadBuffer(deviceAddress, 1);
                return data[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            try
            {
                // Reads four bytes at offset, applies andMask then orMask, and writes the result
                // back as a separate call.
                uint data = ReadUInt32(deviceAddress, offset, 4);
                data &= andMask;
                data |= orMask;
                Write(deviceAddress, offset, data);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
