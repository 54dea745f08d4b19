// Stand-in: the microcontroller that bridges the I2C bus to FPGA registers (reached by
// GoshenI2CInterfaceAccess), holding the FPGA's 32-bit registers itself. Not the real firmware.
using System;
using System.Collections.Generic;

namespace Stubs
{
    /// <summary>
    /// [fpgaBase, dataWr, 4 bytes] latches a word; [fpgaBase, hostAddress, 4 bytes a] stores the
    /// latched word at register a when bit 0 of a is clear, and loads register a &amp; ~1 for
    /// reading when it is set; [fpgaBase, dataRd] then a 4-byte read returns the loaded word.
    /// Words are little-endian.
    /// </summary>
    public class McuBridge : IBusDevice
    {
        private byte fpgaBase;
        private byte hostAddress;
        private byte dataWrite;
        private byte dataRead;
        private uint latched;
        private uint loaded;
        private bool readSelected;
        private Dictionary<uint, uint> registers = new Dictionary<uint, uint>();

        public McuBridge(byte fpgaBase, byte hostAddress, byte dataWrite, byte dataRead)
        {
            this.fpgaBase = fpgaBase;
            this.hostAddress = hostAddress;
            this.dataWrite = dataWrite;
            this.dataRead = dataRead;
        }

        public void Write(byte[] data)
        {
            readSelected = data.Length == 2 && data[0] == fpgaBase && data[1] == dataRead;
            if (data.Length < 6 || data[0] != fpgaBase)
            {
                return;
            }
            uint word = BitConverter.ToUInt32(data, 2);
            if (data[1] == dataWrite)
            {
                latched = word;
            }
            else if (data[1] == hostAddress)
            {
                if ((word & 1) == 0)
                {
                    registers[word] = latched;
                }
                else
                {
                    registers.TryGetValue(word & ~1u, out loaded);
                }
            }
        }

        public byte[] Read(int count)
        {
            byte[] result = new byte[count];
            if (readSelected)
            {
                Buffer.BlockCopy(BitConverter.GetBytes(loaded), 0, result, 0, Math.Min(count, 4));
            }
            return result;
        }
    }
}
