/*
 * Checks the FTDI connector: opening by device number, by the generic factory call and by channel,
 * that devices 0 and 1 answer as channels 0 and 1 on separate buses, that a reopened device stays
 * on its bus, the property lookups, and the error texts.
 */
using System;
using System.Collections.Generic;
using Intel.GALDETRO.Services.I2C;
using Intel.GALDETRO.Wrappers.FtdiWrapper;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class FtdiTests
    {
        [Fact]
        public void OpensByNumberAndChannelAndTransfers()
        {
            I2CInterface deviceA = I2CInterfaceFactory.OpenInterfaceFtdi(0);
            I2CInterface deviceB = I2CInterfaceFactory.OpenInterface(I2CDevice.Ftdi, 1);
            I2CInterface channelA = I2CInterfaceFactory.OpenInterfaceFtdi(FTDI_CHANNEL.CHANNEL_0);
            I2CInterface channelB = I2CInterfaceFactory.OpenInterfaceFtdi(FTDI_CHANNEL.CHANNEL_1);

            Exercise(deviceA);
            // The two devices write different bytes at the same offset, and each channel must read
            // back its own device's byte, so device 0 pairs with CHANNEL_0 and device 1 with
            // CHANNEL_1.
            deviceB.Write(Memory, 0x50, new byte[] { 0xBB });
            deviceA.Write(Memory, 0x50, new byte[] { 0xAA });
            Assert.Equal(0xBB, channelB.ReadBuffer(Memory, 0x50, 1)[0]);
            Assert.Equal(0xAA, channelA.ReadBuffer(Memory, 0x50, 1)[0]);

            foreach (I2CInterface connector in new[] { deviceA, deviceB, channelA, channelB })
            {
                I2CInterfaceFactory.CloseInterface(connector);
            }
            // Closing null through the factory must not throw.
            I2CInterfaceFactory.CloseInterface(null);
        }

        [Fact]
        public void ReopenedDeviceKeepsItsChannel()
        {
            I2CInterface deviceB = I2CInterfaceFactory.OpenInterfaceFtdi(1);
            deviceB.Write(Memory, 0x58, new byte[] { 0xBB });
            I2CInterface deviceA = I2CInterfaceFactory.OpenInterfaceFtdi(0);
            deviceA.Write(Memory, 0x58, new byte[] { 0xAA });

            deviceA.Close();
            // After Close and Open, the connector must read back the 0xAA it wrote, not device 1's
            // 0xBB at the same offset.
            deviceA.Open();

            Assert.Equal(0xAA, deviceA.ReadBuffer(Memory, 0x58, 1)[0]);
        }

        [Fact]
        public void LooksDevicesUp()
        {
            Assert.Equal(new[] { "Stand-in FT2232H A", "Stand-in FT2232H B" }, FtdiDevice.GetDevicesPropertieValues("Description"));
            Assert.Equal(new[] { "SIM2232A", "SIM2232B" }, FtdiDevice.GetDevicesPropertieValues("SerialNumber"));
            // The last argument chooses between a whole-value match and a partial match: "FT2232H"
            // finds both devices when it is true and none when an exact match is asked for.
            Assert.Equal(new List<int> { 1 }, FtdiDevice.FindDevicesByPropertyValue("SerialNumber", "SIM2232B", false));
            Assert.Equal(new List<int> { 0, 1 }, FtdiDevice.FindDevicesByPropertyValue("Description", "FT2232H", true));
            Assert.Empty(FtdiDevice.FindDevicesByPropertyValue("Description", "FT2232H", false));
        }

        [Fact]
        public void ReportsErrors()
        {
            Assert.StartsWith("Incorrect device number it should be < 2",
                Assert.Throws<Exception>(() => I2CInterfaceFactory.OpenInterfaceFtdi(2)).Message);

            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceFtdi(0);
            Assert.Equal("FTDI Tx: Address 50 , No acknowledge from device",
                Assert.Throws<Exception>(() => connector.Write(Absent, 0, (byte)1)).Message);
            Assert.Equal("FTDI Rx: Address 50 , No acknowledge from device",
                Assert.Throws<Exception>(() => connector.ReadBuffer(Absent, 1)).Message);
            // A size of 5 is more than the 4 bytes of a uint, so the read throws.
            Assert.Equal("Size cannot be > 4", Assert.Throws<Exception>(() => connector.ReadUInt32(Memory, 0, 5)).Message);
            connector.Close();
        }
    }
}
