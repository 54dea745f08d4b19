/*
 * Checks the I2C connectors that work through register blocks: a CPU controller behind an
 * IHostInterface, an FPGA I2C master used as its own host or reached over another connector, and
 * an I2C IP block. Each test opens a connector through I2CInterfaceFactory, runs the shared
 * Exercise transfers on it, and then checks the register words written, the data read back from
 * Memory or the text of the exceptions thrown. RecordingHostInterface sits between the factory and
 * a SocI2cController so that the init and close sequences can be compared as strings.
 */
using System;
using System.Collections.Generic;
using Intel.GALDETRO.Services.HostInterface;
using Intel.GALDETRO.Services.I2C;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Stubs;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class ControllerTests
    {
        /// <summary>
        /// Passes register accesses on to a block and notes each word written, as "offset=value".
        /// </summary>
        class RecordingHostInterface : IHostInterface
        {
            /// <summary>
            /// Gets one entry per HTwriteUint call, in call order, with offset and value in
            /// lower-case hex and no prefix, so writing 0 to 0x804 gives "804=0"; reads and buffer
            /// writes are not recorded.
            /// </summary>
            public List<string> Writes = new List<string>();
            private IHostInterface block;

            public RecordingHostInterface(IHostInterface block)
            {
                this.block = block;
            }

            public void HTwriteUint(UInt64 address, uint data)
            {
                Writes.Add(String.Format("{0:x}={1:x}", address, data));
                block.HTwriteUint(address, data);
            }

            public uint HTreadUint(UInt64 address) { return block.HTreadUint(address); }

            public byte HTreadByte(UInt64 address) { return block.HTreadByte(address); }

            public void HTwriteBuffer(UInt64 address, byte[] data) { block.HTwriteBuffer(address, data); }

            public byte[] HTreadBuffer(UInt64 address, int size) { return block.HTreadBuffer(address, size); }
        }

        // FPGA I2C master register offsets: command, write data, status, read data, ready.
        const uint Cmd = 0x00, DataWrite = 0x10, Status = 0x04, DataRead = 0x30, Ready = 0x08;

        [Theory]
        [InlineData(SerialBusCtlSpeed.F100Khz, "0=2", "14=190", "18=1d6")]
        [InlineData(SerialBusCtlSpeed.F200khz, "0=4", "14=3c", "18=82")]
        public void CpuControllerInitsTransfersAndStopsOnClose(SerialBusCtlSpeed speed, string control, string high, string low)
        {
            RecordingHostInterface hif = new RecordingHostInterface(new SocI2cController(0));
            I2CInterface connector = I2CInterfaceFactory.OpenCPUI2CInterface(0, speed, hif);
            // The whole write order is fixed: 804 is written with 0 and then 3, 6c is cleared, the
            // three speed words go in, and 6c is set to 1 last, so any extra or reordered write
            // fails the test.
            Assert.Equal(new[] { "804=0", "804=3", "6c=0", control, high, low, "6c=1" }, hif.Writes);

            Exercise(connector);
            connector.Close();
            // Only the last write is checked, so Close must end by writing 200 at offset 10,
            // whatever Exercise wrote before it.
            Assert.Equal("10=200", hif.Writes[hif.Writes.Count - 1]);
        }

        [Fact]
        public void FpgaMasterTransfersWithAndWithoutStop()
        {
            FpgaI2CMaster fpga = new FpgaI2CMaster(0x1000, Cmd, DataWrite, Status, DataRead, Ready);
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceFpgaI2C(fpga, 0x1000, Cmd, DataWrite, Status, DataRead, Ready, Memory);
            Exercise(connector);
            connector.SendStop(false);
            Exercise(connector);

            // The generic OpenInterface takes the same settings as an argument list, with the base
            // as a ulong and the device address cast to uint; reading a word that the earlier
            // transfers left at 0x30 shows that both connectors reach the same memory.
            I2CInterface generic = I2CInterfaceFactory.OpenInterface(I2CDevice.FpgaI2C, fpga, 0x1000ul, Cmd, DataWrite, Status, DataRead, Ready, (uint)Memory);
            Assert.Equal(0x09080706u, generic.ReadUInt32(Memory, 0x30, 4));
        }

        [Fact]
        public void FpgaDeviceWritesAndReadsByOffset()
        {
            FpgaI2CMaster fpga = new FpgaI2CMaster(0, Cmd, DataWrite, Status, DataRead, Ready);
            VcdI2Cdevice device = new VcdI2Cdevice(fpga, 0, Cmd, DataWrite, Status, DataRead, Ready, Memory);

            device.WriteDeviceByOffset(0xCCBBAAu, 0x60u, 1, 3);
            // Both read overloads must return the three bytes written, and only the low 24 bits
            // are compared because the write covered 3 bytes.
            Assert.Equal(0xCCBBAAu, device.ReadDeviceByOffset(0x60u, 1, 3) & 0xFFFFFF);
            Assert.Equal(0xCCBBAAu, device.ReadDeviceByOffset((byte)0x60, (byte)3)[0] & 0xFFFFFF);
        }

        [Fact]
        public void FpgaMasterStacksOnAConnector()
        {
            FpgaI2CMaster direct = new FpgaI2CMaster(0, Cmd, DataWrite, Status, DataRead, Ready);
            FpgaI2CMaster indirect = new FpgaI2CMaster(0, Cmd, DataWrite, Status, DataRead, Ready, 0xF8, 0xFC);
            // Both masters are attached to FTDI bus 1 at different addresses before the link
            // opens, so one connector can reach them as devices at 0x70 and 0x72.
            I2CWrapper.GetBus(1).Attach(0x70, direct);
            I2CWrapper.GetBus(1).Attach(0x72, indirect);
            I2CInterface link = I2CInterfaceFactory.OpenInterfaceFtdi(1);

            I2CInterface viaDirect = I2CInterfaceFactory.OpenInterfaceFpgaI2C(link, 0x70, Cmd, DataWrite, Status, DataRead, Ready, Memory);
            I2CInterface viaIndirect = I2CInterfaceFactory.OpenInterfaceFpgaI2C(link, 0x72, Cmd, DataWrite, Status, DataRead, Ready, Memory, 0xF8, 0xFC);
            viaDirect.Write(Memory, 0x60, new byte[] { 1, 2, 3 });
            viaIndirect.Write(Memory, 0x60, new byte[] { 4, 5, 6 });

            Assert.Equal(new byte[] { 1, 2, 3 }, viaDirect.ReadBuffer(Memory, 0x60, 3));
            Assert.Equal(new byte[] { 4, 5, 6 }, viaIndirect.ReadBuffer(Memory, 0x60, 3));
            link.Close();
        }

        [Fact]
        public void I2cIpTransfersAndPreWritesWithoutStop()
        {
            I2cIpBlock ip = new I2cIpBlock(0x2000, 0x180);
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceVcdIp(ip, 0x2000, 0x180, Freq.F400Khz);
            Exercise(connector);

            connector.SendStop(false);
            // With the stop off, a read still returns the three bytes at 0x10, and bit 12 (0x1000)
            // of the command word at 0x2000 + 0x180 + 0x10 = 0x2190 must then be set; the test
            // takes that bit as the mark of the offset write without a stop.
            Assert.Equal(new byte[] { 1, 2, 3 }, connector.ReadBuffer(Memory, 0x10, 3));
            Assert.NotEqual(0u, ip.HTreadUint(0x2000 + 0x180 + 0x10) & 0x1000);
        }

        /// <summary>
        /// Each frequency must appear as a 3-bit code in bits 16 to 18 of the command word, from 0
        /// for 100 kHz up to 5 for 3.4 MHz; for example, F400Khz gives (word &gt;&gt; 16) &amp; 7 =
        /// 2.
        /// </summary>
        [Theory]
        [InlineData(Freq.F100Khz, 0u)]
        [InlineData(Freq.F200Khz, 1u)]
        [InlineData(Freq.F400Khz, 2u)]
        [InlineData(Freq.F1000Khz, 3u)]
        [InlineData(Freq.HS1p7Mhz, 4u)]
        [InlineData(Freq.HS3p4Mhz, 5u)]
        public void I2cIpPutsTheFrequencyCodeInItsCommand(Freq freq, uint code)
        {
            I2cIpBlock ip = new I2cIpBlock(0, 0);
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceVcdIp(ip, 0, 0, freq);
            connector.WriteByte(Memory, 0);
            Assert.Equal(code, (ip.HTreadUint(0x10) >> 16) & 7);
        }

        [Fact]
        public void ReportsErrors()
        {
            FpgaI2CMaster fpga = new FpgaI2CMaster(0, Cmd, DataWrite, Status, DataRead, Ready);
            I2CInterface viaFpga = I2CInterfaceFactory.OpenInterfaceFpgaI2C(fpga, 0, Cmd, DataWrite, Status, DataRead, Ready, Memory);
            // Each connector words a missing device in its own way, and the messages are compared
            // whole, so any rewording fails these tests.
            Assert.Equal("Negative Address Acknowledge occurred! address: 50",
                Assert.Throws<Exception>(() => viaFpga.Write(Absent, 0, (byte)1)).Message);
            Assert.Equal("Wrong number of parameter for FPGA I2C device!",
                Assert.Throws<Exception>(() => I2CInterfaceFactory.OpenInterface(I2CDevice.FpgaI2C, fpga, 0ul)).Message);

            I2CInterface ip = I2CInterfaceFactory.OpenInterfaceVcdIp(new I2cIpBlock(0, 0), 0, 0, Freq.F100Khz);
            Assert.Equal("Negative Address Acknowledge occurred during the last transaction. I2C devce address = 50",
                Assert.Throws<Exception>(() => ip.Write(Absent, 0, (byte)1)).Message);
            Assert.Equal("Intel.GALDETRO.Services.I2C.VcdI2cIp: 'size' parameter must be< wtData.Length",
                Assert.Throws<Exception>(() => ip.Write(Memory, new byte[2], 3)).Message);
        }
    }
}
