/*
 * Drives an I2C controller reached through memory-mapped registers at a base address, with every
 * register access going through the host interface given to the constructor. Open runs Init, which
 * resets the block, disables it, sets the speed bits and SCL counts, and enables it again;
 * transfers assume that has been done. Writes put the device address into the target register and
 * then push one byte per write to the data/command register. Reads send any offset or command
 * bytes that way first, then pair a 0x100 command write with a read of the same register for each
 * byte. Offset, command and 32-bit overloads only build a byte array and hand it to the plain
 * array write.
 */
using System;
using System.Text;
using System.Threading;

using Intel.GALDETRO.Services.HostInterface;

namespace Intel.GALDETRO.Services.I2C
{
    /// <summary>
    /// Lock, Unlock and _SetDelayAfterOffsetWrite do nothing and the clock accessors throw
    /// NotSupportedException, so the bus rate comes only from the speed given at construction and
    /// applied by Init.
    /// </summary>
    internal class CpuSocI2C : I2CInterface
    {
        #region Fields
        /// <summary>
        /// Byte offsets of controller registers, each added to serialBusCtlAddres before access.
        /// IC_CON is 0, so SerialBusCtlSpeedModeSelect, which uses the bare base address, reaches
        /// the same register.
        /// </summary>
        const uint IC_CON = 0x0u;
        const uint IC_TAR = 0x4u;
        const uint RESETS = 0x804u;
        const uint IC_ENABLE = 0x6Cu;
        const uint IC_SS_SCL_HCNT = 0x14u;
        const uint IC_SS_SCL_LCNT = 0x18u;
        const uint IC_DATA_CMD = 0x10u;

        /// <summary>
        /// Set at construction and read only by Init, which passes it to the speed-mode bits and
        /// picks the SCL counts from it. A change would take effect only on the next Init.
        /// </summary>
        private SerialBusCtlSpeed speed;
        /// <summary>
        /// Base address of the register block; every access adds one of the offsets above to it.
        /// </summary>
        private UInt64 serialBusCtlAddres;
        /// <summary>
        /// Every register read and write goes through this object.
        /// </summary>
        protected Intel.GALDETRO.Services.HostInterface.IHostInterface hif;
        #endregion

        #region Costractor
        /// <summary>
        /// Leaves the base address at zero, the speed at its enum default and hif unset. Init and
        /// every transfer dereference hif, so it must be set by the three-argument constructor or a
        /// derived class first.
        /// </summary>
        public CpuSocI2C()
        {
        }

        public void Lock()
        {
        }

        public void Unlock()
        {
        }

        public void SetClock(int inKhz)
        {
            throw new NotSupportedException();
        }

        public int GetClock()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing on this controller.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
        }


        /// <summary>
        /// Stores the values only; no register is touched until Open or Init runs.
        /// </summary>
        public CpuSocI2C(UInt64 serialBusCtlAddres, SerialBusCtlSpeed speed, IHostInterface hif)
        {
            this.serialBusCtlAddres = serialBusCtlAddres;
            this.speed = speed;
            this.hif = hif;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Writes 0x200 to the data/command register when doStop is true. With false nothing is
        /// written, so the call does nothing.
        /// </summary>
        public void SendStop(bool doStop)
        {
            if (doStop)
                hif.HTwriteUint(serialBusCtlAddres + IC_DATA_CMD, 0x200);
        }

        #region Open & Close

        /// <summary>
        /// Open and Init are the same operation, so calling either again repeats the full reset and
        /// configuration.
        /// </summary>
        public void Open()
        {
            Init();
        }

        public void Init()
        {
            try
            {
                //Issue a full assert-deassert to the block, clears all non-memory mapped logic within the block.
                //This is done via FW for other blocks, but for i2c IP needs to be done via HDA itself because this IP
                //is mapped only to HDA. So, first we do the assert/deassert and then proceed with remaining configurations.
                hif.HTwriteUint(serialBusCtlAddres + RESETS, 0x0);
                hif.HTwriteUint(serialBusCtlAddres + RESETS, 0x3);

                //SerialBusCtl BusDisable to change config
                hif.HTwriteUint(serialBusCtlAddres + IC_ENABLE, 0);
                // Must stay between the enable-0 write above and the enable-1 write below, because
                // the speed bits and both count registers are written while the controller is off.
                SerialBusCtlSpeedModeSelect(speed);

                // Only these two speeds get high and low SCL count values. Any other speed leaves
                // both count registers unwritten by this method.
                if (speed == SerialBusCtlSpeed.F100Khz)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_SS_SCL_HCNT, 400);
                    hif.HTwriteUint(serialBusCtlAddres + IC_SS_SCL_LCNT, 470);
                }
                else if (speed == SerialBusCtlSpeed.F200khz)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_SS_SCL_HCNT, 60);
                    hif.HTwriteUint(serialBusCtlAddres + IC_SS_SCL_LCNT, 130);
                }

                //SerialBusCtl BusEnable
                hif.HTwriteUint(serialBusCtlAddres + IC_ENABLE, 1);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Read-modify-write of the control register at the base address. Bits 1 and 2 (mask 0x06)
        /// are cleared and replaced by the speed's numeric value shifted left by one, and every
        /// other bit is kept. For a register value of 0x7F and a speed value of 1: 0x7F &amp; ~0x06
        /// = 0x79, (1 &lt;&lt; 1) &amp; 0x06 = 0x02, result 0x7B. Only the low two bits of the
        /// speed value survive the mask, so a value of 4 would write 0 into the field.
        /// </summary>
        public void SerialBusCtlSpeedModeSelect(SerialBusCtlSpeed speed)
        {
            byte masterModeSpeedMask = 0x06;
            int localPort0MasterModeSpeedOffset = 0x1;
            uint regVal = (uint)((hif.HTreadUint(serialBusCtlAddres) & ~masterModeSpeedMask)
                | ((Convert.ToUInt32(speed) << localPort0MasterModeSpeedOffset) & masterModeSpeedMask));
            hif.HTwriteUint(serialBusCtlAddres, regVal);
        }

        /// <summary>
        /// No register is disabled or reset here, so the controller stays enabled after Close.
        /// </summary>
        public void Close()
        {
            //to avoid cpu hanging on device write and stop command is not send.
            SendStop(true);
        }

        #endregion

        #region Write

        #region Write with offset
        /// <summary>
        /// Sends the offset followed by the first size bytes of data. A size larger than
        /// data.Length makes Buffer.BlockCopy throw ArgumentException before any register write. A
        /// negative size also fails before anything is written.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Byte[] data, int size)
        {
            Byte[] tmpBuf = new Byte[size + 1];
            tmpBuf[0] = offset;
            Buffer.BlockCopy(data, 0, tmpBuf, 1, size);

            try
            {
                Write(deviceAddress, tmpBuf);
            }
            catch (Exception exp)
            {
                throw exp;
            }

        }

        /// <summary>
        /// Same framing with the whole array: a data array of n bytes becomes n + 1 data/command
        /// writes, offset first.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Byte[] data)
        {
            Byte[] tmpBuf = new Byte[data.Length + 1];
            tmpBuf[0] = offset;
            Buffer.BlockCopy(data, 0, tmpBuf, 1, data.Length);

            try
            {
                Write(deviceAddress, tmpBuf);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// BitConverter splits the value in machine byte order. On a little-endian host, 0x11223344
        /// goes out as the offset followed by 44, 33, 22 and 11.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, UInt32 data)
        {
            Byte[] tmpBuf = new Byte[5];
            tmpBuf[0] = offset;
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, tmpBuf, 1, 4);

            try
            {
                Write(deviceAddress, tmpBuf);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        public void Write(Byte deviceAddress, Byte offset, Byte data)
        {
            try
            {
                Byte[] tmpBuf = { offset, data };

                Write(deviceAddress, tmpBuf);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        public void Write(Byte deviceAddress, Byte offset)
        {
            try
            {
                Byte[] tmpBuf = { offset };
                Write(deviceAddress, tmpBuf);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region Write without offset

        /// <summary>
        /// Every array-based write and every read that sends bytes first ends up here. The device
        /// address goes into the target register, and then each byte is written to the data/command
        /// register as a separate 32-bit write whose upper bits are zero. An empty array writes
        /// only the target register. No 0x200 is written here; only SendStop and Close write it.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            try
            {
                hif.HTwriteUint(serialBusCtlAddres + IC_TAR, deviceAddress);
                foreach (byte b in wtData)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_DATA_CMD, b); 
                }


            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Copies the first size bytes into a new array so that only those are sent. The same
        /// bounds rules apply as for the offset-with-size overload.
        /// </summary>
        public void Write(Byte deviceAddress, Byte[] wtData, int size)
        {
            Byte[] tmpWtData = new byte[size];
            Buffer.BlockCopy(wtData, 0, tmpWtData, 0, size);
            try
            {
                Write(deviceAddress, tmpWtData);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Six bytes: command, offset, then the 32-bit value in machine byte order from
        /// BitConverter.
        /// </summary>
        public void Write(Byte deviceAddress, Byte command, Byte offset, UInt32 data)
        {
            Byte[] tmpWtData = new Byte[6];

            tmpWtData[0] = command;
            tmpWtData[1] = offset;
            Buffer.BlockCopy(BitConverter.GetBytes(data), 0, tmpWtData, 2, 4);

            try
            {
                Write(deviceAddress, tmpWtData);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        /// <summary>
        /// One-byte write with no offset prepended.
        /// </summary>
        public void WriteByte(byte deviceAddress, byte data)
        {
            try
            {
                byte[] _writeBuffer = { data };
                Write(deviceAddress, _writeBuffer);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion
        #endregion

        #region Read

        #region Read with offset

        /// <summary>
        /// Sends the offset through the plain write, which also sets the target register. Each byte
        /// then takes one 0x100 command write followed by one read of the same register as a byte.
        /// With size 0, only the offset is sent and an empty array is returned.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, Byte offset, int size)
        {
            try
            {
                byte[] wrBuf = { offset };
                Byte[] rdBuf = new Byte[size];
                Write(deviceAddress, wrBuf);
                for (int i = 0; i < size; i++)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_DATA_CMD, 0x100);
                    rdBuf[i] = hif.HTreadByte(serialBusCtlAddres + IC_DATA_CMD);
                }

                return rdBuf;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Rejects sizes above 4 and reads the bytes through the offset read. BitConverter builds
        /// the value from the first four array bytes in machine byte order, so on a little-endian
        /// host the bytes 78 56 34 12 give 0x12345678.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, Byte offset, int size)
        {
            Byte[] buffer = null;
            try
            {
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                buffer = ReadBuffer(deviceAddress, offset, size);
                return BitConverter.ToUInt32(buffer, 0);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion

        #region Read with Wt buffer

        /// <summary>
        /// Like the offset variant, but nothing is sent first; the plain read sets the target
        /// register itself.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, int size)
        {
            Byte[] buffer = null;
            try
            {
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                buffer = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(buffer, 0);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Sends wtBuffer through the plain write, which sets the target register, then reads size
        /// bytes. Each 32-bit register read is masked down to its low byte.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, int size, Byte[] wtBuffer)
        {
            try
            {
                Write(deviceAddress, wtBuffer);

                Byte[] rdData = new Byte[size];

                for (int i = 0; i < size; i++)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_DATA_CMD, 0x100);
                    rdData[i] = (byte)(hif.HTreadUint(serialBusCtlAddres + IC_DATA_CMD) & 0xFF);
                }

                return rdData;
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// No size check here. After wtBuffer is sent, the plain read writes the same address into
        /// the target register again before its command writes.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, int size, Byte[] wtBuffer)
        {
            Byte[] buffer = null;
            try
            {
                Write(deviceAddress, wtBuffer);
                buffer = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(buffer, 0);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion

        #region Read without Wt buffer
        /// <summary>
        /// Sizes above 4 are rejected before anything is written. Otherwise the two-byte write of
        /// command and offset comes before the read.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, Byte command, Byte offset, int size)
        {
            byte[] wtBuffer = { command, offset };
            try
            {
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }

                Write(deviceAddress, wtBuffer);
                byte[] rdData = ReadBuffer(deviceAddress, size);
                return BitConverter.ToUInt32(rdData, 0);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// All reads end here or in the same loop. It sets the target register, then pairs one
        /// 0x100 write with one register read per byte and keeps bits 0-7.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, int size)
        {
            try
            {
                Byte[] rdData = new Byte[size];

                hif.HTwriteUint(serialBusCtlAddres + IC_TAR, deviceAddress);

                for (int i = 0; i < size; i++)
                {
                    hif.HTwriteUint(serialBusCtlAddres + IC_DATA_CMD, 0x100);
                    rdData[i] = (byte)(hif.HTreadUint((serialBusCtlAddres + IC_DATA_CMD)) & 0xFF);
                }

                return rdData;
            }
            catch (Exception exp)
            {
                throw exp;
            }

        }

        /// <summary>
        /// One-byte read with no offset, returning the only element.
        /// </summary>
        public Byte ReadByte(Byte deviceAddress)
        {
            try
            {
                byte[] rdBuffer = ReadBuffer(deviceAddress, 1);
                return rdBuffer[0];
            }
            catch (Exception exp)
            {
                throw exp;
            }

        }

        #endregion
        #endregion

        #region Read-Modify-Write

        /// <summary>
        /// Reads four bytes at offset, clears the bits that are 0 in andMask, sets the bits in
        /// orMask, and writes the value back to the same offset as offset plus four bytes. For a
        /// read of 0x12345678 with andMask 0xFFFF00FF and orMask 0x00002100, the AND gives
        /// 0x12340078 and the OR gives 0x12342178.
        /// </summary>
        public void ReadModifyWriteUInt32(Byte deviceAddress, Byte offset, UInt32 andMask, UInt32 orMask)
        {
            UInt32 readVal = 0;
            try
            {
                readVal = ReadUInt32(deviceAddress, offset, 0x4);
                readVal = readVal & andMask;
                readVal = readVal | orMask;
                Write(deviceAddress, offset, readVal);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion // Read-Modify-Write

        #endregion
    }
}
