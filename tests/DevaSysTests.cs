/*
 * Checks the DevaSys adapter connector: opening two adapters by number, plain and offset transfers
 * with and without a stop, the static lookups over connected adapters, the DevasysCore handle that
 * a lookup returns, and the exception texts for missing devices and bad numbers.
 */
using System;
using Intel.GALDETRO.Services.I2C;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class DevaSysTests
    {
        [Fact]
        public void OpensAdaptersAndTransfers()
        {
            DevaSys first = (DevaSys)I2CInterfaceFactory.OpenInterfaceDevaSys(0);
            I2CInterface second = I2CInterfaceFactory.OpenInterface(I2CDevice.DeVaSys, 1);

            Exercise(first);
            // The two words go out lowest byte first, so 0x44332211 reads back as 11 22 33 44,
            // followed by 55 66 77 88.
            first.Write(Memory, 0x60, new UInt32[] { 0x44332211, 0x88776655 });
            Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 }, first.ReadBuffer(Memory, 0x60, 8));
            first.Write(Memory, 0x50, new byte[] { 1, 2, 3 });
            // Both adapters write at the same offset and each must read back its own bytes, which
            // shows that they drive separate buses.
            second.Write(Memory, 0x50, new byte[] { 9, 9, 9 });
            Assert.Equal(new byte[] { 1, 2, 3 }, first.ReadBuffer(Memory, 0x50, 3, false));
            first._SetDelayAfterOffsetWrite(1);
            // This overload takes its offset from the byte array, here 0x51, and since 1 2 3 were
            // written at 0x50, the two bytes from 0x51 are 2 and 3.
            Assert.Equal(new byte[] { 2, 3 }, first.ReadBuffer(Memory, 2, new byte[] { 0x51 }, false));
            first.SendStop(true);
            Assert.Equal(new byte[] { 9, 9, 9 }, second.ReadBuffer(Memory, 0x50, 3));

            first.Close();
            second.Close();
        }

        [Fact]
        public void FindsAdapters()
        {
            Assert.Equal(2, DevaSys.GetNumberOfConnectedDevices());
            // Adapter numbers start at 0 and their IO addresses at 1, so number 1 maps to address
            // 2, and the unknown address 9 gives null instead of throwing.
            Assert.Equal(2, DevaSys.GetDeviceIOaddressByNumber(1));
            Assert.Equal("SIMDVS0001", DevaSys.GetDeviceSerialNumber(0));
            Assert.Equal(new[] { "1", "2" }, DevaSys.GetIOAddresses());
            Assert.Equal(new[] { "SIMDVS0001", "SIMDVS0002" }, DevaSys.GetSerailNumbers());
            Assert.Null(DevaSys.FindDeviceByIOaddress(9));

            DevasysCore core = DevaSys.FindDeviceByIOaddress(2);
            core.Init();
            Assert.Equal("SIMDVS0002", core.GetSeralID().ToString());
            core.ConfigIOPorts(0x5A);
            Assert.Equal(0x5Au, core.ReadIOConfig());
            core.UnInit();
            Assert.NotEqual(0ul, DevasysCore.DAPI_GetDriverVersion());
        }

        [Fact]
        public void ReportsErrors()
        {
            DevaSys connector = (DevaSys)I2CInterfaceFactory.OpenInterfaceDevaSys(0);
            Assert.Equal("Tx error. Address: 0x50 NAK at 0x50",
                Assert.Throws<Exception>(() => connector.Write(Absent, 0, (byte)1)).Message);
            Assert.Equal("Rx error. Address: 0x51 NAK at 0x51",
                Assert.Throws<Exception>(() => connector.ReadBuffer(Absent, 1)).Message);
            // An offset write without a stop that fails leaves the stop on for later transfers.
            foreach (Action read in new Action[] { () => connector.ReadBuffer(Absent, 0, 1, false),
                                                   () => connector.ReadBuffer(Absent, 1, new byte[] { 0 }, false) })
            {
                Assert.Throws<Exception>(read);
                connector.Write(Memory, 0);
                // After each failed read, the next plain write must go out as I2C_TRANS_NOADR, so
                // the failure must not leave another transfer type set.
                Assert.Equal(I2C_TRANS_TYPE.I2C_TRANS_NOADR, connector.DeVaSysCore.TransType);
            }
            connector.Close();

            // Only adapters 0 and 1 exist, so number 2 fails to open, and the lookups reject
            // negative numbers with their own messages.
            Assert.Equal("Can not find connected DevaSys device!",
                Assert.Throws<Exception>(() => I2CInterfaceFactory.OpenInterfaceDevaSys(2)).Message);
            Assert.Equal("Wrong input -1 for DevaSys::GetDeviceIOaddressByNumber function",
                Assert.Throws<Exception>(() => DevaSys.GetDeviceIOaddressByNumber(-1)).Message);
            Assert.Equal("Wrong input -1 for DevaSys::GetDeviceSerialNumber function",
                Assert.Throws<Exception>(() => DevaSys.GetDeviceSerialNumber(-1)).Message);
        }
    }
}
