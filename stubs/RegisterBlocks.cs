// Stand-in: the register blocks reached through the host interface (the FPGA I2C master, the
// I2C IP and the SoC I2C controller), each mastering a simulated bus of its own. Not the real
// silicon: each runs a transfer at once when it is commanded.
using System;
using System.Collections.Generic;
using Intel.GALDETRO.Services.HostInterface;

namespace Stubs
{
    /// <summary>
    /// Byte-addressed registers at a base address; words are little-endian. Subclasses act on the
    /// words written through HTwriteUint.
    /// </summary>
    public abstract class RegisterBlock : IHostInterface
    {
        #region Fields
        protected UInt64 baseAddress;
        protected SimulatedI2CBus bus = new SimulatedI2CBus();
        private Dictionary<UInt64, byte> memory = new Dictionary<UInt64, byte>();
        #endregion

        protected RegisterBlock(UInt64 baseAddress)
        {
            this.baseAddress = baseAddress;
        }

        /// <summary>
        /// The bus this block masters.
        /// </summary>
        public SimulatedI2CBus Bus
        {
            get { return bus; }
        }

        #region IHostInterface Members
        public void HTwriteUint(UInt64 address, uint data)
        {
            Store(address - baseAddress, BitConverter.GetBytes(data));
            OnWrite(address - baseAddress, data);
        }

        public uint HTreadUint(UInt64 address)
        {
            return BitConverter.ToUInt32(Load(address - baseAddress, 4), 0);
        }

        public byte HTreadByte(UInt64 address)
        {
            return Load(address - baseAddress, 1)[0];
        }

        public virtual void HTwriteBuffer(UInt64 address, byte[] data)
        {
            Store(address - baseAddress, data);
        }

        public byte[] HTreadBuffer(UInt64 address, int size)
        {
            return Load(address - baseAddress, size);
        }
        #endregion

        #region Protected Methods
        protected abstract void OnWrite(UInt64 offset, uint data);

        protected void Store(UInt64 offset, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                memory[offset + (UInt64)i] = data[i];
            }
        }

        protected byte[] Load(UInt64 offset, int count)
        {
            byte[] result = new byte[count];
            for (int i = 0; i < count; i++)
            {
                memory.TryGetValue(offset + (UInt64)i, out result[i]);
            }
            return result;
        }
        #endregion
    }

    /// <summary>
    /// FPGA I2C master (VcdI2Cdevice). A write to cmd runs one transfer: address in bits 31..24
    /// (bit 0 set: a read), byte count in bits 7..0; a write sends the byte in bits 23..16 first
    /// when bit 15 is set. Status bit 12 tells a missing acknowledge; ready reads 1.
    /// Attached to another bus it answers as a register block: directly ([reg, 4 bytes] writes,
    /// [reg] then a read reads) or through the indirect address and data offsets.
    /// </summary>
    public class FpgaI2CMaster : RegisterBlock, IBusDevice
    {
        private uint cmd;
        private uint dataWrite;
        private uint status;
        private uint dataRead;
        private bool isIndirect;
        private uint indirectDataOffset;
        private uint indirectAddressOffset;
        private uint selectedRegister;
        private uint readRegister;

        public FpgaI2CMaster(UInt64 baseAddress, uint cmd, uint dataWrite, uint status, uint dataRead, uint ready)
            : base(baseAddress)
        {
            this.cmd = cmd;
            this.dataWrite = dataWrite;
            this.status = status;
            this.dataRead = dataRead;
            Store(ready, BitConverter.GetBytes(1u));
        }

        public FpgaI2CMaster(UInt64 baseAddress, uint cmd, uint dataWrite, uint status, uint dataRead, uint ready,
                             uint indirectDataOffset, uint indirectAddressOffset)
            : this(baseAddress, cmd, dataWrite, status, dataRead, ready)
        {
            this.isIndirect = true;
            this.indirectDataOffset = indirectDataOffset;
            this.indirectAddressOffset = indirectAddressOffset;
        }

        protected override void OnWrite(UInt64 offset, uint data)
        {
            if (offset != cmd)
            {
                return;
            }
            byte address = (byte)(data >> 24);
            int count = (int)(data & 0xFF);
            bool acked;
            if ((address & 1) != 0)
            {
                byte[] read = bus.Read(address, count);
                acked = read != null;
                if (acked)
                {
                    Store(dataRead, read);
                }
            }
            else
            {
                List<byte> bytes = new List<byte>();
                if ((data & 0x8000) != 0)
                {
                    bytes.Add((byte)(data >> 16));
                }
                bytes.AddRange(Load(dataWrite, count));
                acked = bus.Write(address, bytes.ToArray());
            }
            Store(status, BitConverter.GetBytes(acked ? 0u : 1u << 12));
        }

        #region IBusDevice Members
        public void Write(byte[] data)
        {
            if (data.Length == 0)
            {
                return;
            }
            uint register = data[0];
            if (isIndirect)
            {
                if (data[0] == indirectAddressOffset && data.Length == 5)
                {
                    selectedRegister = BitConverter.ToUInt32(data, 1);
                    return;
                }
                register = selectedRegister;
            }
            if (data.Length == 5)
            {
                HTwriteUint(baseAddress + register, BitConverter.ToUInt32(data, 1));
            }
            else
            {
                readRegister = register;
            }
        }

        public byte[] Read(int count)
        {
            return Load(readRegister, count);
        }
        #endregion
    }

    /// <summary>
    /// I2C IP (VcdI2cIp). Writing 1 to START runs MST_CMD: count in bits 11..0, pre-write in bit
    /// 12, 7-bit address in bits 26..20, read in bit 31. MST_STATUS bit 31 tells done, bit 24 a
    /// missing acknowledge.
    /// </summary>
    public class I2cIpBlock : RegisterBlock
    {
        const uint PARAMS = 0x04;
        const uint MST_STATUS = 0x08;
        const uint MST_CMD = 0x10;
        const uint START = 0x14;
        const uint PRE_WR_DATA = 0x20;
        const uint DATA = 0x40;

        private int preWriteLength;

        /// <summary>
        /// PARAMS gives a 16-byte pre-write buffer and a 256-byte data buffer.
        /// </summary>
        public I2cIpBlock(UInt64 baseAddress, uint unitBaseAddress)
            : base(baseAddress + unitBaseAddress)
        {
            Store(PARAMS, BitConverter.GetBytes((16u << 11) | 256u));
        }

        public override void HTwriteBuffer(UInt64 address, byte[] data)
        {
            base.HTwriteBuffer(address, data);
            if (address - baseAddress == PRE_WR_DATA)
            {
                preWriteLength = data.Length;
            }
        }

        protected override void OnWrite(UInt64 offset, uint data)
        {
            if (offset != START || data != 1)
            {
                return;
            }
            uint command = BitConverter.ToUInt32(Load(MST_CMD, 4), 0);
            int count = (int)(command & 0xFFF);
            byte address = (byte)(((command >> 20) & 0x7F) << 1);
            bool acked;
            if ((command & 0x80000000) != 0)
            {
                acked = (command & 0x1000) == 0 || bus.Write(address, Load(PRE_WR_DATA, preWriteLength));
                byte[] read = acked ? bus.Read(address, count) : null;
                acked = read != null;
                if (acked)
                {
                    Store(DATA, read);
                }
            }
            else
            {
                acked = bus.Write(address, Load(DATA, count));
            }
            Store(MST_STATUS, BitConverter.GetBytes(0x80000000u | (acked ? 0u : 0x01000000u)));
        }
    }

    /// <summary>
    /// SoC I2C controller (CpuSocI2C). IC_DATA_CMD with bits 9..8 clear queues a byte; bit 8
    /// sends what is queued, reads one byte and leaves it in IC_DATA_CMD; bit 9, or a write to
    /// IC_TAR, sends what is queued. The other registers hold what was written.
    /// </summary>
    public class SocI2cController : RegisterBlock
    {
        const uint IC_TAR = 0x4u;
        const uint IC_DATA_CMD = 0x10u;

        private byte target;
        private List<byte> queued = new List<byte>();

        public SocI2cController(UInt64 baseAddress)
            : base(baseAddress)
        {
        }

        protected override void OnWrite(UInt64 offset, uint data)
        {
            if (offset == IC_TAR)
            {
                SendQueued();
                target = (byte)data;
            }
            else if (offset == IC_DATA_CMD)
            {
                if ((data & 0x300) == 0)
                {
                    queued.Add((byte)data);
                    return;
                }
                SendQueued();
                if ((data & 0x100) != 0)
                {
                    byte[] read = bus.Read(target, 1);
                    Store(IC_DATA_CMD, BitConverter.GetBytes(read == null ? 0xFFu : read[0]));
                }
            }
        }

        private void SendQueued()
        {
            if (queued.Count > 0)
            {
                bus.Write(target, queued.ToArray());
                queued.Clear();
            }
        }
    }
}
