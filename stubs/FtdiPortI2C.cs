// Stand-in: the FTDI port in I2C mode that ThumbKing drives, in place of the cable's MPSSE port.
// Commands are queued and run on a simulated bus by SendCommandToDevice.
using System;
using System.Collections.Generic;
using System.Threading;
using Stubs;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public class FtdiPort
    {
    }

    /// <summary>
    /// The reply bytes of the commands run so far.
    /// </summary>
    public class FtdiDeviceHandler
    {
        internal Queue<byte> reply = new Queue<byte>();

        public void GetRxBytesAvailable(ref uint bytesAvailable)
        {
            bytesAvailable = (uint)reply.Count;
        }

        public void Read(byte[] buffer, uint bytesToRead, ref uint bytesRead)
        {
            for (bytesRead = 0; bytesRead < bytesToRead && reply.Count > 0; bytesRead++)
            {
                buffer[bytesRead] = reply.Dequeue();
            }
        }

        public void Read(ref byte[] buffer, uint bytesToRead, ref uint bytesRead)
        {
            Read(buffer, bytesToRead, ref bytesRead);
        }
    }

    /// <summary>
    /// Each SendByteAndCheckACK leaves one status byte in the reply (0 acknowledged, 1 not), each
    /// GetDataAck and GetDataNack one data byte, in the order queued.
    /// </summary>
    public class FtdiPortI2C : FtdiPort
    {
        enum Command
        {
            Start,
            Byte,
            Data,
            Stop
        }

        #region Fields
        public byte[] byInputBuffer = new byte[4096];
        private FtdiDeviceHandler deviceHandler = new FtdiDeviceHandler();
        private SimulatedI2CBus bus = new SimulatedI2CBus();
        private List<KeyValuePair<Command, byte>> queued = new List<KeyValuePair<Command, byte>>();
        private object sync = new object();
        private bool busy;
        #endregion

        public FtdiDeviceHandler DeviceHandler
        {
            get { return deviceHandler; }
        }

        /// <summary>
        /// The bus behind the port, so that a caller can place a device on it.
        /// </summary>
        public SimulatedI2CBus Bus
        {
            get { return bus; }
        }

        #region Commands
        public void SendStart()
        {
            queued.Add(new KeyValuePair<Command, byte>(Command.Start, 0));
        }

        /// <summary>
        /// Returns false for an address byte (the first after a start) that no device acknowledges.
        /// </summary>
        public bool SendByteAndCheckACK(byte data)
        {
            bool isAddress = queued.Count > 0 && queued[queued.Count - 1].Key == Command.Start;
            queued.Add(new KeyValuePair<Command, byte>(Command.Byte, data));
            return !isAddress || bus.Acknowledges(data);
        }

        public byte GetDataAck()
        {
            queued.Add(new KeyValuePair<Command, byte>(Command.Data, 0));
            return 0;
        }

        public byte GetDataNack()
        {
            return GetDataAck();
        }

        public void SendStop()
        {
            queued.Add(new KeyValuePair<Command, byte>(Command.Stop, 0));
        }

        /// <summary>
        /// Runs the queued commands: each start or stop ends the transfer before it.
        /// </summary>
        public void SendCommandToDevice()
        {
            int address = -1;
            List<byte> written = new List<byte>();
            int toRead = 0;
            foreach (KeyValuePair<Command, byte> command in queued)
            {
                if (command.Key == Command.Byte)
                {
                    bool isAddress = address < 0;
                    if (isAddress)
                    {
                        address = command.Value;
                    }
                    else
                    {
                        written.Add(command.Value);
                    }
                    deviceHandler.reply.Enqueue((byte)(isAddress && !bus.Acknowledges(command.Value) ? 1 : 0));
                }
                else if (command.Key == Command.Data)
                {
                    toRead++;
                }
                else
                {
                    EndTransfer(address, written, toRead);
                    address = -1;
                    toRead = 0;
                }
            }
            EndTransfer(address, written, toRead);
            queued.Clear();
        }
        #endregion

        #region Port Lock and Clock
        public void Wait()
        {
            lock (sync)
            {
                while (busy)
                {
                    Monitor.Wait(sync);
                }
            }
        }

        public void SetBusy()
        {
            lock (sync)
            {
                busy = true;
            }
        }

        public void ReleaseBusy()
        {
            lock (sync)
            {
                busy = false;
                Monitor.PulseAll(sync);
            }
        }

        /// <summary>
        /// The simulated bus has no timing, so the clock is not kept.
        /// </summary>
        public void SetI2cClock(int inKhz)
        {
        }
        #endregion

        private void EndTransfer(int address, List<byte> written, int toRead)
        {
            if (address < 0)
            {
                return;
            }
            if ((address & 1) == 0)
            {
                bus.Write((byte)address, written.ToArray());
            }
            else
            {
                byte[] read = bus.Read((byte)address, toRead) ?? new byte[toRead];
                foreach (byte b in read)
                {
                    deviceHandler.reply.Enqueue(b);
                }
            }
            written.Clear();
        }
    }
}
