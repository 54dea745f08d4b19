using System;
using System.Text;
using Intel.GALDETRO.Services.HostInterface;
using System.Threading;
using tutilities;

namespace Intel.GALDETRO.Services.I2C
{
    /// <summary>
    /// I2C native IP
    /// </summary>
    public class VcdI2cIp : I2CInterface, IDisposable
    {
        /// <summary>
        /// The order of these values is the same order in which the status bits are checked, so
        /// only the first error found is reported.
        /// </summary>
        enum Status
        {
            OK,
            I2C_ADDRESS_NAK,
            I2C_DATA_NAK,
            I2C_CNFIG_FAIL,
            I2C_ARB_LOST
        }
        private IHostInterface hif;
        private uint OFFSET_I2C_PARAMS = 0x04;
        private uint OFFSET_I2C_MST_STATUS = 0x08;
        private uint OFFSET_I2C_HS_MST_CODE = 0x0c;
        private uint OFFSET_I2C_MST_CMD = 0x10;
        private uint OFFSET_I2C_START = 0x14;
        private uint OFFSET_I2C_DBG_0 = 0x18;
        private uint OFFSET_I2C_DBG_1 = 0x1C;
        private uint OFFSET_I2C_PRE_WR_DATA = 0x20;
        private uint OFFSET_I2C_DATA = 0x40;

        private uint OFFSET_I2C_VER;

        private UInt64 baseAddress;
        private uint maxPreWriteDataBuffer;
        private uint maxWriteDataBuffer;
        private Freq freq;
        private uint freqCommand;
        private int NUM_RETRIES = 100;
        private bool doStop = true;
        private int  timeInMilliSec;
        /// <summary>
        /// Register offsets are relative to baseAddress + unitBaseAddress. The default unit base of
        /// 0x180 only applies to the parameterless constructor.
        /// </summary>
        private uint unitBaseAddress = 0x180;

        /// <summary>
        /// Default CTOR
        /// </summary>
        public VcdI2cIp()
        {
        }

        /// <summary>
        /// CTOR
        /// </summary>
        /// <param name="hif"></param>
        /// <param name="baseAddress"></param>
        public VcdI2cIp(IHostInterface hif, UInt64 baseAddress,uint unitBaseAddress,Freq freq)
        {
            this.hif = hif;
            this.baseAddress = baseAddress;
            this.unitBaseAddress = unitBaseAddress;
            this.freq = freq;

            // The frequency code goes in bits 18..16 of the command. Any value not handled here
            // leaves it at 0, which is the 100 kHz code.
            switch (freq)
            {
                case Freq.F100Khz:
                    freqCommand =0x0;
                    break;
                case Freq.F200Khz:
                    freqCommand = 0x1 << 16;
                    break;
                case Freq.F400Khz:
                    freqCommand = 0x2 << 16;
                    break;
                case Freq.F1000Khz:
                    freqCommand = 0x3 << 16;
                    break;
                case Freq.HS1p7Mhz:
                    freqCommand = 0x4 << 16;
                    break;
                case Freq.HS3p4Mhz:
                    freqCommand = 0x5 << 16;
                    break;
            }
        }

        /// <summary>
        /// Set clock, not supported.
        /// </summary>
        /// <param name="inKhz"></param>
        public void SetClock(int inKhz)
        {
            throw new NotSupportedException("Set clock is not supported.");
        }

        public int GetClock()
        {
            throw new NotSupportedException("Get clock is not supported.");
        }

        /// <summary>
        /// Lock not supported.
        /// </summary>
        public void Lock()
        {
        }

        /// <summary>
        /// Unlock not supported.
        /// </summary>
        public void Unlock()
        {
        }

        private void Start()
        {
            try
            {
                hif.HTwriteUint(baseAddress+unitBaseAddress+OFFSET_I2C_START, 1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private string GetErrorString(Status status)
        {
            String errorMessage = String.Empty;
            switch (status)
            {
                case Status.I2C_ADDRESS_NAK:
                    errorMessage = "Negative Address Acknowledge occurred during the last transaction.";
                    break;
                case Status.I2C_DATA_NAK:
                    errorMessage = "Negative Data Acknowledge occurred during the last transaction.";
                    break;
                case Status.I2C_CNFIG_FAIL:
                    errorMessage = "The last transaction entered by user was an invalid one and did not complete.";
                    break;
                case Status.I2C_ARB_LOST:
                    errorMessage = "Arbitration Lost. The last transaction was prematurely ended due to arbitration failure.";
                    break;
            }

            return errorMessage;
        }

        /// <summary>
        /// Polls the status register up to NUM_RETRIES + 1 times with a 1 ms sleep from the second
        /// read on, waiting for bit 31, the done bit. It then reports the first error found among
        /// bits 24..27.
        /// </summary>
        private void WaitStatusCheck(byte i2cDevAddress)
        {
            uint status =0;
            Status tmpStatus = Status.OK;
            int retries = 0;
            try
            {
                do
                {
                    status = hif.HTreadUint(baseAddress + unitBaseAddress + OFFSET_I2C_MST_STATUS);
                    if (retries > 0)
                    {
                        System.Threading.Thread.Sleep(1);
                    }
                    if ((status & 0x80000000) == 0x80000000)
                    {
                        break;
                    }
                } while (retries++ < NUM_RETRIES);

                if ((status & 0x80000000) != 0x80000000)
                { 
                    throw new Exception(String.Format("Intel.GALDETRO.Services.I2C.VcdI2cIp.WaitStatusCheck: did not get ready bit after:{0} retries. I2C device address:{1:x2}",NUM_RETRIES,i2cDevAddress)); 
                }

                if ((status & 0x01000000) == 0x01000000)
                {
                    tmpStatus = Status.I2C_ADDRESS_NAK;
                }
                else if ((status & 0x02000000) == 0x02000000)
                {
                    tmpStatus = Status.I2C_DATA_NAK;
                }
                else if ((status & 0x04000000) == 0x04000000)
                {
                    tmpStatus = Status.I2C_CNFIG_FAIL;
                }
                else if ((status & 0x08000000) == 0x08000000)
                {
                    tmpStatus = Status.I2C_ARB_LOST;
                }

                if (tmpStatus != Status.OK)
                {
                    throw new Exception(String.Format("{0} I2C devce address = {1:x2}", GetErrorString(tmpStatus),i2cDevAddress));
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #region I2CInterface

        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
        }

        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            this.timeInMilliSec = timeInMilliSec;
        }

        /// <summary>
        /// Reads the buffer sizes of the IP.
        /// </summary>
        public void Open()
        {
            try
            { 
               uint maxBuffers = hif.HTreadUint(baseAddress + unitBaseAddress + OFFSET_I2C_PARAMS);
               // Bits 15..11 hold the pre-write buffer size and bits 10..0 hold the data buffer
               // size. Neither limit is enforced by the writes below.
               this.maxPreWriteDataBuffer =(maxBuffers & 0xF800) >> 11;
               this.maxWriteDataBuffer =maxBuffers & 0x7FF;   
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Close not supported.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// To Write to slave device by offset. The offset is one byte.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="data">buffer write to the slave device</param>
        /// <param name="size">size of the buffer</param>
        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            // Needs size <= data.Length, otherwise BlockCopy throws.
            byte[] bufferToWrite = new byte[size+1];
            try
            {
                bufferToWrite[0]=offset;
                Buffer.BlockCopy(data,0,bufferToWrite,1,size);
                Write(deviceAddress, bufferToWrite, bufferToWrite.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device by offset, The  offset is one byte.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="data">buffer write to the slave device</param>
        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            byte[] bufferToWrite = new byte[data.Length + 1];
            try
            {
                bufferToWrite[0] = offset;
                Buffer.BlockCopy(data, 0, bufferToWrite, 1, data.Length);
                Write(deviceAddress, bufferToWrite, bufferToWrite.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device by offset. The offset is one byte plus 4 bytes of data.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="data">4 bytes data</param>
        public void Write(byte deviceAddress, byte offset, uint data)
        {
            byte[] buffer = new byte[1+4];
            try
            {
                buffer[0] = offset;
                Buffer.BlockCopy(BitConverter.GetBytes(data),0,buffer,1,4);
                Write(deviceAddress, buffer,buffer.Length);                
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device by offset. 1 byte offset + 1 byte data
        /// </summary>
        /// <param name="deviceAddress">device slave address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="data">one byte data</param>
        public void Write(byte deviceAddress, byte offset, byte data)
        {
            try
            {
                this.Write(deviceAddress, new byte[2] { offset, data }, 2);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device single offset.
        /// </summary>
        /// <param name="deviceAddress">device slave address</param>
        /// <param name="offset">the slave single offset</param>
        public void Write(byte deviceAddress, byte offset)
        {
            try
            {
                this.Write(deviceAddress, new byte[1] { offset }, 1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device single pre defined buffer.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="wtData">buffer to write at slave deivce</param>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            try
            {
                Write(deviceAddress, wtData, wtData.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device a pre defined buffer, but size is lower than the buffer length.
        /// </summary>
        /// <param name="deviceAddress">Slave device address</param>
        /// <param name="wtData">Buffer to write</param>
        /// <param name="size">Size of the data to write in the buffer</param>
        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] preParedData = null;
            try
            {
                // A size equal to the buffer length sends the array as it is. A shorter size
                // copies only the prefix, because HTwriteBuffer takes the whole array.
                if (size > wtData.Length)
                {
                    throw new Exception("Intel.GALDETRO.Services.I2C.VcdI2cIp: 'size' parameter must be< wtData.Length");
                }
                if (wtData.Length != size)
                {
                    preParedData = new byte[size];
                    Buffer.BlockCopy(wtData, 0, preParedData, 0, size);
                    hif.HTwriteBuffer(baseAddress + unitBaseAddress + OFFSET_I2C_DATA, preParedData);
                }
                else
                {
                    hif.HTwriteBuffer(baseAddress + unitBaseAddress + OFFSET_I2C_DATA, wtData);
                }
                uint cmd = 0;
                // The low bits hold the byte count, bits 20 and up hold the 7-bit address (the
                // 8-bit address shifted right by 1), and bits 18..16 hold the frequency. A size
                // above the field width spills into higher fields.
                cmd = cmd | (uint)(size) | (uint)((deviceAddress >> 1) << 20) | freqCommand;
                hif.HTwriteUint(baseAddress+unitBaseAddress + OFFSET_I2C_MST_CMD, cmd);
                // The command must be written before Start triggers the transfer.
                Start();
                WaitStatusCheck(deviceAddress);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device by command and offset. 1 byte command + 1 byte offset + 4 bytes of data
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="data">4 bytes data</param>
        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] buffer = new byte[1+ 1 + 4];
            try
            {
                buffer[0] = command;
                buffer[1] = offset;
                Buffer.BlockCopy(BitConverter.GetBytes(data), 0, buffer, 2, 4);
                Write(deviceAddress, buffer, buffer.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To Write to slave device a single byte data.
        /// </summary>
        /// <param name="deviceAddress">device slave address</param>
        /// <param name="data">one byte data</param>
        public void WriteByte(byte deviceAddress, byte data)
        {
            try
            {
                this.Write(deviceAddress, new byte[1] {  data }, 1);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// To read from slave device by offset.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">slave device offset</param>
        /// <param name="size">buffer to read</param>
        /// <returns></returns>
        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            try
            {
                return ReadBuffer(deviceAddress, size, new byte[1] { offset });
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            try
            {
                return (Converter.ByteArrayToUInt32(ReadBuffer(deviceAddress, offset, size)));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, int size)
        {
            try
            {
                return (Converter.ByteArrayToUInt32(ReadBuffer(deviceAddress, size)));
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Read slave device after writing the given buffer (e.g. the offset) to it.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="size">data size</param>
        /// <param name="wtBuffer">buffer written to the slave device before the read</param>
        /// <returns></returns>
        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            uint cmd = 0;
            try
            {
                // With doStop set, the offset goes out as its own write, which ends with a stop.
                // Otherwise it is staged in the pre-write buffer and flag 0x1000 sends it in the
                // same transaction before a repeated start.
                if (doStop)
                {
                    Write(deviceAddress, wtBuffer);
                    // Bit 31 marks the command as a read.
                    cmd = cmd | (uint)((deviceAddress >> 1) << 20) | 0x80000000 | freqCommand|(uint)(size);
                }
                else
                {
                    hif.HTwriteBuffer(baseAddress + unitBaseAddress + OFFSET_I2C_PRE_WR_DATA, wtBuffer);
                    cmd = cmd | 0x1000 | (uint)((deviceAddress >> 1) << 20) | 0x80000000 | freqCommand|(uint)(size);
                }
                hif.HTwriteUint(baseAddress + unitBaseAddress + OFFSET_I2C_MST_CMD, cmd);
                Start();
                WaitStatusCheck(deviceAddress);
                return hif.HTreadBuffer(baseAddress + unitBaseAddress + OFFSET_I2C_DATA, size);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            try
            {
                return (Converter.ByteArrayToUInt32(ReadBuffer(deviceAddress, size, wtBuffer)));
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            try
            {
                return Converter.ByteArrayToUInt32(ReadBuffer(deviceAddress, size, new byte[2] { command, offset }), 0);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Read slave device by the send offset.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="size">data size</param>
        /// <returns></returns>
        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            uint cmd = 0;
            try
            {
                cmd = cmd | (uint)((deviceAddress >> 1) << 20) | 0x80000000 | freqCommand|(uint)(size);
                hif.HTwriteUint(baseAddress + unitBaseAddress + OFFSET_I2C_MST_CMD, cmd);
                Start();
                WaitStatusCheck(deviceAddress);
                return hif.HTreadBuffer(baseAddress + unitBaseAddress + OFFSET_I2C_DATA, size);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Read 1 byte by the send offset.
        /// </summary>
        /// <param name="deviceAddress">device address</param>
        /// <returns></returns>
        public byte ReadByte(byte deviceAddress)
        {
            try
            {
                return ReadBuffer(deviceAddress, 1)[0];
            }
            catch (Exception e)
            {

                throw e;
            }
        }

        /// <summary>
        /// This function does the following:
        /// 1. Read UInt32 from a slave device, the size of the data is 4 bytes.
        /// 2. AND the data from 1 with the andMask.
        /// 3. OR the data from 2 with the orMask.
        /// 4. Install the data from 3 to the slave device.
        /// </summary>
        /// <param name="deviceAddress">slave device address</param>
        /// <param name="offset">offset of slave device</param>
        /// <param name="andMask">Mask to AND with the read data</param>
        /// <param name="orMask">Mask to OR with the second operation return data</param>
        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            uint tmpUInt32 = 0;
            try
            {
                // The read and the write are separate transactions, so the update is not atomic
                // against other bus masters.
                tmpUInt32 = ReadUInt32(deviceAddress, offset, 4);
                tmpUInt32 = tmpUInt32 & andMask;
                tmpUInt32 = tmpUInt32 | orMask;
                Write(deviceAddress, offset, tmpUInt32);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion I2CInterface

        public void Dispose()
        {
        }    
    }
}
