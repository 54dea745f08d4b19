/*
 * Tests the XDP and IPC probe connectors. Both run the shared Exercise transfers, and two IPC bus
 * indexes are checked for separation. The probe factory is checked to pick its connector from the
 * I2C_PROBE_TYPE environment variable or from an explicit HostInterfaceType. The error messages of
 * each connector and of the factory are checked too.
 */
using System;
using Intel.GALDETRO.Services.HostInterface;
using Intel.GALDETRO.Services.I2C;
using Intel.Ipc;
using Intel.Ipc.Interop;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class ProbeTests
    {
        [Fact]
        public void XdpTransfers()
        {
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceXdp();
            Exercise(connector);
            connector.Close();
        }

        [Fact]
        public void IpcBusesTransferAndCloseDisconnects()
        {
            I2CInterface bus0 = I2CInterfaceFactory.OpenIPCInteface(0);
            I2CInterface bus1 = I2CInterfaceFactory.OpenIPCInteface(1);

            Exercise(bus0);
            bus1.Write(Memory, 0x50, new byte[] { 9, 9 });
            bus0.Write(Memory, 0x50, new byte[] { 1, 2 });
            Assert.Equal(new byte[] { 9, 9 }, bus1.ReadBuffer(Memory, 0x50, 2));

            // Closing one IPC bus leaves the IPC connection disconnected, so a later read on the
            // other bus throws as well.
            bus0.Close();
            uint clientId = 0;
            Assert.Equal(IPC_ConnectStatus.IPC_ConnectStatus_Disconnected, IpcConnection.IPC_GetConnectionStatus(ref clientId));
            Assert.ThrowsAny<Exception>(() => bus1.ReadByte(Memory));
        }

        [Fact]
        public void OpensTheProbeThatIsSetOrAsked()
        {
            // The variable is process-wide, so the finally block clears it even when an assertion
            // fails, and later tests that need it unset still find it unset.
            try
            {
                Environment.SetEnvironmentVariable("I2C_PROBE_TYPE", "XDP");
                Assert.IsType<ItpDevice>(I2CInterfaceFactory.OpenProbeI2cInterface());
                Environment.SetEnvironmentVariable("I2C_PROBE_TYPE", "IPC");
                Assert.IsType<IpcI2c>(I2CInterfaceFactory.OpenProbeI2cInterface());
            }
            finally
            {
                Environment.SetEnvironmentVariable("I2C_PROBE_TYPE", null);
            }
            Assert.IsType<ItpDevice>(I2CInterfaceFactory.OpenProbeI2cInterface(HostInterfaceType.XDP));
            Assert.IsType<IpcI2c>(I2CInterfaceFactory.OpenProbeI2cInterface(HostInterfaceType.IPC));
        }

        [Fact]
        public void ReportsErrors()
        {
            I2CInterface ipc = I2CInterfaceFactory.OpenIPCInteface(0);
            // The whole message is compared, so any change to its wording fails this assertion.
            Assert.Equal("NACK reviced from the slave device. Address:50",
                Assert.Throws<Exception>(() => ipc.ReadBuffer(Absent, 0, 1)).Message);
            // Opening bus index 2 throws, unlike indexes 0 and 1.
            Assert.ThrowsAny<Exception>(() => I2CInterfaceFactory.OpenIPCInteface(2));
            ipc.Close();

            I2CInterface xdp = I2CInterfaceFactory.OpenInterfaceXdp();
            Assert.Contains("0x50", Assert.Throws<Exception>(() => xdp.Write(Absent, 0, (byte)1)).Message);

            Environment.SetEnvironmentVariable("I2C_PROBE_TYPE", null);
            // With the variable unset, the parameterless call finds no configured host interface
            // and throws exactly this message.
            Assert.Equal("Cannot detect host interface XDP/LTB configured on this host",
                Assert.Throws<Exception>(() => I2CInterfaceFactory.OpenProbeI2cInterface()).Message);
        }
    }
}
