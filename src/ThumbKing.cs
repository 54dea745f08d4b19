/*
 * Drives an I2C bus through port index 1 of an FTDI device obtained from the hardware device
 * manager. Each transaction is built from start, byte-with-ACK-check, data-read and stop commands
 * on that port, then sent with SendCommandToDevice. Every write and read overload packs its
 * arguments into a byte array and passes it to TransferI2c. TransferI2c writes the register bytes,
 * adds a repeated start when a read follows, reads the requested length, and then collects status
 * bytes plus data in a single device read. Open must run before any transfer, because it sets the
 * port that every bus method dereferences. Server up/down notifications from the device are
 * re-raised as this object's own events.
 */
using System;
using System.Text;
using System.Threading;
using Intel.GALDETRO.Hardware.HardwareDeviceManager;
using Intel.GALDETRO.Wrappers.FtdiWrapper;

namespace Intel.GALDETRO.Services.I2C
{
    [Serializable]
    public class ThumbKing: I2CInterface, IDisposable,IServerStatusUpdate
    {
        /// <summary>
        /// I2C port taken from the device in Open. It is null until then, so TransferI2c, SetClock,
        /// Lock and Unlock all need Open to have run first.
        /// </summary>
        FtdiPortI2C portb;
        /// <summary>
        /// Last rate passed to SetClock, in kHz. It starts at 100 from the constructor, and
        /// GetClock returns it without reading the hardware.
        /// </summary>
        int inKhz;
        /// <summary>
        /// Device handle from the manager. Close hands it back and unhooks its events, so Open must
        /// have set it before Close is called.
        /// </summary>
        IHardwareDeviceManager device;
        string deviceId;
        /// <summary>
        /// Leaves deviceId null, and Open passes that null to the device manager as it stands.
        /// </summary>
        public ThumbKing()
            : this(null)
        {

        }
        public ThumbKing(string deviceId)
        {
            this.deviceId = deviceId;
            this.inKhz = 100;
        }
        /// <summary>
        /// Waits on the port and then marks it busy. Pair each call with Unlock, which only
        /// releases the busy mark.
        /// </summary>
        public void Lock()
        {
            portb.Wait();
            portb.SetBusy();
        }

        public void Unlock()
        {
            portb.ReleaseBusy();
        }

        /// <summary>
        /// Runs one transaction. If reg has bytes, it sends the write address and then each reg
        /// byte. If length is above 0, it sends a start, the read address and reads length bytes.
        /// It always ends with a stop. Returns the length data bytes, or an empty array when length
        /// is 0. Any missing ACK sends stops, flushes the commands and throws.
        /// </summary>
        byte[] TransferI2c(byte addr, byte[] reg, int length)
        {
            try
            {

                uint bytesRead = 0;
                byte[] retArr = new byte[length];
                // The address is used as an already shifted 8-bit value. The write form is
                // unchanged and the read form sets bit 0, so 0xA0 becomes 0xA1.
                byte addrW = addr;
                byte addrR = (byte)(addr | 0x01);
                uint statusByteCount = 0;
                uint bytes = 0;
                //Purge all device commands
                portb.DeviceHandler.GetRxBytesAvailable(ref bytes);
                // Stale bytes in the receive buffer are drained first, so the single read at the
                // end lines up its status bytes with this transaction only.
                if (bytes > 0)
                {
                    portb.DeviceHandler.Read(portb.byInputBuffer, bytes, ref bytesRead);
                }

                portb.SendStart();

                if (reg.Length > 0)
                {
                    // statusByteCount counts the bytes sent with an ACK check; each is assumed to
                    // leave one status byte ahead of the data in the reply.
                    statusByteCount++;
                    // On a NACK, stops are sent and the pending commands flushed before throwing,
                    // so the bus is released rather than left mid-transaction.
                    if (!portb.SendByteAndCheckACK(addrW))
                    {
                        portb.SendStop();
                        portb.SendStop();
                        portb.SendCommandToDevice();
                        retArr = null;
                        throw new Exception("SendByteAndCheckACK function failed. TransferI2c function");
                    }
                    for (int i = 0; i < reg.Length; i++)
                    {
                        statusByteCount++;
                        if (!portb.SendByteAndCheckACK(reg[i]))
                        {
                            portb.SendStop();
                            portb.SendStop();
                            portb.SendCommandToDevice();
                            retArr = null;
                            throw new Exception("send all the bytes to bus failed. TransferI2c function");
                        }

                    }
                    // A repeated start is issued only when a read follows. A pure write goes
                    // straight to the final stop.
                    if (length > 0)
                    {
                        portb.SendStart();
                    }
                }
                // When reg is empty and length is above 0, this is a plain read: the first start
                // is followed directly by the read address.
                if (length > 0)
                {
                    statusByteCount++;

                    if (!portb.SendByteAndCheckACK(addrR))
                    {
                        portb.SendStop();
                        portb.SendStop();
                        portb.SendCommandToDevice();
                        retArr = null;
                        throw new Exception("Read command failed. TransferI2c function");
                    }


                    for (int j = 0; j < length; j++)
                    {
                        // The last byte is answered with NACK, which tells the slave to stop
                        // sending. Every earlier byte gets an ACK.
                        if (j == (length - 1))
                        {
                            retArr[j] = portb.GetDataNack();
                        }
                        else
                        {
                            retArr[j] = portb.GetDataAck();
                        }
                    }
                }
                portb.SendStop();
                // Apart from the error paths, commands are sent to the device only here, so one
                // read below collects the reply for the whole transaction.
                portb.SendCommandToDevice();
                // The reply holds statusByteCount status bytes, then the data; with 2 reg bytes
                // and 4 to read, statusByteCount is 4 and arr holds 8 bytes, with data at index 4.
                byte[] arr = new byte[statusByteCount + length];
                portb.DeviceHandler.Read(ref arr, statusByteCount + (uint)(length), ref bytesRead);
                // A reply shorter than the status bytes and data asked for is a failure.
                if (bytesRead < statusByteCount + length)
                {
                    throw new Exception("Read command failed. TransferI2c function");
                }

                // When length is 0, retArr stays a zero-length array and nothing is copied, so
                // write-only callers get an empty result.
                if (length > 0)
                {
                    for (int i = 0; i < length; i++)
                    {
                        retArr[i] = arr[statusByteCount + i];
                    }
                }

                return retArr;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The port is set before the field, so if SetI2cClock throws, GetClock still reports the
        /// previous rate.
        /// </summary>
        public void SetClock(int inKhz)
        {
            portb.SetI2cClock(inKhz);
            this.inKhz = inKhz;
        }
        public int GetClock()
        {
            return this.inKhz;
        }

        /// <summary>
        /// doStop is ignored. Every TransferI2c ends with a stop regardless.
        /// </summary>
        public void SendStop(bool doStop)
        {
            //  Not supported in thumb king
        }

        /// <summary>
        /// Blocks the calling thread for the given time right away, instead of storing a delay to
        /// apply before later reads.
        /// </summary>
        public void _SetDelayAfterOffsetWrite(int timeInMilliSec)
        {
            Thread.Sleep(timeInMilliSec);
        }

        /// <summary>
        /// The as cast leaves portb null, rather than throwing, when port index 1 is not an
        /// FtdiPortI2C.
        /// </summary>
        public void Open()
        {
            try
            {

                this.device = HardwareDeviceManagerInterfaceControl.GetDevice(DeviceType.FTDI, this.deviceId);
                this.device.ServerUpEvent += new ServerUpDown(ftdiDevice_ServerUpEvent);
                this.device.ServerDownEvent += new ServerUpDown(ftdiDevice_ServerDownEvent);
                portb = this.device.GetDevice().FtdiPorts[1] as FtdiPortI2C;

            }
            catch (Exception ex)
            {
                //Make sure to call device close
                HardwareDeviceManagerInterfaceControl.CloseDeviceIntrerface(this.device, this.deviceId);

                // After closing the interface, the error text depends on whether any process with
                // this name is running. The message treats such a process as another programmer
                // instance holding the device.
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("TTK2BiosProgrammer");
                if (processes.Length == 0)
                {
                    throw new Exception("Thumbking.Open caught exception: " + ex.Message + ".\nMake sure that thumbking is connected ");
                }
                else
                {
                    throw new Exception("Thumbking.Open Failed to detect ThumbKing device.\n open instance of BIOS programmer detected");
                }

            }

        }
        
        /// <summary>
        /// Closes the interface before unhooking the events. Removing with a new delegate works
        /// because delegates compare equal by target and method. Dispose, called last, does
        /// nothing.
        /// </summary>
        public void Close()
        {

            HardwareDeviceManagerInterfaceControl.CloseDeviceIntrerface(this.device, this.deviceId);
            this.device.ServerUpEvent -= new ServerUpDown(ftdiDevice_ServerUpEvent);
            this.device.ServerDownEvent -= new ServerUpDown(ftdiDevice_ServerDownEvent);
            this.Dispose();
        }

        #region IWritable Members

        /// <summary>
        /// Puts the offset in front of the first size bytes of data and sends them as one write.
        /// For example, size 3 sends [offset, d0, d1, d2].
        /// </summary>
        public void Write(byte deviceAddress, byte offset, byte[] data, int size)
        {

            byte[] buf = new byte[size + 1];
            buf[0] = offset;
            System.Buffer.BlockCopy(data, 0, buf, 1, size);
            this.TransferI2c(deviceAddress, buf, 0);

        }

        public void Write(byte deviceAddress, byte offset, byte[] data)
        {
            this.Write(deviceAddress, offset, data, data.Length);

        }

        /// <summary>
        /// The uint goes out in BitConverter's machine byte order. On a little-endian host,
        /// 0x11223344 is sent as offset, 44, 33, 22, 11.
        /// </summary>
        public void Write(byte deviceAddress, byte offset, uint data)
        {
            byte[] buf = new byte[5];
            buf[0] = offset;
            System.Buffer.BlockCopy(BitConverter.GetBytes(data), 0, buf, 1, 4);
            this.TransferI2c(deviceAddress, buf, 0);
        }

        public void Write(byte deviceAddress, byte offset, byte data)
        {
            byte[] arr = new byte[2];
            arr[0] = offset;
            arr[1] = data;
            TransferI2c(deviceAddress, arr, 0);
        }

        public void Write(byte deviceAddress, byte offset)
        {
            byte[] arr = new byte[1];
            arr[0] = offset;
            TransferI2c(deviceAddress, arr, 0);
        }

        /// <summary>
        /// wtData is sent as given. An empty array yields only a start and a stop with no address
        /// byte, because TransferI2c skips the address when reg is empty and length is 0.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData)
        {
            TransferI2c(deviceAddress, wtData, 0);
        }

        /// <summary>
        /// Copies only the first size bytes, so any trailing bytes in wtData are not sent.
        /// </summary>
        public void Write(byte deviceAddress, byte[] wtData, int size)
        {
            byte[] arrTemp = new byte[size];
            System.Buffer.BlockCopy(wtData, 0, arrTemp, 0, size);
            TransferI2c(deviceAddress, arrTemp, 0);
        }

        /// <summary>
        /// The frame is the command, the offset, then four data bytes in machine order, six bytes
        /// in one write.
        /// </summary>
        public void Write(byte deviceAddress, byte command, byte offset, uint data)
        {
            byte[] arr = new byte[6];
            arr[0] = command;
            arr[1] = offset;
            System.Buffer.BlockCopy(BitConverter.GetBytes(data), 0, arr, 2, 4);
            this.Write(deviceAddress, arr);
        }
        public void WriteByte(byte deviceAddress, byte data)
        {

            byte[] buf = new byte[1];
            buf[0] = data;
            this.Write(deviceAddress, buf);

        }

        #endregion

        #region IReadable Members
       

        /// <summary>
        /// The offset write and the read of size bytes happen in one transaction, joined by a
        /// repeated start.
        /// </summary>
        public byte[] ReadBuffer(byte deviceAddress, byte offset, int size)
        {

            byte[] arr = new byte[1];
            arr[0] = offset;
            return TransferI2c(deviceAddress, arr, size);
        }

        /// <summary>
        /// BitConverter.ToUInt32 needs at least four bytes from index 0. A size below 4 throws, and
        /// bytes past the fourth are ignored.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, byte offset, int size)
        {
            byte[] arrTmp, arr = new byte[1];
            arr[0] = offset;
            arrTmp = TransferI2c(deviceAddress, arr, size);
            return BitConverter.ToUInt32(arrTmp, 0);
        }

        /// <summary>
        /// An empty register array makes this a plain read with no register write.
        /// </summary>
        public uint ReadUInt32(byte deviceAddress, int size)
        {
            byte[] arr = TransferI2c(deviceAddress, new byte[0], size);
            return BitConverter.ToUInt32(arr, 0);
        }

        public byte[] ReadBuffer(byte deviceAddress, int size, byte[] wtBuffer)
        {
            return TransferI2c(deviceAddress, wtBuffer, size);
        }

        public uint ReadUInt32(byte deviceAddress, int size, byte[] wtBuffer)
        {
            byte[] arr = TransferI2c(deviceAddress, wtBuffer, size);
            return BitConverter.ToUInt32(arr, 0);
        }

        public uint ReadUInt32(byte deviceAddress, byte command, byte offset, int size)
        {
            byte[] arrTmp, arr;
            arr = new byte[2];
            arr[0] = command;
            arr[1] = offset;
            arrTmp = TransferI2c(deviceAddress, arr, size);
            return BitConverter.ToUInt32(arrTmp, 0);
        }

        public byte[] ReadBuffer(byte deviceAddress, int size)
        {
            return TransferI2c(deviceAddress, new byte[0], size);
        }

        public byte ReadByte(byte deviceAddress)
        {
            byte[] arr = ReadBuffer(deviceAddress, 1);
            return arr[0];
        }

        /// <summary>
        /// Reads four bytes at offset, keeps only the bits set in andMask, then sets the orMask
        /// bits. For example, 0xFF00FF00 &amp; 0xFFFF0000 | 0xF gives 0xFF00000F, which is written
        /// back. Lock is not taken in between.
        /// </summary>
        public void ReadModifyWriteUInt32(byte deviceAddress, byte offset, uint andMask, uint orMask)
        {
            uint temp;
            temp = this.ReadUInt32(deviceAddress, offset, 4);
            temp &= andMask;
            temp |= orMask;
            this.Write(deviceAddress, offset, temp);

        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion


        #region IServerStatusUpdate Members

        public event ServerUpDown ServerDownEvent;
        public event ServerUpDown ServerUpEvent;

        /// <summary>
        /// Passes the device's notification on to this object's subscribers, and does nothing when
        /// there are none.
        /// </summary>
        void ftdiDevice_ServerDownEvent()
        {
            if (ServerDownEvent != null)
                ServerDownEvent();
        }
        void ftdiDevice_ServerUpEvent()
        {
            if (ServerUpEvent != null)
                ServerUpEvent();
        }

        #endregion

    }
}
