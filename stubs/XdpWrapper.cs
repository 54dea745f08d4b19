// Stand-in: the XDP debug probe's I2C commands, in place of the probe and its driver. The probe
// masters one simulated bus.
using System;
using Stubs;

namespace Intel.GALDETRO.Wrappers.XDPWrapper
{
    public class ITP2commands
    {
        private static SimulatedI2CBus bus = new SimulatedI2CBus();

        /// <summary>
        /// The bus behind the probe, so that a caller can place a device on it.
        /// </summary>
        public static SimulatedI2CBus Bus
        {
            get { return bus; }
        }

        public void InitializeI2C()
        {
        }

        /// <summary>
        /// Writes writeData when it holds bytes, then reads readSize bytes; a pure write returns an
        /// empty array. Throws when the address is not acknowledged.
        /// </summary>
        public byte[] I2C(byte address, bool doStop, int readSize, byte[] writeData)
        {
            byte[] read = new byte[0];
            if ((writeData != null && writeData.Length > 0 && !bus.Write(address, writeData)) ||
                (readSize > 0 && (read = bus.Read(address, readSize)) == null))
            {
                throw new Exception(String.Format("XDP I2C: address 0x{0:x2} was not acknowledged", address));
            }
            return read;
        }
    }
}
