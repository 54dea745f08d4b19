using System;
using Intel.GALDETRO.Services.I2C;
using Xunit;

// The stand-ins' buses are shared by the tests, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace I2C.Tests
{
    /// <summary>
    /// The transfers that every connector offers, run against the memory at 0xA0.
    /// </summary>
    static class Transfers
    {
        public const byte Memory = 0xA0;
        public const byte Absent = 0x50;

        public static void Exercise(I2CInterface connector)
        {
            // Writes with an offset: the later write sends only its first 3 bytes.
            connector.Write(Memory, 0x13, new byte[] { 4 });
            connector.Write(Memory, 0x14, (byte)5);
            connector.Write(Memory, 0x10, new byte[] { 1, 2, 3, 0xEE, 0xEE }, 3);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, connector.ReadBuffer(Memory, 0x10, 5));

            connector.Write(Memory, 0x20, 0x44332211u);
            Assert.Equal(0x44332211u, connector.ReadUInt32(Memory, 0x20, 4));
            connector.ReadModifyWriteUInt32(Memory, 0x20, 0xFFFF00FFu, 0x0000AA00u);
            Assert.Equal(new byte[] { 0x11, 0xAA, 0x33, 0x44 }, connector.ReadBuffer(Memory, 0x20, 4));

            // Writes without an offset: the first byte sets the memory's pointer.
            connector.Write(Memory, new byte[] { 0x32, 8, 9 });
            connector.Write(Memory, new byte[] { 0x30, 6, 7, 0xEE }, 3);
            Assert.Equal(new byte[] { 6, 7, 8, 9 }, connector.ReadBuffer(Memory, 4, new byte[] { 0x30 }));
            Assert.Equal(0x09080706u, connector.ReadUInt32(Memory, 4, new byte[] { 0x30 }));

            // Reads from the pointer that the last write left.
            connector.Write(Memory, 0x31);
            Assert.Equal(new byte[] { 7, 8 }, connector.ReadBuffer(Memory, 2));
            connector.WriteByte(Memory, 0x32);
            Assert.Equal(8, connector.ReadByte(Memory));
            connector.Write(Memory, 0x30);
            Assert.Equal(0x09080706u, connector.ReadUInt32(Memory, 4));

            // Command and offset: the memory takes the command as its pointer.
            connector.Write(Memory, 0x40, 0x41, 0xDDCCBBAAu);
            Assert.Equal(0xDDCCBBAAu, connector.ReadUInt32(Memory, 0x40, 0x41, 4));
        }
    }
}
