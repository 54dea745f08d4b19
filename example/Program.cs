using System;
using Intel.GALDETRO.Services.I2C;

namespace Example
{
    /// <summary>
    /// Opens the FTDI adapter, writes a few bytes to the memory at 0xA0 and reads them back.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            byte[] written = { 0x12, 0x34, 0x56, 0x78 };
            I2CInterface connector = I2CInterfaceFactory.OpenInterfaceFtdi(0);
            try
            {
                connector.Write(0xA0, 0x00, written);
                byte[] read = connector.ReadBuffer(0xA0, 0x00, written.Length);
                Console.WriteLine(String.Format("Wrote {0}, read back {1}", BitConverter.ToString(written), BitConverter.ToString(read)));
            }
            finally
            {
                I2CInterfaceFactory.CloseInterface(connector);
            }
        }
    }
}
