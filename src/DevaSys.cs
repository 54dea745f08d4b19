/*
 * Implements the I2C interface on top of a DevasysCore adapter object, to which each transfer is
 * handed as one buffer with its length and device address. Write overloads prepend an offset, or a
 * command and offset, before calling WriteBuffer. Reads optionally write an offset or a buffer
 * first, may sleep for the configured delay, and then call the core's ReadBuffer. Whether a write
 * ends with a stop is a flag kept here and pushed to the core through DoStop or SendStop; the read
 * overloads taking doStopAfterOffsetWrite change it for their first write only. Static helpers
 * query attached adapters by index, creating a core per query and calling Init and UnInit around
 * the IO address and serial number reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Intel.GALDETRO.Services.I2C
{
    public class DevaSys : I2CInterface
    {
        #region Fields
        /// <summary>
        /// The adapter that all transfers go through; it can be swapped through DeVaSysCore.
        /// </summary>
        private DevasysCore _hif;
        /// <summary>
        /// Copy of the stop setting last passed to the core.
        /// </summary>
        private bool doStop;
        /// <summary>
        /// Delay in milliseconds slept between the write and the read in the reads that check it; 0
        /// means no sleep. Both the SetDelayAdterOffsetWrite property and _SetDelayAfterOffsetWrite
        /// set it.
        /// </summary>
        private int setDelayAdterOffsetWrite;
        #endregion
		
        #region Constructors

        /// <summary>
        /// Uses adapter index 0.
        /// </summary>
        public DevaSys():this(0){}

        /// <summary>
        /// Creates the core for the given adapter index and initializes it at once through Open, so
        /// a failing Init makes the constructor throw.
        /// </summary>
        public DevaSys(int deviceNumber)
        {
            setDelayAdterOffsetWrite = 0;
            try
            {
                _hif = new DevasysCore(deviceNumber);

                Open();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Takes an existing core and rejects null. Unlike the index constructor, it does not call
        /// Open, so the caller decides whether the core is initialized.
        /// </summary>
        public DevaSys(DevasysCore _hif)
        {
            if (_hif == null)
            {
                throw new Exception("I2C.Core.DevasysCore can not be NULL!");
            }
            this._hif = _hif;
            setDelayAdterOffsetWrite = 0;
        } 
        #endregion
		#region Public Static Methods

        /// <summary>
        /// Any exception while creating a core is read as no adapters and returns 0. Otherwise the
        /// count comes from the core without Init being called.
        /// </summary>
        public static byte GetNumberOfConnectedDevices()
        {
            DevasysCore hif= null;
            try
            {
                hif = new DevasysCore();
            }
            catch (Exception)
            {
                return 0;
            }

            return hif.GetDeviceCount();
        }

        /// <summary>
        /// The IO address is bits 16 to 19 of the port value: for 0x000A1234, the mask 0xF0000
        /// leaves 0xA0000, and shifting right by 16 gives 10. A negative index throws before any
        /// core exists. Once a core has been created, finally releases it with UnInit, also when
        /// Init or the port read throws.
        /// </summary>
        public static byte GetDeviceIOaddressByNumber(int device)
        {
            DevasysCore hif = null;
            if (device < 0)
            {
                throw new Exception(string.Format("Wrong input {0} for DevaSys::GetDeviceIOaddressByNumber function", device));
            }

            try
            {
                hif = new DevasysCore(device);
                hif.Init();
                return (byte)((hif.ReadIoPorts() & 0xF0000) >> 16);
            }

            catch (Exception exp)
            {
                throw exp;
            }
            finally
            {
                if (hif != null)
                {
                    hif.UnInit();
                }
            }
        }

        /// <summary>
        /// Same create, Init, query and UnInit pattern as the IO address query, returning the
        /// serial text from the core.
        /// </summary>
        public static string GetDeviceSerialNumber(int device)
        {
            DevasysCore hif = null;
            if (device < 0)
            {
                throw new Exception(string.Format("Wrong input {0} for DevaSys::GetDeviceSerialNumber function", device));
            }

            try
            {
                hif = new DevasysCore(device);
                hif.Init();
                StringBuilder _serial = hif.GetSeralID();
                return _serial.ToString();
            }

            catch (Exception exp)
            {
                throw exp;
            }

            finally
            {
                if (hif != null)
                {
                    hif.UnInit();
                }
            }
        }

        /// <summary>
        /// Compares each index's IO address with ioAddress and returns a new core for the first
        /// match, without calling Init on it, or null when nothing matches. The loop condition
        /// calls GetNumberOfConnectedDevices again on each pass. An exception from any single query
        /// ends the search and propagates.
        /// </summary>
        public static DevasysCore FindDeviceByIOaddress(byte ioAddress)
        {
            try
            {
                for (int i = 0; i < DevaSys.GetNumberOfConnectedDevices(); i++)
                {
                    if (DevaSys.GetDeviceIOaddressByNumber(i) == ioAddress)
                    {
                        return new DevasysCore(i);
                    }
                }
                return null;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Unlike the search, a failure for one index is swallowed and that index is skipped. The
        /// list can therefore be shorter than the device count, and its positions need not match
        /// adapter indexes. Each entry is the address byte as a decimal string, such as "10".
        /// </summary>
        public static List<String> GetIOAddresses()
        {
            List<String> lst = new List<String>();
            try
            {
                String _ioAdd;
                for (int i = 0; i < DevaSys.GetNumberOfConnectedDevices(); i++)
                {
                    try
                    {
                        _ioAdd = DevaSys.GetDeviceIOaddressByNumber(i).ToString();
                        lst.Add(_ioAdd);
                    }
                    catch (Exception)
                    {

                    }
                }

                return lst;
            }
            catch(Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Same skipping rule as GetIOAddresses, applied to serial numbers.
        /// </summary>
        public static List<String> GetSerailNumbers()
        {
            List<String> lst = new List<String>();
            try
            {
                String serial;
                for (int i = 0; i < DevaSys.GetNumberOfConnectedDevices(); i++)
                {
                    try
                    {
                        serial = DevaSys.GetDeviceSerialNumber(i);
                        lst.Add(serial);
                    }
                    catch (Exception)
                    {

                    }
                }
                return lst;
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }



        #endregion
        #region Properties

        /// <summary>
        /// Write-only. It stores the flag and passes it to the core at once, so it affects every
        /// later transfer until changed.
        /// </summary>
        public bool DoStop
        {
            set
            {
                doStop = value;
                _hif.DoStop(doStop);
            }
        }

        /// <summary>
        /// Replacing the core here neither opens the new one nor closes the old one.
        /// </summary>
        public DevasysCore DeVaSysCore
        {
            get { return _hif; }
            set { _hif = value; }
        }

        /// <summary>
        /// Values go straight to Thread.Sleep in the reads that check them. A negative value other
        /// than -1 makes Thread.Sleep throw ArgumentOutOfRangeException, and -1 waits forever.
        /// </summary>
        public int SetDelayAdterOffsetWrite
        {
            get { return setDelayAdterOffsetWrite; }
            set { setDelayAdterOffsetWrite = value; }
        }
        #endregion

        #region Open & Close

        /// <summary>
        /// Only calls the core's Init; the index constructor has already done this once.
        /// </summary>
        public void Open()
        {
            try
            {
                _hif.Init();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Only calls the core's UnInit; the core object stays referenced.
        /// </summary>
        public void Close()
        {
            try
            {
                _hif.UnInit();
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion // Open & Close

        #region Private Methods

        /// <summary>
        /// Returns a zero-filled array of the requested length.
        /// </summary>
        private byte[] CreateBuffer(int size)
        {
            return new byte[size];
        }

        #endregion // Private Methods

        #region Write

        #region Write with offset

        /// <summary>
        /// The buffer holds the offset and all of data, but WriteBuffer is given size + 1 as the
        /// length. With 8 data bytes and size 3, the 9-byte buffer is passed with length 4.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Byte[] data, int size)
        {
            byte[] tmpBuf = CreateBuffer(data.Length + 1);
            tmpBuf[0] = offset;
            try
            {
                Buffer.BlockCopy(data, 0, tmpBuf, 1, data.Length);
                _hif.WriteBuffer(tmpBuf, (size + 1), deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Buffer.BlockCopy needs an array of primitives; all of its bytes are sent, in machine
        /// order.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Array data)
        {
            // An int[] of two elements has a ByteLength of 8, so a 9-byte buffer is sent with the
            // offset first.
            byte[] tmpBuf = new byte[Buffer.ByteLength(data) + 1];
            tmpBuf[0] = offset;
            try
            {
                Buffer.BlockCopy(data, 0, tmpBuf, 1, Buffer.ByteLength(data));
                _hif.WriteBuffer(tmpBuf, tmpBuf.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Sends the offset followed by the whole array; the length passed is data.Length + 1.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Byte[] data)
        {
            byte[] tmpBuf = new byte[data.Length + 1];

            tmpBuf[0] = offset;
            try
            {
                Buffer.BlockCopy(data, 0, tmpBuf, 1, data.Length);
                _hif.WriteBuffer(tmpBuf, tmpBuf.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Six bytes: command, offset, then the bytes returned by
        /// tutilities.Converter.Int32ToByteArray with its flag set to true.
        /// </summary>
        public void Write(Byte deviceAddress, Byte command, Byte offset, Int32 data)
        {
            Byte[] buffer = new Byte[6];

            buffer[0] = command;
            buffer[1] = offset;
            byte[] tmpBuf = tutilities.Converter.Int32ToByteArray(data, true);
            try
            {
                Buffer.BlockCopy(tmpBuf, 0, buffer, 2, tmpBuf.Length);
                _hif.WriteBuffer(buffer, buffer.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Same six-byte layout as the Int32 overload, but the value bytes come from BitConverter
        /// in machine byte order.
        /// </summary>
        public void Write(Byte deviceAddress, Byte command, Byte offset, UInt32 data)
        {
            Byte[] buffer = new Byte[6];
            buffer[0] = command;
            buffer[1] = offset;

            Byte[] tmpBuf = System.BitConverter.GetBytes(data);
            try
            {
                Buffer.BlockCopy(tmpBuf, 0, buffer, 2, tmpBuf.Length);
                _hif.WriteBuffer(buffer, buffer.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The value is cast to int and converted by the same Converter call as the Int32 command
        /// overload. An unchecked cast keeps all 32 bits, so 0xFFFFFFFF becomes -1 and the
        /// converter sees the same bit pattern.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, UInt32 data)
        {
            byte[] tmpBuf = new byte[5];
            tmpBuf[0] = offset;
            byte[] _tmpBuf = tutilities.Converter.Int32ToByteArray((int)data, true);
            try
            {
                Buffer.BlockCopy(_tmpBuf, 0, tmpBuf, 1, _tmpBuf.Length);
                _hif.WriteBuffer(tmpBuf, tmpBuf.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Two bytes: offset, then data.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset, Byte data)
        {
            Byte[] tmpBuf = new Byte[2];

            tmpBuf[0] = offset;
            tmpBuf[1] = data;
            try
            {
                _hif.WriteBuffer(tmpBuf, tmpBuf.Length, deviceAddress);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Sends the offset alone; the offset reads call this before reading.
        /// </summary>
        public void Write(Byte deviceAddress, Byte offset)
        {
            byte[] tmpBuf = new byte[1];

            tmpBuf[0] = offset;
            try
            {
                _hif.WriteBuffer(tmpBuf, tmpBuf.Length, deviceAddress);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion

        #region Write without offset

        /// <summary>
        /// An empty array returns without calling the core, so no transfer takes place and the
        /// wtBuffer reads go straight to their read. A null array throws when its Length is read.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            try
            {
                if (wtData.Length == 0)
                {
                    return;
                }
                _hif.WriteBuffer(wtData, wtData.Length, deviceAddress);
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Passes size unchanged with no empty check, so a length of 0 still reaches the core.
        /// </summary>
        public void Write(Byte deviceAddress, Byte[] wtData, int size)
        {
            try
            {
                _hif.WriteBuffer(wtData, size, deviceAddress);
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
        /// Writes the offset with the current stop setting, then reads size bytes, with no delay in
        /// between even when one is configured.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, Byte offset, int size)
        {
            try
            {
                Write(deviceAddress, offset);
                return (_hif.ReadBuffer(size, deviceAddress));
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// The offset write ends with a stop only when doStopAfterOffsetWrite is set. Stop is then
        /// turned back on before the read, or when the offset write fails, so later transfers end
        /// normally.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, Byte offset, int size, bool doStopAfterOffsetWrite)
        {
            try
            {
                DoStop = doStopAfterOffsetWrite;
                Write(deviceAddress, offset);
                // Stop is set back on whatever it was before the call, so a caller that had turned
                // it off finds it on afterwards. No delay is applied in this overload.
                DoStop = true;
                return (_hif.ReadBuffer(size, deviceAddress));
            }
            catch (Exception exp)
            {
                DoStop = true;
                throw exp;
            }
        }

        #endregion

        #region Read with Wt buffer

        /// <summary>
        /// An empty wtBuffer skips the write and leaves a plain read; no delay is applied.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, int size, Byte[] wtBuffer)
        {
            try
            {
                Write(deviceAddress, wtBuffer);
                return (_hif.ReadBuffer(size, deviceAddress));
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        #endregion
        #region Read Without WT Buffer

        /// <summary>
        /// Direct read with no prior write and no delay.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, int size)
        {
            try
            {
                return (_hif.ReadBuffer(size, deviceAddress));
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Set SetDelayAdterOffsetWrite to a nonzero value for a wait in milliseconds between the
        /// write and the read. DoStop is turned back on after an exception too.
        /// </summary>
        public Byte[] ReadBuffer(Byte deviceAddress, int size, Byte[] wtBuffer, bool doStopAfterOffsetWrite)
        {
            try
            {
                DoStop = doStopAfterOffsetWrite;
                Write(deviceAddress, wtBuffer);
                // Stop is restored before the sleep, so the delay separates the write from the
                // read under the normal stop setting.
                DoStop = true;
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (_hif.ReadBuffer(size, deviceAddress));
                
            }
            catch (Exception exp)
            {
                DoStop = true;
                throw exp;
            }
        }
      
        #endregion
        #endregion

        #region Read with Wait Time

        /// <summary>
        /// No range check on size here. The value is built by
        /// tutilities.Converter.ByteArrayToUInt32 from however many bytes the core returns.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, Byte command, Byte offset, int size)
        {
            try
            {
                // Binds to the offset/byte overload, so command and offset go out as one two-byte
                // write.
                Write(deviceAddress, command, offset);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (tutilities.Converter.ByteArrayToUInt32(_hif.ReadBuffer(size, deviceAddress)));

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
        #endregion

        #region Read Int32

        /// <summary>
        /// Writes wtBuffer (skipped if it is empty), sleeps for the configured delay if it is
        /// nonzero, then converts the bytes read.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, int size, Byte[] wtBuffer)
        {
            try
            {
                Write(deviceAddress, wtBuffer);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (tutilities.Converter.ByteArrayToUInt32(_hif.ReadBuffer(size, deviceAddress)));

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// Reads without any prior write. Sizes below 0 or above 4 are rejected before the core is
        /// called, and 0 passes the check.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, int size)
        {
            try
            {
                if (size < 0 || size > 4)
                {
                    throw new Exception("Size should be > 0 && <=4!");
                }
                return (tutilities.Converter.ByteArrayToUInt32(_hif.ReadBuffer(size, deviceAddress)));

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// ReadModifyWriteUInt32 uses this with size 4, so the configured delay also applies
        /// between its offset write and its read.
        /// </summary>
        public UInt32 ReadUInt32(Byte deviceAddress, Byte offset, int size)
        {
            try
            {
                Write(deviceAddress, offset);
                if (setDelayAdterOffsetWrite != 0)
                {
                    Thread.Sleep(setDelayAdterOffsetWrite);
                }
                return (tutilities.Converter.ByteArrayToUInt32(_hif.ReadBuffer(size, deviceAddress)));

            }
            catch (Exception exp)
            {
                throw exp;
            }
        }


        #endregion // Read

        #region Read-Modify-Write

        /// <summary>
        /// Reads four bytes at offset, keeps only the bits set in andMask, sets the bits in orMask,
        /// and writes the result back through the offset/UInt32 overload. For 0x12345678 with
        /// andMask 0xFFFF00FF and orMask 0x00002100, the AND gives 0x12340078 and the OR gives
        /// 0x12342178.
        /// </summary>
        public void ReadModifyWriteUInt32(Byte deviceAddress, Byte offset, UInt32 andMask, UInt32 orMask)
        {
            UInt32 readVal = 0;
            try
            {
                readVal = ReadUInt32(deviceAddress, offset, 0x4 );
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

        #region Not Implemented Methods

        /// <summary>
        /// Lock and Unlock do nothing, and SetClock and GetClock throw NotSupportedException, so
        /// the adapter's rate is not set through this class.
        /// </summary>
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
        #endregion

        #region implementation of Ii2c Interface
        /// <summary>
        /// Same effect as setting DoStop: stores the flag and passes it to the core.
        /// </summary>
        public void SendStop(bool doStop)
        {
            this.doStop = doStop;
            _hif.DoStop(doStop);
        }

        /// <summary>
        /// Sets the same field as the SetDelayAdterOffsetWrite property.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            this.setDelayAdterOffsetWrite = timeInMilliSec;
        }

        #endregion

        public void WriteByte(byte deviceAddress, byte data)
        {
            try
            {
                // Binds to the offset-only overload, so data goes out as a single byte with
                // nothing prepended.
                Write(deviceAddress, data);
            }

            catch (Exception exp)
            {
                throw exp;
            }
        }

        /// <summary>
        /// One-byte read straight from the core, with no offset write and no delay.
        /// </summary>
        public byte ReadByte(byte deviceAddress)
        {
            try
            {
                byte[] rdBuffer = _hif.ReadBuffer(1, deviceAddress);
                return rdBuffer[0];
            }
            catch (Exception exp)
            {
                throw exp;
            }
        }
    }
}
