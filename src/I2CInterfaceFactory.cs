/*
 * Builds and opens I2C connectors for several adapter kinds, all returned as the common
 * I2CInterface type. OpenInterface is the central switch. It reads adapter-specific settings from
 * an untyped object array, constructs the matching connector and, in every case except DeVaSys,
 * calls Open before returning it. The typed OpenInterface helpers pack their arguments in the
 * order and exact types that the switch unboxes. The FPGA-over-connector and VCD IP helpers build
 * their connectors directly instead. OpenProbeI2cInterface picks XDP or IPC from the detected host
 * interface type, and CloseInterface closes a connector while tolerating null.
 */
using System;
using Intel.GALDETRO.Services.HostInterface;
using Intel.GALDETRO.Wrappers.FtdiWrapper;

namespace Intel.GALDETRO.Services.I2C
{
    public class I2CInterfaceFactory
    {
        /// <summary>
        /// Passes a null deviceId. The call binds to the string overload in its normal form, so
        /// _params is forwarded as the same array rather than being wrapped inside another one.
        /// </summary>
        public static I2CInterface OpenInterface(I2CDevice device, params object[] _params)
        {
            return OpenInterface(device, null, _params);
        }

        /// <summary>
        /// Values in _params are unboxed with casts, so each must be boxed as exactly the type its
        /// case expects. An int passed where a uint or ulong is read raises InvalidCastException.
        /// deviceId is read only by the ThumbKing and TTK3 cases. A device value with no case here
        /// falls through and returns null.
        /// </summary>
        public static I2CInterface OpenInterface(I2CDevice device, string deviceId, params object[] _params)
        {
            int busno = 0;

            I2CInterface connector = null;
            VcdI2Cdevice vcdI2CbusDevice;

            switch (device)
            {
                case I2CDevice.DeVaSys:
                    // The bus number stays 0 unless exactly one parameter is given. For example,
                    // _params = {2} opens bus 2, while {} or {2, 3} both use bus 0.
                    if (_params != null && _params.Length == 1)
                    {
                        busno = (int)_params[0];
                    }
                    // Returned before any Open call, so this connector comes back unopened.
                    return new DevaSys(busno);

                case I2CDevice.FpgaI2C:
                    // Exactly eight values are required; any other count, or a null array, throws
                    // before anything is built.
                    if (_params == null || _params.Length != 8)
                    {
                        throw new Exception("Wrong number of parameter for FPGA I2C device!");
                    }
                    else
                    {
                        // The expected order is the host interface, a ulong base address, then six
                        // uint values matching the cmd, dataW, status, dataRead, ready and
                        // i2cAddress parameters of OpenInterfaceFpgaI2C.
                        vcdI2CbusDevice = new VcdI2Cdevice((IHostInterface)_params[0], (ulong)_params[1], (uint)_params[2],
                                                            (uint)_params[3], (uint)_params[4], (uint)_params[5],
                                                            (uint)_params[6], (uint)_params[7]);
                        // The register-level VcdI2Cdevice is wrapped by VcdFpgaI2CDevice, and that
                        // wrapper is the object handed back.
                        connector = new VcdFpgaI2CDevice(vcdI2CbusDevice);
                        connector.Open();
                    }
                    break;
                case I2CDevice.Ftdi:
                    // Requires one value that is a boxed int. A one-element array holding any
                    // other type throws the same message as a wrong count.
                    if (_params.Length == 1)
                    {
                        if (_params[0] is int)
                        {
                            connector = new FtdiDevice((int)_params[0]);
                        }
                        else
                        {
                            throw new Exception("FTDI must get device integer number");
                        }
                        connector.Open();
                    }
                    else
                    {
                        throw new Exception("FTDI must get device integer number");
                    }
                    break;
                case I2CDevice.XDP:
                    // No parameters are read for XDP.
                    connector = new ItpDevice();
                    connector.Open();
                    break;
                case I2CDevice.IPC:
                    // The first parameter is the index into the IPC I2C bus list that the
                    // connector retrieves when it opens.
                    connector = new IpcI2c((int)_params[0]);
                    connector.Open();
                    break;
                case I2CDevice.CPUI2C:
                    // The parameters must be a ulong address, a SerialBusCtlSpeed and an
                    // IHostInterface, in that order, as OpenCPUI2CInterface supplies them.
                    connector = new CpuSocI2C((ulong)_params[0], (SerialBusCtlSpeed)_params[1], (IHostInterface)_params[2]);
                    connector.Open();
                    break;
                case I2CDevice.ThumbKing:
                    connector = new ThumbKing(deviceId);
                    connector.Open();
                    break;
                case I2CDevice.TTK3:
                    connector = new Ttk3Device(deviceId);
                    connector.Open();
                    break;
            }
            return connector;
        }

        /// <summary>
        /// A string deviceId binds to the overload that takes deviceId, leaving _params empty. The
        /// empty-string default is passed to Ttk3Device as is.
        /// </summary>
        public static I2CInterface OpenInterfaceTtk3(string deviceId = "")
        {
            try
            {
                return OpenInterface(I2CDevice.TTK3, deviceId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static I2CInterface OpenInterfaceXdp()
        {
            try
            {
                return OpenInterface(I2CDevice.XDP);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static I2CInterface OpenInterfaceFtdi(FTDI_CHANNEL channel)
        {
            I2CInterface connector;
            try
            {
                // The enum is cast to int because the Ftdi case accepts only a boxed int.
                connector = OpenInterface(I2CDevice.Ftdi, (int)channel);

            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }

        /// <summary>
        /// A null default is passed straight through to the ThumbKing constructor.
        /// </summary>
        public static I2CInterface OpenInterfaceThumbKing(string deviceId = null)
        {
            try
            {
                return OpenInterface(I2CDevice.ThumbKing, deviceId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static I2CInterface OpenInterfaceFtdi(int deviceNumber)
        {
            I2CInterface connector;
            try
            {
                connector = OpenInterface(I2CDevice.Ftdi, deviceNumber);
            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }

        public static I2CInterface OpenInterfaceDevaSys(int deviceNumber)
        {
            I2CInterface connector;
            try
            {
                connector = OpenInterface(I2CDevice.DeVaSys, deviceNumber);
            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }

        /// <summary>
        /// Each argument is boxed as its declared type, which is exactly what the FpgaI2C case
        /// casts back. This way all eight values reach VcdI2Cdevice without an
        /// InvalidCastException.
        /// </summary>
        public static I2CInterface OpenInterfaceFpgaI2C(IHostInterface hif, ulong deviceBaseAddress, uint cmd, uint dataW, uint status,
                                              uint dataRead, uint ready, uint i2cAddress)
        {
            I2CInterface connector;
            try
            {
                connector = OpenInterface(I2CDevice.FpgaI2C, hif, deviceBaseAddress, cmd, dataW, status, dataRead, ready,
                                          i2cAddress);
            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }

        /// <summary>
        /// Builds the FPGA register interface on top of an existing I2C connector rather than a
        /// host interface. The connector parameter is reused to hold the new VcdFpgaI2CDevice, so
        /// the returned object wraps the one passed in.
        /// </summary>
        public static I2CInterface OpenInterfaceFpgaI2C(I2CInterface connector, uint fpgaAddress, uint cmd, uint dataW, uint status,
                                                        uint dataRead, uint ready, uint i2cAddress)
        {
            try
            {
                VcdI2Cdevice vcdI2CbusDevice = new VcdI2Cdevice(connector, fpgaAddress, cmd, dataW, status, dataRead, ready, i2cAddress);
                connector = new VcdFpgaI2CDevice(vcdI2CbusDevice);
                connector.Open();
                return connector;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Same as the previous overload, but the two extra offsets go to the VcdI2Cdevice
        /// constructor that accepts them.
        /// </summary>
        public static I2CInterface OpenInterfaceFpgaI2C(I2CInterface connector, uint fpgaAddress, uint cmd, uint dataW, uint status,
                                            uint dataRead, uint ready, uint i2cAddress, uint indirectDataOffset,uint indirectAddressOffset)
        {
            try
            {
                VcdI2Cdevice vcdI2CbusDevice = new VcdI2Cdevice(connector, fpgaAddress, cmd, dataW, status, dataRead, ready, i2cAddress, indirectDataOffset, indirectAddressOffset);
                connector = new VcdFpgaI2CDevice(vcdI2CbusDevice);
                connector.Open();
                return connector;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Constructed and opened directly rather than through the OpenInterface switch, which has
        /// no case for this connector.
        /// </summary>
        public static I2CInterface OpenInterfaceVcdIp(IHostInterface hif, ulong deviceBaseAddress, uint uintBaseAddress, Freq freq)
        {
            try
            {
                I2CInterface connector = new VcdI2cIp(hif, deviceBaseAddress, uintBaseAddress, freq);
                connector.Open();
                return connector;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// deviceNumber selects an entry from the IPC I2C bus list when Open runs.
        /// </summary>
        public static I2CInterface OpenIPCInteface(int deviceNumber)
        {
            I2CInterface connector;
            try
            {
                connector = OpenInterface(I2CDevice.IPC, deviceNumber);
            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }

        public static I2CInterface OpenProbeI2cInterface()
        {
            // The host type is discovered at run time, and the overload below turns it into a
            // connector.
            HostInterfaceType type = HInterfaceFactory.AutoProbeTypeDiscover();
            return OpenProbeI2cInterface(type);
        }

        public static I2CInterface OpenProbeI2cInterface(HostInterfaceType type)
        {
            if (type == HostInterfaceType.XDP)
            {
                return I2CInterfaceFactory.OpenInterfaceXdp();
            }
            else if (type == HostInterfaceType.IPC)
            {
                // Always opens the first IPC I2C bus, index 0.
                return I2CInterfaceFactory.OpenIPCInteface(0);
            }
            else
            {
                // Any host type other than XDP or IPC ends here with an exception.
                throw new Exception("Cannot detect host interface XDP/LTB configured on this host");
            }
        }

        public static void CloseInterface(I2CInterface connector)
        {
            try
            {
                // A null connector is ignored, so closing one that was never opened does nothing.
                if(connector==null)
                    return;
                connector.Close();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public static I2CInterface OpenCPUI2CInterface(ulong address, SerialBusCtlSpeed speed, IHostInterface hif)
        {
            I2CInterface connector;
            try
            {
                // Arguments are passed in the address, speed, host-interface order that the CPUI2C
                // case unboxes.
                connector = OpenInterface(I2CDevice.CPUI2C, address, speed, hif);
            }
            catch (Exception e)
            {
                throw e;
            }
            return connector;
        }
    }
}
