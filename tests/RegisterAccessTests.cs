/*
 * Tests register access through the MCU bridge attached at 0x60 on FTDI bus 0, both by register
 * address and by names from FpgaRegisterMap.xml. Also tests the HBDevicesAccess double-word
 * transfers, in ramp mode over FTDI and in block mode over a VCD IP block. Writes are read back,
 * and the bit and field helpers are traced through worked values. Failures from missing paths,
 * unknown names and unopened adapters are checked for their exceptions.
 */
using System;
using System.IO;
using Intel.GALDETRO.Services.I2C;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Stubs;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class RegisterAccessTests
    {
        // The MCU's address and its routing bytes: data write, data read, host address, FPGA base.
        const byte Mcu = 0x60, DataWr = 0x01, DataRd = 0x03, HostAddress = 0x02, FpgaBase = 0x08;

        /// <summary>
        /// The bridge is attached before the connector is opened and takes the same routing bytes
        /// that the Goshen access gets later, so the two sets must agree.
        /// </summary>
        private I2CInterface OpenWithMcu()
        {
            I2CWrapper.GetBus(0).Attach(Mcu, new McuBridge(FpgaBase, HostAddress, DataWr, DataRd));
            return I2CInterfaceFactory.OpenInterfaceFtdi(0);
        }

        [Fact]
        public void GoshenReachesRegistersByAddress()
        {
            I2CInterface connector = OpenWithMcu();
            GoshenI2CInterfaceAccess goshen = new GoshenI2CInterfaceAccess(connector, DataWr, DataRd, HostAddress, FpgaBase, Mcu);

            goshen.WriteFPGAReg(0x40u, 0x12345678u);
            goshen.WriteFPGAReg(0x44u, 0xCAFEF00Du);
            Assert.Equal(0x12345678u, goshen.ReadFPGAReg(0x40u));
            // Setting bit 0 turns 0x12345678 into 0x12345679, and clearing bit 3 then gives
            // 0x12345671, the value read back next.
            goshen.ReadModifyBitInt(0x40u, 0, true);
            goshen.ReadModifyBitInt(0x40u, 3, false);
            Assert.Equal(0x12345671u, goshen.ReadFPGAReg(0x40u));
            Assert.True(goshen.BitIsHighLevelForInt(0x40u, 4));
            Assert.False(goshen.BitIsHighLevelForInt(0x40u, 3));
            // Bits 4 to 11 of 0x12345671 come back in place, masked but not shifted: 0x671 & 0xFF0
            // is 0x670.
            Assert.Equal(0x670u, goshen.ReadIntSubValue(0x40u, 4, 11));
            // Register 0x44 keeps its value through the changes to 0x40, so the two addresses
            // reach separate registers.
            Assert.Equal(0xCAFEF00Du, goshen.ReadFPGAReg(0x44u));
            connector.Close();
        }

        [Fact]
        public void GoshenReachesRegistersByName()
        {
            I2CInterface connector = OpenWithMcu();
            GoshenI2CInterfaceAccess goshen = new GoshenI2CInterfaceAccess(connector);
            goshen._I2CHostDataWr = DataWr;
            goshen._I2CHostDataRd = DataRd;
            goshen._I2CHostAddress = HostAddress;
            goshen._FPGABaseAddress = FpgaBase;
            goshen._McuBaseAddress = Mcu;
            goshen.XmlDocumentPath = Path.Combine(AppContext.BaseDirectory, "FpgaRegisterMap.xml");

            goshen.WriteFPGAReg("BOARD_CONTROL", 0x12345678u);
            // Reading 0x10 by address only matches if the map places BOARD_CONTROL at 0x10.
            Assert.Equal(0x12345678u, goshen.ReadFPGAReg(0x10u));
            goshen.ReadModifyBitInt("BOARD_CONTROL", 0, true);
            goshen.ReadModifyBitInt("BOARD_CONTROL", 3, false);
            Assert.Equal(0x12345671u, goshen.ReadFPGAReg("BOARD_CONTROL"));
            Assert.True(goshen.BitIsHighLevelForInt("BOARD_CONTROL", 4));
            Assert.False(goshen.BitIsHighLevelForInt("BOARD_CONTROL", 3));
            Assert.Equal(0x670u, goshen.ReadIntSubValue("BOARD_CONTROL", 4, 11));
            connector.Close();
        }

        [Fact]
        public void HbRampModeWritesAndReadsAWord()
        {
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceFtdi(0);
            byte[] word = { 0x11, 0x22, 0x33, 0x44 };
            HBDevicesAccess.SMBUS_DwordWriteRampMode(connector, null, Memory, 0x70, word, 4);
            Assert.Equal(word, HBDevicesAccess.SMBUS_DwordReadRampMode(connector, null, Memory, 0x70));
            connector.Close();
        }

        [Fact]
        public void HbBlockModeGoesThroughTheBridgeAndStopsAgain()
        {
            I2cIpBlock ip = new I2cIpBlock(0, 0);
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceVcdIp(ip, 0, 0, Freq.F100Khz);
            byte[] word = { 0x55, 0x66, 0x77, 0x08 };

            HBDevicesAccess.SMBUS_DwordWriteBlockMode(connector, null, Memory, 0x78, word, 4);
            Assert.Equal(word, HBDevicesAccess.SMBUS_DwordReadBlockMode(connector, null, Memory, 0x78));
            // With true, the same bytes come back as one little-endian value: 55 66 77 08 becomes
            // 0x08776655.
            Assert.Equal(0x08776655, HBDevicesAccess.SMBUS_DwordReadBlockMode(connector, null, Memory, 0x78, true));

            // After the block-mode reads, an ordinary read must leave bit 0x1000 of the IP block's
            // register 0x10 clear.
            connector.ReadBuffer(Memory, 0x78, 4);
            Assert.Equal(0u, ip.HTreadUint(0x10) & 0x1000);

            // A block read that fails, here on an adapter not opened yet, turns the stop back on.
            DevaSys unopened = new DevaSys(new DevasysCore(0));
            // Both read overloads are tried on the same unopened adapter, and each is checked the
            // same way.
            foreach (Action read in new Action[] { () => HBDevicesAccess.SMBUS_DwordReadBlockMode(unopened, null, Memory, 0x78),
                                                   () => HBDevicesAccess.SMBUS_DwordReadBlockMode(unopened, null, Memory, 0x78, true) })
            {
                Assert.Throws<Exception>(read);
                Assert.Throws<Exception>(() => unopened.Write(Memory, 0x78));
                // After each failed read the adapter's transfer type is I2C_TRANS_NOADR again, and
                // a plain Write still throws since the adapter stays unopened.
                Assert.Equal(I2C_TRANS_TYPE.I2C_TRANS_NOADR, unopened.DeVaSysCore.TransType);
            }
        }

        [Fact]
        public void GoshenReportsNamedAccessErrors()
        {
            GoshenI2CInterfaceAccess goshen = new GoshenI2CInterfaceAccess(OpenWithMcu());
            // Named access with no XmlDocumentPath set throws this exact message.
            Assert.Equal("Set XML path in: XmlDocumentPath property", Assert.Throws<Exception>(() => goshen.ReadFPGAReg("BOARD_CONTROL")).Message);

            goshen.XmlDocumentPath = Path.Combine(AppContext.BaseDirectory, "FpgaRegisterMap.xml");
            Assert.Contains("NO_SUCH_REGISTER", Assert.Throws<Exception>(() => goshen.WriteFPGAReg("NO_SUCH_REGISTER", 1u)).Message);

            // The setter itself throws for a missing file, so the path is checked when it is
            // assigned rather than on first use.
            Assert.ThrowsAny<Exception>(() => goshen.XmlDocumentPath = Path.Combine(AppContext.BaseDirectory, "missing.xml"));
        }
    }
}
