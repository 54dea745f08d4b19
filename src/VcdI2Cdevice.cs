/*
 * Drives a register-based I2C master controller. A transfer writes its payload words into
 * consecutive write-data registers, then issues a command word with the slave address byte in bits
 * 24-31 and a byte count in the low bits, then polls the ready register and checks NAK bits in the
 * status register. All register traffic goes through ReadRegister and WriteRegister. These use the
 * host interface at baseAddress plus the register offset when it is set, or otherwise an
 * I2CInterface connector that reaches an FPGA's register file over I2C, either directly by offset
 * or through an address/data register pair. Reads that follow an offset write depend on the slave
 * keeping its internal pointer between the two commands.
 */
using System;
using System.Text;
using System.Threading;
using Intel.GALDETRO.Services.HostInterface;
using tutilities;

namespace Intel.GALDETRO.Services.I2C
{
    /// <summary>
    /// Holds the register offsets of one controller and the slave address it serves. The
    /// constructor used decides the register path: host interface, direct connector or indirect
    /// connector.
    /// </summary>
    public class VcdI2Cdevice
    {
        /// <summary>
        /// When non-null this takes precedence over connector in both ReadRegister and
        /// WriteRegister, even if a connector was also supplied.
        /// </summary>
        IHostInterface hif;
        I2CInterface connector;
        
        /// <summary>
        /// Only used on the host-interface path, where each register offset is added to it to form
        /// the access address.
        /// </summary>
        UInt64 baseAddress;
        uint I2C_Cmd;
        uint I2C_Data_Write;
        uint I2C_Status;
        uint I2C_Data_Read;
        uint I2C_Ready;
        /// <summary>
        /// Only its low 8 bits are used, placed in bits 24-31 of the command word. Reads mark bit 0
        /// in that byte, with | 1 in most methods and + 1 in ReadDeviceByOffset(uint, byte, byte).
        /// The NAK exceptions report this value.
        /// </summary>
        uint I2C_baseAddreess;
        /// <summary>
        /// Used only when isDirectMode is false, as the FPGA offsets of the data and address
        /// registers of the indirect pair.
        /// </summary>
        uint indirectDataOffset;
        uint indirectAddressOffset;
        uint fpgaAddress;
        /// <summary>
        /// Defaults to false. Only the direct-connector constructor sets it true, and the indirect
        /// constructor chains to it and then resets it to false. The host-interface constructors
        /// leave it unset because it is not consulted on that path.
        /// </summary>
        bool isDirectMode;

        public VcdI2Cdevice(IHostInterface hif, UInt64 baseAddress,
            uint I2C_Cmd, uint I2C_Data_Write, uint I2C_Status, uint I2C_Data_Read,
            uint I2C_Ready, uint I2C_baseAddreess)
        {
            this.hif = hif;
            this.baseAddress = baseAddress;
            this.I2C_Cmd = I2C_Cmd;
            this.I2C_Data_Write = I2C_Data_Write;
            this.I2C_Status = I2C_Status;
            this.I2C_Data_Read = I2C_Data_Read;
            this.I2C_Ready = I2C_Ready;
            this.I2C_baseAddreess = I2C_baseAddreess;
        }

        public VcdI2Cdevice(I2CInterface connector, uint fpgaAddress,
                            uint I2C_Cmd, uint I2C_Data_Write, uint I2C_Status, uint I2C_Data_Read,
                            uint I2C_Ready, uint I2C_baseAddreess)
        {
            this.connector = connector;
            this.fpgaAddress = fpgaAddress;
            this.I2C_Cmd = I2C_Cmd;
            this.I2C_Data_Write = I2C_Data_Write;
            this.I2C_Status = I2C_Status;
            this.I2C_Data_Read = I2C_Data_Read;
            this.I2C_Ready = I2C_Ready;
            this.I2C_baseAddreess = I2C_baseAddreess;
            this.isDirectMode = true;
        }

        public VcdI2Cdevice(I2CInterface connector, uint fpgaAddress,
                    uint I2C_Cmd, uint I2C_Data_Write, uint I2C_Status, uint I2C_Data_Read,
                    uint I2C_Ready, uint I2C_baseAddreess, uint indirectDataOffset, uint indirectAddressOffset) :
            this(connector, fpgaAddress, I2C_Cmd, I2C_Data_Write, I2C_Status, I2C_Data_Read,
            I2C_Ready, I2C_baseAddreess)
        {
            this.indirectDataOffset = indirectDataOffset;
            this.indirectAddressOffset = indirectAddressOffset;
            this.isDirectMode = false;
        }

        /// <summary>
        /// Leaves every register offset and baseAddress at zero. Assign them through the setter
        /// properties below before any transfer, or all accesses hit offset zero.
        /// </summary>
        public VcdI2Cdevice(IHostInterface hif)
        {
            this.hif = hif;
        }

        #region PublicMembers
        /// <summary>
        /// The properties are write-only except _HostIF, so they serve to configure an instance
        /// built with the host-only constructor.
        /// </summary>
        public UInt64 _BaseAddress
        {
            set { this.baseAddress = value; }
        }

        public uint _I2C_Cmd
        {
            set { this.I2C_Cmd = value; }
        }

        public uint _I2C_Data_Write
        {
            set { this.I2C_Data_Write = value; }
        }

        public uint _I2C_Status
        {
            set { this.I2C_Status = value; }
        }

        public uint _I2C_Data_Read
        {
            set { this.I2C_Data_Read = value; }
        }

        public uint _I2C_Ready
        {
            set { this.I2C_Ready = value; }
        }

        public uint _I2C_baseAddreess
        {
            set { this.I2C_baseAddreess = value; }
        }

        public IHostInterface _HostIF
        {
            get { return this.hif; }
            set { this.hif = value; }
        }
        
        /// <summary>
        /// Only the low 8 bits of fpgaAddress and offset reach the bus. Any failure is rethrown as
        /// a new exception whose message is prefixed with this method's name.
        /// </summary>
        public void DirectWriteI2CFpgaRegister(uint offset, byte[] data)
        {
            try
            {
                // Uses the (address, offset, byte[]) overload, so the offset byte is followed by
                // the whole data array in one write.
                connector.Write((byte)fpgaAddress, (byte)offset, data);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("VcdI2Cdevice.DirectWriteI2CFpgaRegister - {0}",e.Message));
            }
        }

        public byte[] DirectReadI2CFpgaRegister(uint offset, int size)
        {
            try
            {
                return connector.ReadBuffer((byte)fpgaAddress, (byte)offset, size);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("VcdI2Cdevice.DirectReadI2CFpgaRegister - {0}", e.Message));
            }
        }

        /// <summary>
        /// Two connector writes make up one register access, and the read variant below uses the
        /// same pair. The register offset is passed as a uint, which selects the UInt32 Write
        /// overload and sends all four bytes of it to the address register. The data then goes to
        /// the data register.
        /// </summary>
        public void IndirectWriteI2CFpgaRegister(uint offset, byte[] data)
        {
            try
            {
                connector.Write((byte)fpgaAddress, (byte)indirectAddressOffset, offset);
                connector.Write((byte)fpgaAddress, (byte)indirectDataOffset, data);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("VcdI2Cdevice.IndirectWriteI2CFpgaRegister - {0}", e.Message));
            }
        }

        public byte[] IndirectReadI2CFpgaRegister(uint offset, int size)
        {
            try
            {
                connector.Write((byte)fpgaAddress, (byte)indirectAddressOffset, offset);
                return connector.ReadBuffer((byte)fpgaAddress, (byte)indirectDataOffset, size);
            }
            catch (Exception e)
            {
                throw new Exception(String.Format("VcdI2Cdevice.IndirectReadI2CFpgaRegister - {0}", e.Message));
            }
        }
       
        #endregion PublicMembers

        #region PrivateMemebrs
        /// <summary>
        /// If neither hif nor connector is set this returns 0 without touching hardware. On the
        /// connector path it reads four bytes and BitConverter assembles them in the machine's byte
        /// order.
        /// </summary>
        private uint ReadRegister(uint address)
        {
            uint regVal = 0;
            if (hif != null)
            {
                regVal = hif.HTreadUint(baseAddress + address);
            }
            else if(connector != null)
            {
                if (isDirectMode)
                {
                    regVal = BitConverter.ToUInt32(DirectReadI2CFpgaRegister(address, 4), 0);
                }
                else
                {
                    regVal = BitConverter.ToUInt32(IndirectReadI2CFpgaRegister(address, 4), 0);
                }
            }
            return regVal;
        }
       
        /// <summary>
        /// Mirrors ReadRegister. With neither hif nor connector set, the write is skipped without
        /// an error.
        /// </summary>
        private void WriteRegister(uint address, uint data)
        {
            try
            {
                if (hif != null)
                {
                    hif.HTwriteUint(baseAddress + address, data);
                }
                else if(connector != null)
                {
                    if (isDirectMode)
                    {
                        DirectWriteI2CFpgaRegister(address, BitConverter.GetBytes(data));
                    }
                    else
                    {
                        IndirectWriteI2CFpgaRegister(address, BitConverter.GetBytes(data));
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Takes at most six reads of the ready register: one immediate read and five more with a 1
        /// ms sleep after each. Only the exact value 1 counts as ready. A reading of all ones
        /// throws at once instead of being retried, and running out of retries returns false.
        /// </summary>
        private bool WaitForReady()
        {
            int maxRetries = 5;
            int retries = 0;
            try
            {
                uint ready = ReadRegister(this.I2C_Ready);
                if (ready == 0xFFFFFFFF)
                {
                    throw new Exception(String.Format("Read: {0:x8} data from: I2C_Ready register!", ready));
                }
                if (ready == 1)
                {
                    return true;
                }

                do
                {
                    retries++;
                    ready = ReadRegister(this.I2C_Ready);
                    Thread.Sleep(1);
                    if (ready == 0xFFFFFFFF)
                    {
                        throw new Exception(String.Format("Read: {0:x8} data from: I2C_Ready register!", ready));
                    }
                    if (ready == 1)
                    {
                        return true;
                    }
                } while (retries < maxRetries);
                return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void CheckStatusReg()
        {
            try
            {
                uint status = ReadRegister(this.I2C_Status);
                // The mask tests bits 30, 12 and 11. Bit 12 is checked before bit 11, so with both
                // set the address NAK is reported. Bit 30 set on its own enters the block but
                // raises nothing.
                if ((status & 0x40001800) != 0)
                {
                    if (BitsOperations.IsBitInHightLevel(status, 12))
                    {
                        throw new Exception(String.Format("Negative Address Acknowledge occurred! address: {0:X}", I2C_baseAddreess));
                    }
                    else
                    {
                        if (BitsOperations.IsBitInHightLevel(status, 11))
                        {
                            throw new Exception(String.Format("Negative Data Acknowledge occurred! address: {0:X}", I2C_baseAddreess));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Turns a false from WaitForReady into an exception, so callers only need to catch.
        /// </summary>
        private void CheckBusReady()
        {
            try
            {
                if (!WaitForReady())
                {
                    throw new Exception("The I2C bus is not ready!");
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        private void CheckDeviceStatus()
        {
            try
            {
                CheckStatusReg();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Ready is checked before status, so a status read only happens once the controller
        /// reports it has finished the command.
        /// </summary>
        private void CheckReadyAndStatus()
        {
            try
            {
                CheckBusReady();
                CheckStatusReg();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion PrivateMemebrs

        #region WriteToSlaveDevice
        /// <summary>
        /// Sends the offset byte followed by data. For example, data {0xAA, 0xBB}, offset 0x10 and
        /// size 2 stage the bytes {0x10, 0xAA, 0xBB} and put a count of 3 in the command. The count
        /// comes from size, not data.Length, so the two should agree.
        /// </summary>
        public void WriteDeviceByOffset(byte[] data, byte offset, byte size)
        {
            UInt32 data2WriteCmdRegAddress = this.I2C_Data_Write;
            UInt32 cmd = 0;
            int maxRetries = 3;
            int retry;
            Exception lastError = null;
            try
            {
                Byte[] totalData = new Byte[data.Length + 1];
                totalData[0] = offset;

                // With an empty data array only the offset byte is staged.
                // ReadDeviceByOffset(byte, byte) relies on this to set the slave's pointer.
                System.Buffer.BlockCopy(data, 0, totalData, 1, data.Length);
                UInt32[] data2writeUInt32 = Converter.ByteArrayToUin32Array(totalData);
                for (int i = 0; i < data2writeUInt32.Length; i++)
                {
                    // The controller's write-data registers sit at a 4-byte stride, one packed
                    // word per register.
                    WriteRegister(data2WriteCmdRegAddress, data2writeUInt32[i]);
                    data2WriteCmdRegAddress += 4;
                }
                // The data registers are loaded first, but the command is only written once the
                // controller is ready. Writing the command is what starts the transfer.
                CheckBusReady();
                cmd = BitsOperations.SetRegisterSubValue(cmd, I2C_baseAddreess & 0xFF, 24);
                cmd = BitsOperations.SetRegisterSubValue(cmd, size + 1u, 0);
                WriteRegister(I2C_Cmd, cmd);
                // Only the command is re-issued on failure, so the data registers keep the words
                // written above. After the third failure the command is written once more before
                // the last error is thrown.
                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(I2C_Cmd, cmd);
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends exactly size bytes from data with no offset byte in front. A data array shorter
        /// than size makes BlockCopy throw before anything is written to the controller.
        /// </summary>
        public void WriteDeviceByOffset(byte[] data, byte command, byte size, bool sendCmd)
        {
            UInt32 data2WriteCmdRegAddress = this.I2C_Data_Write;
            UInt32 cmd = 0;
            int maxRetries = 3;
            int retry;
            Exception lastError = null;
            try
            {
                Byte[] totalData = new Byte[size];

                System.Buffer.BlockCopy(data, 0, totalData, 0, size);
                UInt32[] data2writeUInt32 = Converter.ByteArrayToUin32Array(totalData);
                for (int i = 0; i < data2writeUInt32.Length; i++)
                {
                    WriteRegister(data2WriteCmdRegAddress, data2writeUInt32[i]);
                    data2WriteCmdRegAddress += 4;
                }
                CheckBusReady();
                cmd = BitsOperations.SetRegisterSubValue(cmd, I2C_baseAddreess & 0xFF, 24);
                cmd = BitsOperations.SetRegisterSubValue(cmd, size, 0);
                // With sendCmd the command byte goes into bits 16-23 and bit 15 is set. Otherwise
                // bit 15 is cleared, and the command field is left unset.
                if (sendCmd)
                {
                    cmd = BitsOperations.SetRegisterSubValue(cmd, command, 16);
                    cmd = BitsOperations.SetRegisterSubValue(cmd, 1, 15);
                }
                else
                {
                    cmd &= 0xFFFF7FFF;
                }
                WriteRegister(I2C_Cmd, cmd);
                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(I2C_Cmd, cmd);
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }

            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Sends a value of up to four bytes after an offset of offsetSize bytes, staged in a
        /// single data register. The bus is checked for ready before anything is written, and each
        /// retry rewrites both the data register and the command.
        /// </summary>
        public void WriteDeviceByOffset(uint data, uint offset, byte offsetSize, byte size)
        {
            uint DataMask = 1;
            int maxRetries = 3;
            int retry;
            Exception lastError = null;

            try
            {
                // Builds a mask of size*8 low ones. For size 2 the loop runs 15 times, turning 1
                // into 0xFFFF. For size 4 it gives 0xFFFFFFFF, and for size 0 the mask stays 1.
                for (int i = 0; i < (size * 8) - 1; i++)
                {
                    DataMask = (DataMask << 1) | 1;
                }
                // Offset bytes come first in the word, followed by the data. For example, data
                // 0x1234, size 2, offset 0x05 and offsetSize 1 give (0x1234 << 8) + 0x05 =
                // 0x123405.
                uint tmpCommand = (data & DataMask) << (offsetSize * 8);
                tmpCommand += (offset & 0xFFFF);
                CheckBusReady();

                WriteRegister(this.I2C_Data_Write, tmpCommand);
                // The byte count is offsetSize plus the low 4 bits of size, so the example above
                // sends 3 bytes to the address in bits 24-31.
                WriteRegister(I2C_Cmd, ((I2C_baseAddreess & 0xFF) * 0x1000000) + offsetSize + (uint)(size & 0xF));

                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(this.I2C_Data_Write, tmpCommand);
                        WriteRegister(I2C_Cmd, ((I2C_baseAddreess & 0xFF) * 0x1000000) + offsetSize + (uint)(size & 0xF));
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion WriteToSlaveDevice

        #region ReadToSlaveDevice

        /// <summary>
        /// Does a write-then-read. A zero-length write sends only the offset to set the slave's
        /// pointer, then a read command fetches size bytes. The result comes back as packed 32-bit
        /// words rather than bytes.
        /// </summary>
        public UInt32[] ReadDeviceByOffset(byte offset, byte size)
        {
            Byte[] data = new Byte[0];
            uint cmd = 0;
            UInt32 data2ReadCmdRegAddress = this.I2C_Data_Read;
            int readRegSize;
            UInt32[] readResult;
            int maxRetries = 3;
            int retry;
            Exception lastError = null;
            try
            {
                WriteDeviceByOffset(data, offset, (byte)data.Length);
                CheckBusReady();
                // Bit 0 of the address byte is set for the read. The count field holds the
                // requested byte count.
                cmd = BitsOperations.SetRegisterSubValue(cmd, ((I2C_baseAddreess | 1) & 0xFF), 24);
                cmd = BitsOperations.SetRegisterSubValue(cmd, size, 0);
                WriteRegister(I2C_Cmd, cmd);
                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(I2C_Cmd, cmd);
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }

                // Rounds up to whole registers. For example, size 6 reads two words, size 8 reads
                // two, and size 0 returns an empty array.
                readRegSize = size % 4 != 0 ? size / 4 + 1 : size / 4;
                readResult = new UInt32[readRegSize];
                for (int i = 0; i < readRegSize; i++)
                {
                    readResult[i] = ReadRegister(data2ReadCmdRegAddress);
                    data2ReadCmdRegAddress += 4;
                }
                return readResult;
            }

            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The offset write is issued without a ready or status check, and has no retry. Only the
        /// following read command is guarded.
        /// </summary>
        public UInt32 ReadDeviceByOffset(uint offset, byte offsetSize, byte size)
        {
            int maxRetries = 3;
            int retry;
            Exception lastError = null;
            try
            {

                // Only the low 16 bits of the offset are staged. The write command's count is
                // offsetSize, so 1 sends one offset byte and 2 sends two.
                WriteRegister(I2C_Data_Write, offset & 0xFFFF);
                WriteRegister(I2C_Cmd, ((I2C_baseAddreess & 0xFF) * 0x1000000) + offsetSize);
                CheckBusReady();
                // The read count is masked to 4 bits, yet only one read-data register is returned.
                // So at most four bytes of the result are visible.
                WriteRegister(I2C_Cmd, (((I2C_baseAddreess + 1) & 0xFF) * 0x1000000) + (uint)(size & 0xF));
                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(I2C_Cmd, (((I2C_baseAddreess + 1) & 0xFF) * 0x1000000) + (uint)(size & 0xF));
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }

                return ReadRegister(this.I2C_Data_Read);
            }

            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// This function reads the last offset or starts from offset 0 in case of 64k offset EEPROM.
        /// </summary>
        /// <param name="size">in bytes</param>
        public byte[] ReadBuffer(byte size)
        {
            uint cmd = 0;
            UInt32 data2ReadCmdRegAddress = this.I2C_Data_Read;
            int readRegSize;
            UInt32[] readRegResult;
            Byte[] resultInByteArray;
            Byte[] result;
            int maxRetries = 3;
            int retry;
            Exception lastError = null;
            try
            {
                // No offset is written first, so the slave returns data from wherever its internal
                // pointer currently stands.
                cmd = BitsOperations.SetRegisterSubValue(cmd, ((I2C_baseAddreess | 1) & 0xFF), 24);
                cmd = BitsOperations.SetRegisterSubValue(cmd, size, 0);
                CheckBusReady();
                WriteRegister(I2C_Cmd, cmd);
                for (retry = 0; retry < maxRetries; retry++)
                {
                    try
                    {
                        CheckReadyAndStatus();
                        break;
                    }
                    catch (Exception ex)
                    {
                        WriteRegister(I2C_Cmd, cmd);
                        lastError = ex;
                    }
                }
                if (retry == maxRetries)
                {
                    throw lastError;
                }

                // Reads whole registers and trims afterwards. For example, size 5 reads 2 words
                // into an 8-byte buffer and returns its first 5 bytes.
                readRegSize = size % 4 != 0 ? size / 4 + 1 : size / 4;
                readRegResult = new UInt32[readRegSize];
                resultInByteArray = new Byte[readRegSize * 4];

                for (int i = 0; i < readRegSize; i++)
                {
                    readRegResult[i] = ReadRegister(data2ReadCmdRegAddress);
                    data2ReadCmdRegAddress += 4;

                    // Each word is unpacked by Converter.UInt32ToByteArray into its own 4-byte
                    // slot, so byte order within a slot follows that helper.
                    System.Buffer.BlockCopy(Converter.UInt32ToByteArray(readRegResult[i]), 0, resultInByteArray, i * 4, 4);
                }
                result = new Byte[size];
                System.Buffer.BlockCopy(resultInByteArray, 0, result, 0, size);
                return result;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        #endregion ReadToSlaveDevice
    }
}
