/*
 * Drives an I2C bus through the IPC debug connection, implementing I2CInterface with the static
 * IpcConnection services. Open runs Init, which connects if needed, takes the first target domain
 * and stores the I2C bus id chosen by deviceNumber; every later transfer uses that stored id. Each
 * raw transfer locks the bus, queues the write and/or read, unlocks, flushes the unlock receipt,
 * then fetches any result and destroys the receipts. The offset, command and integer Write
 * overloads build a byte array and funnel into Write(byte, byte[]). Reads funnel into the two
 * ReadBuffer methods, which check the leading status byte and then strip it.
 */
using System;
using Intel.Ipc;

namespace Intel.GALDETRO.Services.I2C
{
    public class IpcI2c : I2CInterface
    {
        /// <summary>
        /// Bus id from the IPC device service, set by Init. It stays 0 until Init runs.
        /// </summary>
        uint deviceId;
        /// <summary>
        /// Index into the list of I2C buses that Init retrieves.
        /// </summary>
        int deviceNumber;
        /// <summary>
        /// Option word passed to every raw read and write. SendStop sets it to 0 or 1, and it
        /// starts at 0.
        /// </summary>
        uint options;

        /// <summary>
        /// Defaults to the first I2C bus.
        /// </summary>
        public IpcI2c():this(0)
        {
        }

        public IpcI2c(int deviceNumber)
        {
            this.deviceNumber = deviceNumber;
        }

        public void SendStop(bool doStop)
        {
            if (doStop)
            {
                options = 0;
            }
            else
            {
                options = 1;
            }
        }

        /// <summary>
        /// Does nothing, because each transfer locks and unlocks the bus itself through
        /// I2cAccessService.
        /// </summary>
        public void Lock()
        {
        }

        public void Unlock()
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

        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            throw new NotImplementedException();
        }

        public void Open()
        {
            Init();
        }

        public void Init()
        {
            uint siClientId = 0;
            try
            {
                // Connects only when not already connected, so an existing connection is reused.
                if (IpcConnection.IPC_GetConnectionStatus(ref siClientId) != Intel.Ipc.Interop.IPC_ConnectStatus.IPC_ConnectStatus_Connected)
                {
                    IpcConnection.Connect(null);
                }
                // Only the first target domain is searched for I2C buses.
                uint[] TDDeviceIds = IpcConnection.DeviceService.GetTargetDomainDeviceIds();
                if (TDDeviceIds.Length <= 0)
                {
                    throw new Exception("No Domain Devices detected");
                }
                DeviceTypes[] deviceTypes = { DeviceTypes.I2C };
                uint[] deviceIds = IpcConnection.DeviceService.GetDeviceIdsOfTypes(TDDeviceIds[0], deviceTypes);
                if (deviceIds.Length <= 0)
                {
                    throw new Exception("No I2C bus detected");
                }
                // deviceNumber must be below the number of buses found; otherwise the array index
                // throws IndexOutOfRangeException.
                deviceId = deviceIds[deviceNumber];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Close()
        {
            uint siClientId = 0;
            try
            {
                // IpcConnection is reached through static members, so disconnecting here ends the
                // connection for every IpcI2c instance in the process, not just this one.
                if (IpcConnection.IPC_GetConnectionStatus(ref siClientId) ==
                    Intel.Ipc.Interop.IPC_ConnectStatus.IPC_ConnectStatus_Connected)
                {
                    IpcConnection.IPC_Disconnect();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            // Sends the offset followed by the first size bytes of data. For example, offset 0x10
            // with data {1,2,3} and size 2 sends {0x10,1,2}.
            byte[] wtData = new byte[size + 1];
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
            // The uint is laid out in host byte order by BitConverter. On a little-endian host,
            // 0x11223344 at offset 5 sends {5,0x44,0x33,0x22,0x11}.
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
                Write(deviceAddress, new byte[] { offset, data });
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
                Write(deviceAddress, new byte[] { offset });
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Every other Write overload ends here. Only the unlock receipt is flushed, and the write
        /// receipt is destroyed without its value being read.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            ulong opId = 0;
            try
            {
                // The raw write is placed between Lock and Unlock calls on the same bus id.
                IpcConnection.I2cAccessService.Lock(deviceId);
                opId = IpcConnection.I2cAccessService.I2cRawWrite(deviceId, deviceAddress, wtData, wtData.Length, options);
                ulong unlockOpId = IpcConnection.I2cAccessService.Unlock(deviceId);
                IpcConnection.OperationReceiptService.Flush(unlockOpId);

                IpcConnection.OperationReceiptService.Destroy(opId);
                IpcConnection.OperationReceiptService.Destroy(unlockOpId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            // Copies only the first size bytes, so a longer buffer can be passed with a shorter
            // length.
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
            // The layout is command, offset, then four data bytes in host order, six bytes in all.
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
                Write(deviceAddress, new byte[] { data });
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            try
            {
                byte[] wtData = new byte[1];
                wtData[0] = offset;
                return ReadBuffer(deviceAddress, size, wtData);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public uint ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            byte[] result = null;
            try
            {
                // Size is capped at 4 because the result is converted to a single uint.
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                result = ReadBuffer(deviceAddress, offset, size);
                return BitConverter.ToUInt32(result, 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        public uint ReadUInt32(byte deviceAddress, int size)
        {
            byte[] result = null;
            try
            {
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                result = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(result, 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The address write and the data read are queued between the same Lock and Unlock calls.
        /// This differs from ReadUInt32 with a write buffer, which uses two separately locked
        /// transfers.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            try
            {
                //Read the values from the specified address from the i2c bus
                IpcConnection.I2cAccessService.Lock(deviceId);
                ulong writeOpId = IpcConnection.I2cAccessService.I2cRawWrite(deviceId, deviceAddress, wtBuffer, wtBuffer.Length, options);
                ulong opId = IpcConnection.I2cAccessService.I2cRawRead(deviceId, deviceAddress, size, options);
                ulong unlockOpId = IpcConnection.I2cAccessService.Unlock(deviceId);
                IpcConnection.OperationReceiptService.Flush(unlockOpId);

                // The read result is fetched only after flushing the unlock receipt, which was
                // queued after the read.
                byte[] returnValue = IpcConnection.OperationReceiptService.GetValueAsRawBytes(opId);

                IpcConnection.OperationReceiptService.Destroy(opId);
                IpcConnection.OperationReceiptService.Destroy(unlockOpId);
                IpcConnection.OperationReceiptService.Destroy(writeOpId);
                // A leading status byte of 0 is reported as a NACK from the addressed device.
                if (returnValue != null && returnValue[0] == 0)
                {
                    throw new Exception(String.Format("NACK reviced from the slave device. Address:{0:x2}", deviceAddress));
                }
                //A status byte comes back with the read data. need to remove it before passing it over to the application
                if ((returnValue.Length - size) == 1)
                {
                    // For size 4, a 5-byte reply {s,a,b,c,d} becomes {a,b,c,d}.
                    byte[] tempData = new byte[size];
                    Buffer.BlockCopy(returnValue, 1, tempData, 0, tempData.Length);
                    return tempData;
                }
                // A reply of any other length is returned unchanged.
                return returnValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Writes wtBuffer and then reads, in two separately locked transfers with their own
        /// receipts. Unlike the other ReadUInt32 overloads, size is not checked against 4 here.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] result = null;
            try
            {
                Write(deviceAddress, wtBuffer);
                result = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(result, 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends command and offset as a two-byte write, then reads size bytes in a separate
        /// transfer and converts them to a uint.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            byte[] wtData = new byte[2];
            wtData[0] = command;
            wtData[1] = offset;

            try
            {
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                Write(deviceAddress, wtData);
                byte[] result = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(result, 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Follows the same lock, read, unlock and flush sequence as the write-then-read overload,
        /// without the preceding write. Status checking and stripping also match.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            ulong opId = 0;
            try
            {
                //Read the values from the specified address from the i2c bus
                IpcConnection.I2cAccessService.Lock(deviceId);
                opId = IpcConnection.I2cAccessService.I2cRawRead(deviceId, deviceAddress, size, options);
                ulong unlockOpId = IpcConnection.I2cAccessService.Unlock(deviceId);
                IpcConnection.OperationReceiptService.Flush(unlockOpId);

                byte[] returnValue = IpcConnection.OperationReceiptService.GetValueAsRawBytes(opId);
                IpcConnection.OperationReceiptService.Destroy(opId);
                IpcConnection.OperationReceiptService.Destroy(unlockOpId);
                if (returnValue != null && returnValue[0] == 0)
                {
                    throw new Exception(String.Format("NACK reviced from the slave device. Address:{0:x2}", deviceAddress));
                }
                //A status byte comes back with the read data. need to remove it before passing it over to the application
                if ((returnValue.Length - size) == 1)
                {
                    byte[] tempData = new byte[size];
                    Buffer.BlockCopy(returnValue, 1, tempData, 0, tempData.Length);
                    return tempData;
                }
                return returnValue;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public byte ReadByte(byte deviceAddress)
        {
            try
            {
                // Returns the first byte left after ReadBuffer strips the status byte.
                byte[] data = ReadBuffer(deviceAddress, 1);
                return data[0];
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Reads four bytes at offset, clears bits with andMask, sets bits with orMask and writes
        /// four bytes back. For example, 0x000000F0 with andMask 0xFFFFFF0F and orMask 0x1 becomes
        /// 0x00000001. The read and the write are separate transfers.
        /// </summary>
        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            try
            {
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
