/*
 * Static helpers for four-byte reads and writes on an I2CInterface in two framings. Ramp-mode
 * calls address the device directly and pass the offset as the first byte. Block-mode calls
 * address the fixed value 240 and carry the device address, a count and the offset as payload;
 * their reads turn STOP off for the transfer. Both read framings ask for five bytes, drop the
 * first and return the next four.
 */
using System;
using stlibs;
using tutilities;
namespace Intel.GALDETRO.Services.I2C
{
    public class HBDevicesAccess
    {



        /// <summary>
        /// Reads five bytes at the offset and keeps bytes 1 to 4, e.g. {x, a, b, c, d} gives {a, b,
        /// c, d}.
        /// </summary>
        public static byte[] SMBUS_DwordReadRampMode(I2CInterface connector, stlibs.stlibs m, byte deviceBaseAddress, byte offset)
        {
            try
            {
                byte[] data = new byte[4];

                byte[] dataReceived = connector.ReadBuffer(deviceBaseAddress, offset, 5);
                Buffer.BlockCopy(dataReceived, 1, data, 0, data.Length);
                return data;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public static byte[] SMBUS_DwordReadBlockMode(I2CInterface connector, stlibs.stlibs m, byte deviceBaseAddress, byte offset)
        {
            try
            {
                byte[] dataReceived;
                byte[] data = new byte[4];
                byte[] configData = new byte[3];
                configData[0] = ((byte)(deviceBaseAddress | 1)); // Device address and "read" first bit
                configData[1] = 1; // Size of Rd
                configData[2] = offset;
                // STOP is off while the read runs, and both the normal path and the catch restore
                // it.
                connector.SendStop(false);
                // The control bytes become 240 with bit 0 set, giving 241, followed by configData;
                // e.g. device 0x50 and offset 0x10 go out as {241, 0x51, 1, 0x10}.
                dataReceived = connector.ReadBuffer((byte)240, 5, configData);
                // STOP must be switched back on, or every later transfer on this connector would
                // also leave the bus open; the catch below does it when ReadBuffer throws.
                connector.SendStop(true);
                Buffer.BlockCopy(dataReceived, 1, data, 0, data.Length);
                return data;
            }
            catch (Exception ex)
            {
                // Restores STOP before rethrowing, so a failed read leaves the flag on.
                connector.SendStop(true);
                throw ex;
            }
        }

        /// <summary>
        /// Same transfer as the array form; the four kept bytes are converted by
        /// Converter.ByteArrayToInt32.
        /// </summary>
        public static int SMBUS_DwordReadBlockMode(I2CInterface connector, stlibs.stlibs m, byte deviceBaseAddress, byte offset, bool returnInt32)
        {
            try
            {
                byte[] dataReceived;
                byte[] data = new byte[4];
                byte[] configData = new byte[3];
                configData[0] = ((byte)(deviceBaseAddress | 1)); // Device address and "read" first bit
                configData[1] = 1; // Size of Rd
                configData[2] = offset;
                connector.SendStop(false);
                dataReceived = connector.ReadBuffer((byte)240, 5, configData);
                connector.SendStop(true);
                Buffer.BlockCopy(dataReceived, 1, data, 0, data.Length);
                return Converter.ByteArrayToInt32(data);
            }
            catch (Exception ex)
            {
                connector.SendStop(true);
                throw ex;
            }
        }

        /// <summary>
        /// Goes through the Write(address, offset, data) overload, so the bus sees
        /// {deviceBaseAddress, size, offset, data...} after address 240. The int address and the
        /// size are cut to their low eight bits.
        /// </summary>
        public static void SMBUS_DwordWriteBlockMode(I2CInterface connector, stlibs.stlibs m, int deviceBaseAddress, byte offset, byte[] data, int size)
        {
            try
            {
                byte[] dataToSend = new byte[size + 2];
                dataToSend[1] = offset;
                dataToSend[0] = ((byte)(size));
                Buffer.BlockCopy(data, 0, dataToSend, 2, size);
                connector.Write((byte)240, (byte)deviceBaseAddress, dataToSend);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends {offset, size, data...} to the device; a size larger than data.Length makes
        /// BlockCopy throw before the write.
        /// </summary>
        public static void SMBUS_DwordWriteRampMode(I2CInterface connector, stlibs.stlibs m, byte deviceBaseAddress, byte offset, byte[] data, int size)
        {
            try
            {
                byte[] dataToSend = new byte[size + 1];
                dataToSend[0] = ((byte)(size));
                Buffer.BlockCopy(data, 0, dataToSend, 1, size);
                connector.Write(deviceBaseAddress, offset, dataToSend);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
