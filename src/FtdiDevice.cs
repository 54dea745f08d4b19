/*
 * Drives an I2C bus through one high-speed FTDI channel using the native I2CWrapper calls, and
 * offers static helpers that list attached devices through FTDI2XX. A constructor fixes a device
 * number and a channel letter. Open walks the high-speed device list to the matching entry, opens
 * it by name, location and channel, then initialises it and sets clock, loopback and mode; Close
 * releases the handle. Every Write overload builds one byte array and passes it to Write(byte,
 * byte[]), which applies the doStop flag set by SendStop. The ReadBuffer and ReadUInt32 overloads
 * put the address with bit 0 set, plus any prefix bytes, in the shared writeControlBuffer before
 * I2C_Read, and a nonzero status from either path becomes an exception carrying the wrapper's
 * error text.
 */
using System;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using tutilities;
using System.Collections.Generic;
namespace Intel.GALDETRO.Services.I2C
{
    public class FtdiDevice : I2CInterface
    {
        /// <summary>
        /// Used twice in Open: as an upper bound checked against the number of high-speed devices,
        /// and as the list index the search must stop at.
        /// </summary>
        private int devNumber;
        /// <summary>
        /// Channel letter, "A" or "B", compared trimmed and case-insensitively with the channel
        /// string the driver reports for each device.
        /// </summary>
        private string ftdiChannel = string.Empty;
        /// <summary>
        /// Size of both the device-name buffer and the error-text buffer, and the length passed to
        /// the wrapper for each of them.
        /// </summary>
        private const uint MAX_NUM_ERROR_MESSAGE_CHARS = 100;
        private uint ftStatus;
        /// <summary>
        /// Starts at 0xFFFFFFFF so that the first increment in Open wraps it to 0, since uint
        /// arithmetic is unchecked by default.
        /// </summary>
        private uint hiSpeedDeviceIndex = 0xFFFFFFFF;
        private uint numHiSpeedDevices;
        private uint locationID;
        private uint hiSpeedDeviceType;
        /// <summary>
        /// Filled by the wrapper with a null-terminated ASCII name; Open keeps only the text before
        /// the first '\0'.
        /// </summary>
        private byte[] byteHiSpeedDeviceName = new byte[MAX_NUM_ERROR_MESSAGE_CHARS];
        private string hiSpeedDeviceName;
        private byte[] byteHiSpeedDeviceChannel = new byte[5];
        private string hiSpeedChannel;
        /// <summary>
        /// Zero means closed: Open returns at once when it is nonzero, and Close sets it back to
        /// zero.
        /// </summary>
        private IntPtr ftHandle = IntPtr.Zero;
        private bool bLoopBackState = false;
        private byte[] byteErrorMessage = new byte[MAX_NUM_ERROR_MESSAGE_CHARS];
        /// <summary>
        /// Scratch space shared by every transfer for the address byte and any prefix bytes, so two
        /// overlapping calls on one instance would overwrite each other's bytes.
        /// </summary>
        private byte[] writeControlBuffer = new byte[256];
        /// <summary>
        /// Both page counts are set to zero before every write, then passed by reference to
        /// I2C_Write.
        /// </summary>
        private FTC_PAGE_WRITE_DATA pageWriteData;
        /// <summary>
        /// Passed as the stop flag to every I2C_Write; it starts true and only SendStop changes it,
        /// and reads never consult it.
        /// </summary>
        private bool doStop = true;

        /// <summary>
        /// CHANNEL_0 gives device 0 on "A" and CHANNEL_1 gives device 1 on "B"; any other value
        /// leaves devNumber at 0 and the channel empty, which no reported channel will match.
        /// </summary>
        public FtdiDevice(FTDI_CHANNEL channel)
        {
            ftHandle = IntPtr.Zero;

            switch (channel)
            {
                case FTDI_CHANNEL.CHANNEL_0:
                    this.devNumber = 0;
                    this.ftdiChannel = "A";
                    break;
                case FTDI_CHANNEL.CHANNEL_1:
                    this.devNumber = 1;
                    this.ftdiChannel = "B";
                    break;
            }
        }

        /// <summary>
        /// Even numbers take channel "A" and odd ones "B", e.g. 3 gives "B"; a negative odd number
        /// also gives "B" because its remainder is -1, not 0.
        /// </summary>
        public FtdiDevice(int deviceNumber)
        {
            ftHandle = IntPtr.Zero;
            this.devNumber = deviceNumber;
            if (deviceNumber % 2 == 0)
            {
                ftdiChannel = "A";
            }
            else {
                ftdiChannel = "B";
            }
        }


        /// <summary>
        /// Returns positions in the array from GetDevicesPropertieValues, which follows the
        /// driver's device-list order. With values ["Board A", "Board B"], a partial search for
        /// "Board" gives [0, 1], and an exact search for "Board B" gives [1].
        /// </summary>
        public static List<Int32> FindDevicesByPropertyValue(string property, string properyValue,
                                                                bool isPartialString)
        {
            List<Int32> deviceIndexs = new List<int>();
            // Holds null when the property name is not one of the two the helper handles.
            string[] values = GetDevicesPropertieValues(property);

            for (int i = 0; i < values.Length; i++)
            {
                if (isPartialString)
                {
                    if (values[i].Contains(properyValue))
                    {
                        deviceIndexs.Add(i);
                    }
                }
                else
                {
                    if (values[i].Equals(properyValue))
                    {
                        deviceIndexs.Add(i);
                    }
                }
            }
            return deviceIndexs;
        }

        /// <summary>
        /// Throws when the device count can't be read or is zero. It fills one string per listed
        /// device from "Description" or "SerialNumber" only; any other name, or a failing
        /// GetDeviceList, returns null.
        /// </summary>
        public static string[] GetDevicesPropertieValues(string propertieName)
        {
            string[] deviceParameters = null;
            FTDI2XX.FT_DEVICE_INFO_NODE[] ftdiDeviceList = null;
            UInt32 ftdiDeviceCount = 0;
            FTDI2XX ftdiInterface = new FTDI2XX();

            FTDI2XX.FT_STATUS ftStatus = ftdiInterface.GetNumberOfDevices(ref ftdiDeviceCount);
            if (ftStatus != FTDI2XX.FT_STATUS.FT_OK)
            {
                throw new Exception("Cannot get number of FTDI devices");
            }
            if (ftdiDeviceCount == 0)
            {
                throw new Exception("Cannot find connected FTDI devices");
            }

            // Sized to the count just read, so the list call has one node per device.
            ftdiDeviceList = new FTDI2XX.FT_DEVICE_INFO_NODE[ftdiDeviceCount];

            // Populate our device list
            ftStatus = ftdiInterface.GetDeviceList(ftdiDeviceList);
            if (ftStatus == FTDI2XX.FT_STATUS.FT_OK)
            {
                deviceParameters = new string[ftdiDeviceList.Length];
                switch (propertieName)
                {
                    case "Description":

                        for (int i = 0; i < ftdiDeviceList.Length; i++)
                        {
                            deviceParameters[i] = ftdiDeviceList[i].Description;
                        }
                        break;
                    case "SerialNumber":
                        for (int i = 0; i < ftdiDeviceList.Length; i++)
                        {
                            deviceParameters[i] = ftdiDeviceList[i].SerialNumber;
                        }

                        break;
                }

            }
            return deviceParameters;
        }



        #region ISMBusConnector Members

        public void Lock()
        {
            // Lock
        }

        public void Unlock()
        {
            // UnLock
        }

        /// <summary>
        /// The clock is fixed in Open, so both clock accessors always throw NotSupportedException.
        /// </summary>
        public void SetClock(int inKhz)
        {
            throw new NotSupportedException();
        }

        public int GetClock()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only stores the flag; it applies to writes made after this call, and callers that turn
        /// it off must turn it back on themselves.
        /// </summary>
        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
        }

        #endregion

        #region ISMBusConnector Members


        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Must run before any transfer, because every read and write uses the handle stored here;
        /// a second call while open does nothing.
        /// </summary>
        public void Open()
        {
            try
            {
                // Make sure we aren't already open.
                if (ftHandle != IntPtr.Zero)
                {
                    return;
                }

                // Setup for High-Speed Device
                ftStatus = I2CWrapper.I2C_GetNumHiSpeedDevices(ref numHiSpeedDevices);

                // Runs before the status test, so devNumber 2 with two devices throws here,
                // whatever the query returned.
                if (this.devNumber >= numHiSpeedDevices)
                {
                    throw new Exception(String.Format("Incorrect device number it should be < {0} ", numHiSpeedDevices));
                }

                // A failed count query or zero devices falls through to the final "Can not find"
                // exception.
                if (ftStatus == 0 && numHiSpeedDevices > 0)
                {
                    hiSpeedDeviceIndex = 0xFFFFFFFF;
                    // Look at each High-Speed Channel until the requested channel is found.
                    do
                    {
                        hiSpeedDeviceIndex++;

                        // The loop ends when a query fails, when the index reaches the count, or
                        // at the first index equal to devNumber whose channel matches; e.g.
                        // devNumber 1 on "B" skips index 0 and stops at 1 if its channel reads
                        // "B". The name, locationID and hiSpeedChannel left by the last query are
                        // what gets opened.
                        ftStatus = I2CWrapper.I2C_GetHiSpeedDeviceNameLocIDChannel(hiSpeedDeviceIndex,
                                    byteHiSpeedDeviceName, MAX_NUM_ERROR_MESSAGE_CHARS, ref locationID,
                                    byteHiSpeedDeviceChannel, 5, ref hiSpeedDeviceType);

                        if (ftStatus == 0)
                        {
                            // The channel buffer is null-terminated, so only the text before the
                            // first '\0' is kept.
                            hiSpeedChannel = System.Text.Encoding.ASCII.GetString(byteHiSpeedDeviceChannel);
                            hiSpeedChannel = hiSpeedChannel.Substring(0, hiSpeedChannel.IndexOf('\0'));
                        }

                    } while ((ftStatus == 0) &&
                            ((hiSpeedDeviceIndex < numHiSpeedDevices) && ((hiSpeedChannel != null && hiSpeedChannel.Trim().ToLower() != this.ftdiChannel.Trim().ToLower())
                            || this.hiSpeedDeviceIndex != this.devNumber)));

                    // Save the device name so we don't need another list command and so we know we have a valid name.
                    hiSpeedDeviceName = System.Text.Encoding.ASCII.GetString(byteHiSpeedDeviceName);
                    hiSpeedDeviceName = hiSpeedDeviceName.Substring(0, hiSpeedDeviceName.IndexOf('\0'));

                    // Writes the new handle into ftHandle, and a nonzero status throws before any
                    // setup is done.
                    if (I2CWrapper.I2C_OpenHiSpeedDevice(hiSpeedDeviceName, locationID, hiSpeedChannel, ref ftHandle) != 0)
                    {
                        throw new Exception("Can not open FTDI device!");
                    }

                    if (ftHandle != IntPtr.Zero)
                    {
                        // On init failure Close clears the handle, so a later Open searches and
                        // opens afresh instead of returning early.
                        if (I2CWrapper.I2C_InitDevice(ftHandle, 299) != 0)
                        {
                            Close();
                            throw new Exception("Can not Init FTDI device!");
                        }
                    }

                    UInt32 actualClockValue = 0;

                    // FT2232H: Turn clock /5 off so we can clock at 30 MHz instead of 6 MHz.
                    I2CWrapper.I2C_TurnOffDivideByFiveClockingHiSpeedDevice(this.ftHandle);

                    // Set the clock frequency we dictated.
                    I2CWrapper.I2C_SetClock(ftHandle, 299, ref actualClockValue);

                    // Set the loopback state.
                    I2CWrapper.I2C_SetLoopback(ftHandle, bLoopBackState);

                    I2CWrapper.I2C_SetMode(ftHandle, 4u);

                }
                else
                {
                    // Cannot find any device.
                    throw new Exception("Can not find connected FTDI device!");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Acts only on a nonzero handle, so repeated calls are harmless; resetting the handle lets
        /// Open run again.
        /// </summary>
        public void Close()
        {
            // Close the device.
            if (ftHandle != IntPtr.Zero)
            {
                I2CWrapper.I2C_Close(ftHandle);
                ftHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Prefixes the offset and copies the first size bytes, e.g. offset 0x10, data {1, 2, 3},
        /// size 2 sends {0x10, 1, 2}; a size larger than data.Length makes BlockCopy throw.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {
            // Transmit data.
            byte[] writeData = new byte[size + 1];
            writeData[0] = offset;

            Buffer.BlockCopy(data, 0, writeData, 1, size);

            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            byte[] writeData = new byte[data.Length + 1];
            writeData[0] = offset;
            Buffer.BlockCopy(data, 0, writeData, 1, data.Length);
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// BitConverter uses machine byte order, so on a little-endian host 0x11223344 goes out as
        /// {offset, 0x44, 0x33, 0x22, 0x11}.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, uint data)
        {
            byte[] writeData = new byte[1 + sizeof(uint)];
            writeData[0] = offset;
            byte[] dataSequence = BitConverter.GetBytes(data);

            Buffer.BlockCopy(dataSequence, 0, writeData, 1, dataSequence.Length);
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void Write(byte deviceAddress, byte offset, byte data)
        {
            byte[] writeData = new byte[2];
            writeData[0] = offset;
            writeData[1] = data;
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends the offset alone as a one-byte payload.
        /// </summary>
        public void Write(byte deviceAddress, byte offset)
        {
            byte[] writeData = new byte[1];
            writeData[0] = offset;
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Every Write overload ends here. The address goes out as given, with bit 0 untouched,
        /// whereas the reads set bit 0. A nonzero status is raised with the address in two hex
        /// digits and the wrapper's text.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            // Transmit data.
            try
            {
                writeControlBuffer[0] = deviceAddress;  //Adress

                // Write sequence
                this.pageWriteData.NumPages = 0;
                this.pageWriteData.NumBytesPerPage = 0;
                ftStatus = I2CWrapper.I2C_Write(ftHandle, writeControlBuffer, 1, true, 10, this.doStop, 2, wtData, (uint)wtData.Length, true, 10, ref this.pageWriteData);
                if (ftStatus != 0)
                {
                    throw new Exception(String.Format("FTDI Tx: Address {0:x2} , {1}", deviceAddress, GetErrorCodeString(ftStatus)));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies only the first size bytes, so a larger size than wtData.Length throws in
        /// BlockCopy before any transfer.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] writeBuffer = new byte[size];
            Buffer.BlockCopy(wtData, 0, writeBuffer, 0, size);
            try
            {
                Write(deviceAddress, writeBuffer);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds six bytes: command, offset, then the four bytes of data in machine order; the
        /// register accessor in this document uses it.
        /// </summary>
        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] writeData = new byte[2 + sizeof(uint)];
            writeData[0] = command;
            writeData[1] = offset;
            byte[] dataSequence = BitConverter.GetBytes(data);

            Buffer.BlockCopy(dataSequence, 0, writeData, 2, dataSequence.Length);
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends one byte with no offset in front of it.
        /// </summary>
        public void WriteByte(byte deviceAddress, byte data)
        {
            byte[] writeData = new byte[1];
            writeData[0] = data;
            try
            {
                Write(deviceAddress, writeData);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Control bytes are the address with bit 0 set and the offset, e.g. 0xA0 and 0x10 give
        /// {0xA1, 0x10}; exactly size bytes are returned.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {
            byte[] readData = new byte[size];

            try
            {

                writeControlBuffer[0] = (byte)(deviceAddress | 1);  // Device address with Read bit setted
                writeControlBuffer[1] = offset;
                ftStatus = I2CWrapper.I2C_Read(ftHandle, writeControlBuffer, 2, true, 10, 2, readData, (uint)size);
                if (ftStatus != 0)
                {
                    throw new Exception(String.Format("FTDI Rx: Address {0:x2} , {1}", deviceAddress, GetErrorCodeString(ftStatus)));
                }
                return readData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sizes above 4 throw. Size 4 converts directly, and smaller reads are copied into a
        /// zeroed four-byte array, so on a little-endian host {0x34, 0x12} with size 2 gives
        /// 0x1234.
        /// </summary>
        public UInt32 ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            byte[] readData;
            byte[] data = new byte[4];
            try
            {
                // Validating that the size specifide is supported
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                readData = ReadBuffer(deviceAddress, offset, size);
                if (size == 4)
                {
                    return BitConverter.ToUInt32(readData, 0);
                }
                else
                {
                    Buffer.BlockCopy(readData, 0, data, 0, size);
                    return BitConverter.ToUInt32(data, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, int size)
        {
            byte[] readData;
            byte[] data = new byte[4];
            try
            {
                // Validating that the size specifide is supported
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                readData = ReadBuffer(deviceAddress, size);
                if (size == 4)
                {
                    return BitConverter.ToUInt32(readData, 0);
                }
                else
                {
                    Buffer.BlockCopy(readData, 0, data, 0, size);
                    return BitConverter.ToUInt32(data, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The prefix shares the 256-byte control buffer with the address byte, so wtBuffer can
        /// hold at most 255 bytes; a longer one makes BlockCopy throw.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] readData = new byte[size];

            try
            {
                writeControlBuffer[0] = (byte)(deviceAddress | 1);  // Device address with Read bit setted
                Buffer.BlockCopy(wtBuffer, 0, writeControlBuffer, 1, wtBuffer.Length);
                ftStatus = I2CWrapper.I2C_Read(ftHandle, writeControlBuffer, (uint)(wtBuffer.Length + 1), true, 10, 2, readData, (uint)size);
                if (ftStatus != 0)
                {
                    throw new Exception(String.Format("FTDI Rx: Address {0:x2} , {1}", deviceAddress, GetErrorCodeString(ftStatus)));
                }
                return readData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public UInt32 ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] readData;
            byte[] data = new byte[4];
            try
            {
                // Validating that the size specifide is supported
                if (size > 4)
                {
                    throw new Exception("Size cannot be > 4");
                }
                readData = ReadBuffer(deviceAddress, size, wtBuffer);
                if (size == 4)
                {
                    return BitConverter.ToUInt32(readData, 0);
                }
                else
                {
                    Buffer.BlockCopy(readData, 0, data, 0, size);
                    return BitConverter.ToUInt32(data, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends address, command and offset as three control bytes. There is no explicit size
        /// check here: more than 4 bytes makes the copy into the four-byte array throw, and fewer
        /// are zero-padded as in the other ReadUInt32 overloads.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            byte[] readData = new byte[size];
            byte[] data = new byte[4];

            try
            {
                writeControlBuffer[0] = (byte)(deviceAddress | 1);  // Device address with Read bit setted
                writeControlBuffer[1] = command;
                writeControlBuffer[2] = offset;
                ftStatus = I2CWrapper.I2C_Read(ftHandle, writeControlBuffer, 3, true, 10, 2, readData, (uint)size);
                if (ftStatus != 0)
                {
                    throw new Exception(String.Format("FTDI Rx: Address {0:x2} , {1}", deviceAddress, GetErrorCodeString(ftStatus)));
                }
                if (readData.Length == 4)
                {
                    return BitConverter.ToUInt32(readData, 0);
                }
                else
                {
                    Buffer.BlockCopy(readData, 0, data, 0, readData.Length);
                    return BitConverter.ToUInt32(data, 0);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            byte[] readData = new byte[size];
            try
            {
                writeControlBuffer[0] = (byte)(deviceAddress | 1);  // Device address with Read bit setted
                ftStatus = I2CWrapper.I2C_Read(ftHandle, writeControlBuffer, 1, true, 10, 2, readData, (uint)size);
                if (ftStatus != 0)
                {
                    throw new Exception(String.Format("FTDI Rx: Address {0:x2} , {1}", deviceAddress, GetErrorCodeString(ftStatus)));
                }
                return readData;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public byte ReadByte(byte deviceAddress)
        {
            try
            {
                byte[] readData;
                readData = ReadBuffer(deviceAddress, 1);
                return readData[0];
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Reads all four bytes, applies the AND mask and then the OR mask, and writes the result
        /// back as a separate transfer. For example, 0xFF00 with andMask 0xF0FF and orMask 0x0001
        /// becomes 0xF001.
        /// </summary>
        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, UInt32 andMask, UInt32 orMask)
        {
            {
                try
                {
                    UInt32 data = ReadUInt32(deviceAddress, offset, 4);
                    data &= andMask;
                    data |= orMask;
                    Write(deviceAddress, offset, data);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }

        #endregion

        /// <summary>
        /// Asks the wrapper for English text into byteErrorMessage and keeps the text up to the
        /// first '\0'; the status argument is reused to hold the result of this lookup.
        /// </summary>
        private string GetErrorCodeString(uint ftStatus)
        {
            string errorMessage = String.Empty;
            try
            {
                ftStatus = I2CWrapper.I2C_GetErrorCodeString("EN", ftStatus, byteErrorMessage, MAX_NUM_ERROR_MESSAGE_CHARS);
                errorMessage += System.Text.Encoding.ASCII.GetString(byteErrorMessage);
                errorMessage = errorMessage.Substring(0, errorMessage.IndexOf('\0'));
                return errorMessage;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
