/*
 * Tests the ThumbKing and TTK3 connectors that the factory opens. Each connector runs the shared
 * Exercise transfers. The tests then check the clock, locking across threads, forwarding of the
 * FTDI device manager's server events, that two TTK3 kits use separate buses, and the failure
 * messages. Each connector is closed at the end.
 */
using System;
using System.Threading.Tasks;
using Intel.GALDETRO.Hardware.HardwareDeviceManager;
using Intel.GALDETRO.Services.I2C;
using Xunit;
using static I2C.Tests.Transfers;

namespace I2C.Tests
{
    public class KitTests
    {
        [Fact]
        public void ThumbKingTransfersLocksAndPassesServerEvents()
        {
            // The cast throws InvalidCastException if the factory returns any other connector
            // type.
            ThumbKing connector = (ThumbKing)I2CInterfaceFactory.OpenInterfaceThumbKing();
            Exercise(connector);
            connector.SetClock(400);
            Assert.Equal(400, connector.GetClock());

            // While this thread holds the lock, the task's Lock blocks, so Wait times out after
            // 200 ms; after Unlock the task must take and release the lock within 5 s.
            connector.Lock();
            Task other = Task.Run(() => { connector.Lock(); connector.Unlock(); });
            Assert.False(other.Wait(200));
            connector.Unlock();
            Assert.True(other.Wait(5000));

            int down = 0, up = 0;
            connector.ServerDownEvent += () => down++;
            connector.ServerUpEvent += () => up++;
            // A down and an up reported on the FTDI device manager must each raise the matching
            // connector event exactly once.
            HardwareDeviceManager manager = (HardwareDeviceManager)HardwareDeviceManagerInterfaceControl.GetDevice(DeviceType.FTDI, null);
            manager.ReportServerDown();
            manager.ReportServerUp();
            Assert.Equal(1, down);
            Assert.Equal(1, up);
            connector.Close();
        }

        [Fact]
        public void Ttk3KitsTransferOnTheirOwnBuses()
        {
            I2CInterface first = I2CInterfaceFactory.OpenInterfaceTtk3("TTK3-SIM-1");
            I2CInterface second = I2CInterfaceFactory.OpenInterfaceTtk3("TTK3-SIM-2");

            Exercise(first);
            // The second kit still reads 9 at 0x50 after the first writes 1 there, so the two
            // names open separate buses.
            second.Write(Memory, 0x50, new byte[] { 9 });
            first.Write(Memory, 0x50, new byte[] { 1 });
            Assert.Equal(new byte[] { 9 }, second.ReadBuffer(Memory, 0x50, 1));
            // On a TTK3 connector GetClock returns -1, and SetClock throws NotSupportedException
            // further down.
            Assert.Equal(-1, first.GetClock());

            first.Close();
            second.Close();
        }

        [Fact]
        public void ReportsErrors()
        {
            Assert.StartsWith("Thumbking.Open caught exception: ",
                Assert.Throws<Exception>(() => I2CInterfaceFactory.OpenInterfaceThumbKing("TK-NONE")).Message);
            I2CInterface thumbKing = I2CInterfaceFactory.OpenInterfaceThumbKing();
            Assert.Throws<Exception>(() => thumbKing.Write(Absent, 0, (byte)1));
            thumbKing.Write(Memory, 0xD0, new byte[] { 0x21, 0x22 });
            Assert.Throws<Exception>(() => thumbKing.ReadBuffer(Absent, 2));
            Assert.Equal(new byte[] { 0x21, 0x22 }, thumbKing.ReadBuffer(Memory, 0xD0, 2));
            thumbKing.Close();

            Assert.Equal("Call 'Open' function prior to 'ReadByte' in TTK3 I2C 'Ttk3Device'",
                Assert.Throws<Exception>(() => new Ttk3Device().ReadByte(Memory)).Message);
            Assert.Throws<NotSupportedException>(() => I2CInterfaceFactory.OpenInterfaceTtk3().SetClock(100));
        }
    }
}
