/*
 * Implements the I2C interface on top of a VcdI2Cdevice connector, setting the connector's base
 * address to the target before each access. The doStop flag, true by default and changed through
 * SendStop or DoStop, picks how writes are framed. When it is set, the offset is placed in front
 * of the data and sent with offset 0 and a false flag. When it is cleared, the offset goes as its
 * own argument with a true flag. Register reads first write the offset or command bytes, then
 * sleep for the configured delay if it is not zero, then read through the connector. Open, Close,
 * Lock and Unlock do nothing, and clock calls throw NotSupportedException.
 */
using System;
using System.Text;
using tutilities;
using System.Threading;

namespace Intel.GALDETRO.Services.I2C
{
    public class VcdFpgaI2CDevice : I2CInterface
    {
        /// <summary>
        /// Every method dereferences this, so it must be set through the constructor or _Connector
        /// before any call.
        /// </summary>
        VcdI2Cdevice connector;
        /// <summary>
        /// Chooses the write framing described above. Because reads write their offset first, it
        /// also affects reads.
        /// </summary>
        bool doStop;
        /// <summary>
        /// Milliseconds to sleep between the offset write and the read. A value of 0 means no wait.
        /// </summary>
        int setDelayAdterOffsetWrite=0;

        public VcdFpgaI2CDevice()
        {
            this.doStop = true;
            this.setDelayAdterOffsetWrite = 0;
        }
        public VcdFpgaI2CDevice(VcdI2Cdevice connector)
        {
            this.connector = connector;
            this.doStop = true;
            this.setDelayAdterOffsetWrite = 0;
            
        }
        #region Ipmi members

        /// <summary>
        /// Write-only twin of SendStop.
        /// </summary>
        public bool DoStop
        {
            set { doStop = value;}
        }
        public VcdI2Cdevice _Connector
        {
            get { return this.connector; }
            set { this.connector = value; }
        }

        #endregion
        public int SetDelayAdterOffsetWrite
        {
            get { return setDelayAdterOffsetWrite; }
            set { setDelayAdterOffsetWrite = value; }
        }
        #region IWritable Members
        

        /// <summary>
        /// Example with size 3. When doStop is set, it sends [offset, d0, d1, d2] with count 4.
        /// When cleared, it sends d0 to d2 with count 3 and passes the offset separately.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            byte[] arr=null;
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                if (doStop)
                {
                    arr = new byte[size + 1];
                    arr[0] = offset;
                    Buffer.BlockCopy(data, 0, arr, 1, size);
                    connector.WriteDeviceByOffset(arr, 0, (byte)(size + 1), false);
                }
                else
                {
                    connector.WriteDeviceByOffset(data,offset, (byte)(size), true);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Open()
        {
            
        }

        public void Close()
        {
           
        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {

            byte[] arr = null;
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                if (doStop)
                {

                    arr = new byte[data.Length + 1];
                    arr[0] = offset;
                    Buffer.BlockCopy(data, 0, arr, 1, data.Length);
                    connector.WriteDeviceByOffset(arr, 0, (byte)(arr.Length), false );
                }
                else
                {
                    connector.WriteDeviceByOffset(data, offset, (byte)(data.Length ), true  );
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Converter.UInt32ToByteArray supplies the four data bytes. The cleared-stop branch passes
        /// a fixed count of 4.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, uint data)
        {
            byte[] reg = null;
            byte[] dataArr = Converter.UInt32ToByteArray(data);
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                if (doStop)
                {
                    reg = new byte[dataArr.Length + 1];
                    reg[0] = offset;
                    Buffer.BlockCopy(dataArr, 0, reg, 1, dataArr.Length);
                    connector.WriteDeviceByOffset(reg, 0, (byte)(reg.Length ), false );
                }
                else
                {
                    connector.WriteDeviceByOffset(dataArr, offset, 4, true );
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// When doStop is set, reg is replaced by the two-byte [offset, data]. Otherwise the
        /// one-byte [data] is sent with the offset passed separately.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, byte data)
        {
            byte[] reg = new byte[1];
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                reg[0] = data;
                if (doStop)
                {
                    reg = new byte[reg.Length + 1];
                    reg[0] = offset;
                    reg[1] = data;
                    connector.WriteDeviceByOffset(reg, 0, (byte)(reg.Length), false );
                }
                else
                {
                    connector.WriteDeviceByOffset(reg, offset, (byte)(reg.Length), true);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// When doStop is cleared, the offset is passed with a count of 0, so only the offset is
        /// written.
        /// </summary>
        public void Write(byte deviceAddress, byte offset)
        {
            byte[] arr=new byte[1];
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                arr[0] = offset;
                if (doStop)
                {
                    connector.WriteDeviceByOffset(arr, 0, (byte)(arr.Length), false);
                }
                else
                {
                    connector.WriteDeviceByOffset(arr, offset, 0, true);
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// An empty wtData returns before touching the connector. When doStop is cleared, the first
        /// byte becomes the offset: [0x10, 0xAA, 0xBB] is sent as offset 0x10 with data AA BB and
        /// count 2.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            byte[] arrTemp = null;
            try
            {
                if (wtData.Length == 0) return;
                connector._I2C_baseAddreess = deviceAddress;
                if (!doStop)
                {
                    arrTemp = new byte[wtData.Length - 1];
                    Buffer.BlockCopy(wtData, 1, arrTemp, 0, arrTemp.Length);
                    connector.WriteDeviceByOffset(arrTemp, wtData[0], (byte)(arrTemp.Length), true);
                }
                else
                {
                    connector.WriteDeviceByOffset(wtData, 0, (byte)(wtData.Length), false);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same split as the array overload, but limited to the first size bytes of wtData.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] arrTemp = null;
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                if (!doStop)
                {
                    arrTemp = new byte[size - 1];
                    Buffer.BlockCopy(wtData, 1, arrTemp, 0, arrTemp.Length);
                    connector.WriteDeviceByOffset(arrTemp, wtData[0], (byte)(arrTemp.Length), true);
                }
                else
                {
                    connector.WriteDeviceByOffset(wtData, 0, (byte)(size), false);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Int32ToByteArray is called with a true flag, and its byte order comes from Converter.
        /// The uint overload below uses BitConverter instead.
        /// </summary>
        public void Write(byte deviceAddress, byte command, byte offset, int data)
        {
            byte[] arr = new byte[6];
            try
            {
                byte[] dataArr = Converter.Int32ToByteArray(data, true);
                arr[0] = command;
                arr[1] = offset;
                Buffer.BlockCopy(dataArr, 0, arr, 2, dataArr.Length);
                this.Write(deviceAddress, arr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Builds [command, offset, four data bytes] and sends it through the array Write, so
        /// doStop decides the framing.
        /// </summary>
        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] arr=new byte[6];
            try
            {
                byte[] dataArrtemp = BitConverter.GetBytes(data);
                arr[0] = command;
                arr[1] = offset;
                Buffer.BlockCopy(dataArrtemp, 0, arr, 2, dataArrtemp.Length);
                this.Write(deviceAddress, arr);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region IReadable Members

        /// <summary>
        /// The offset-only Write also sets the base address. The size is cast to byte before the
        /// connector read.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            try
            {
                Write(deviceAddress, offset);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return connector.ReadBuffer((byte)size);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public uint ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            try
            {
                Write(deviceAddress, offset);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (uint)Converter.ByteArrayToInt32(connector.ReadBuffer((byte)size));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Accepts only sizes 0 to 4, the range checked here, so the read fits the 32-bit
        /// conversion.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, int size)
        {
            try
            {
                if (size < 0 || size > 4)
                    throw new Exception("Size should be > 0 && <=4!");
                connector._I2C_baseAddreess = deviceAddress;
                return (uint)Converter.ByteArrayToInt32(connector.ReadBuffer((byte)size));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The whole wtBuffer is written first, with doStop framing, and then size bytes are read.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            try
            {
                Write(deviceAddress, wtBuffer);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return connector.ReadBuffer((byte)size);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public uint ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            try
            {
                
                Write(deviceAddress,wtBuffer);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (uint)Converter.ByteArrayToInt32(connector.ReadBuffer((byte)size));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// Write(deviceAddress, command, offset) resolves to the byte overload, so command acts as
        /// the offset and offset as the data byte. Unlike the other reads, the result is converted
        /// with ByteArrayToUInt32.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            
            try
            {
                Write(deviceAddress, command, offset);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return Converter.ByteArrayToUInt32(connector.ReadBuffer((byte)size));
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        /// <summary>
        /// Plain read with no register write, after setting the base address.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            try
            {
                connector._I2C_baseAddreess = deviceAddress;
                return connector.ReadBuffer((byte)size);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// The value is read through Converter.ByteArrayToInt32 and written back through the uint
        /// Write, which uses Converter.UInt32ToByteArray.
        /// </summary>
        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            try
            {

                uint temp;
                temp = this.ReadUInt32(deviceAddress, offset, 4);
                temp &= andMask;
                temp |= orMask;
                this.Write(deviceAddress, offset, temp);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }

        #endregion
        #region IWpfI2cLib Members

        public void SetClock(int inKhz)
        {
            throw new NotSupportedException();
        }

        public int GetClock()
        {
            throw new NotSupportedException();
        }

        public void Lock()
        {
            
        }

        public void Unlock()
        {
           
        }

        /// <summary>
        /// Only stores the flag. It changes the framing of every later write, including the offset
        /// writes inside reads.
        /// </summary>
        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
        }

        /// <summary>
        /// Takes effect on the next register read, which sleeps this many milliseconds after its
        /// offset write.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            setDelayAdterOffsetWrite = timeInMilliSec;
        }

        /// <summary>
        /// Goes through Write(byte, byte[], int) with size 1. When doStop is cleared, data is sent
        /// as the offset with no data bytes.
        /// </summary>
        public void WriteByte(byte deviceAddress, byte data)
        {
            byte[] arrTemp = new byte[1];
            arrTemp[0] = data;
            this.Write(deviceAddress, arrTemp, 1);
        }

        /// <summary>
        /// Reads one byte from the device's current position with no offset write.
        /// </summary>
        public byte ReadByte(byte deviceAddress)
        {
            byte[] buf = ReadBuffer(deviceAddress, 1);
            return buf[0];
        }

        #endregion
    }
}
