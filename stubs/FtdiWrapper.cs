// Stand-in: the FTDI driver and its I2C wrapper, in place of one dual-channel high-speed FTDI
// device (index 0 is channel "A", index 1 channel "B", each mastering a simulated bus of its own).
using System;
using System.Text;
using Stubs;

namespace Intel.GALDETRO.Wrappers.FtdiWrapper
{
    public enum FTDI_CHANNEL
    {
        CHANNEL_0,
        CHANNEL_1
    }

    public struct FTC_PAGE_WRITE_DATA
    {
        public uint NumPages;
        public uint NumBytesPerPage;
    }

    /// <summary>
    /// The I2C calls on the high-speed device. Status 0 is success; a handle is the channel index
    /// plus one.
    /// </summary>
    public static class I2CWrapper
    {
        #region Fields
        const uint FTC_SUCCESS = 0;
        const uint FTC_INVALID_HANDLE = 1;
        const uint FTC_DEVICE_NOT_FOUND = 2;
        const uint FTC_NO_ACKNOWLEDGE = 3;

        internal const string DeviceName = "Stand-in FT2232H";
        const uint LocationId = 0x2101;
        internal static readonly string[] Channels = { "A", "B" };
        static readonly SimulatedI2CBus[] Buses = { new SimulatedI2CBus(), new SimulatedI2CBus() };
        static readonly string[] ErrorTexts = { "Success", "Invalid handle", "Device not found", "No acknowledge from device" };
        #endregion

        /// <summary>
        /// The bus behind a channel, so that a caller can place a device on it.
        /// </summary>
        public static SimulatedI2CBus GetBus(int channelIndex)
        {
            return Buses[channelIndex];
        }

        public static uint I2C_GetNumHiSpeedDevices(ref uint numDevices)
        {
            numDevices = (uint)Channels.Length;
            return FTC_SUCCESS;
        }

        public static uint I2C_GetHiSpeedDeviceNameLocIDChannel(uint deviceIndex, byte[] name, uint nameSize, ref uint locationID,
                                                                byte[] channel, uint channelSize, ref uint deviceType)
        {
            if (deviceIndex >= Channels.Length)
            {
                return FTC_DEVICE_NOT_FOUND;
            }
            CopyTerminated(DeviceName, name, nameSize);
            CopyTerminated(Channels[deviceIndex], channel, channelSize);
            locationID = LocationId;
            deviceType = 0;
            return FTC_SUCCESS;
        }

        public static uint I2C_OpenHiSpeedDevice(string name, uint locationID, string channel, ref IntPtr handle)
        {
            int index = Array.IndexOf(Channels, channel);
            if (name != DeviceName || locationID != LocationId || index < 0)
            {
                return FTC_DEVICE_NOT_FOUND;
            }
            handle = new IntPtr(index + 1);
            return FTC_SUCCESS;
        }

        public static uint I2C_InitDevice(IntPtr handle, uint clockDivisor)
        {
            // InitDevice, the divide-by-five call, SetLoopback, SetMode and Close only check the
            // handle in this stub and touch no device, unlike the FTDI library, which configures
            // or closes it.
            return HandleStatus(handle);
        }

        public static uint I2C_TurnOffDivideByFiveClockingHiSpeedDevice(IntPtr handle)
        {
            return HandleStatus(handle);
        }

        public static uint I2C_SetClock(IntPtr handle, uint clockDivisor, ref uint actualClockFrequencyInHz)
        {
            // Only the reported frequency is computed from the divisor here; no clock is set in
            // this stub, unlike the FTDI library, which programs the device clock. For a divisor
            // of 29, 60000000 / ((1 + 29) * 2) gives 1000000 Hz.
            actualClockFrequencyInHz = 60000000 / ((1 + clockDivisor) * 2);
            return HandleStatus(handle);
        }

        public static uint I2C_SetLoopback(IntPtr handle, bool loopbackState)
        {
            return HandleStatus(handle);
        }

        public static uint I2C_SetMode(IntPtr handle, uint communicationsMode)
        {
            return HandleStatus(handle);
        }

        public static uint I2C_Close(IntPtr handle)
        {
            return HandleStatus(handle);
        }

        /// <summary>
        /// Sends data to the device that control[0] addresses.
        /// </summary>
        public static uint I2C_Write(IntPtr handle, byte[] writeControlBuffer, uint numControlBytesToWrite, bool controlAcknowledge,
                                     uint controlAckTimeoutmSecs, bool stopCondition, uint dataWriteTypes, byte[] writeDataBuffer,
                                     uint numDataBytesToWrite, bool dataAcknowledge, uint dataAckTimeoutmSecs,
                                     ref FTC_PAGE_WRITE_DATA pageWriteData)
        {
            SimulatedI2CBus bus = Bus(handle);
            if (bus == null)
            {
                return FTC_INVALID_HANDLE;
            }
            byte[] data = new byte[numDataBytesToWrite];
            Buffer.BlockCopy(writeDataBuffer, 0, data, 0, data.Length);
            // Only control byte 0, the device address, goes on the bus in this stub; the other
            // control bytes and the acknowledge, timeout, stop and page-write arguments are
            // ignored, unlike the FTDI library, which sends every control byte before the data.
            return bus.Write(writeControlBuffer[0], data) ? FTC_SUCCESS : FTC_NO_ACKNOWLEDGE;
        }

        /// <summary>
        /// Sends control bytes 1 on to the device that control[0] addresses, then reads.
        /// </summary>
        public static uint I2C_Read(IntPtr handle, byte[] writeControlBuffer, uint numControlBytesToWrite, bool controlAcknowledge,
                                    uint controlAckTimeoutmSecs, uint dataReadTypes, byte[] readDataBuffer, uint numDataBytesToRead)
        {
            SimulatedI2CBus bus = Bus(handle);
            if (bus == null)
            {
                return FTC_INVALID_HANDLE;
            }
            if (numControlBytesToWrite > 1)
            {
                byte[] control = new byte[numControlBytesToWrite - 1];
                Buffer.BlockCopy(writeControlBuffer, 1, control, 0, control.Length);
                if (!bus.Write(writeControlBuffer[0], control))
                {
                    return FTC_NO_ACKNOWLEDGE;
                }
            }
            byte[] read = bus.Read(writeControlBuffer[0], (int)numDataBytesToRead);
            if (read == null)
            {
                return FTC_NO_ACKNOWLEDGE;
            }
            Buffer.BlockCopy(read, 0, readDataBuffer, 0, read.Length);
            return FTC_SUCCESS;
        }

        public static uint I2C_GetErrorCodeString(string language, uint statusCode, byte[] errorMessage, uint bufferSize)
        {
            if (statusCode >= ErrorTexts.Length)
            {
                return FTC_DEVICE_NOT_FOUND;
            }
            CopyTerminated(ErrorTexts[statusCode], errorMessage, bufferSize);
            return FTC_SUCCESS;
        }

        #region Private Methods
        private static uint HandleStatus(IntPtr handle)
        {
            return Bus(handle) == null ? FTC_INVALID_HANDLE : FTC_SUCCESS;
        }

        private static SimulatedI2CBus Bus(IntPtr handle)
        {
            long index = handle.ToInt64() - 1;
            return index >= 0 && index < Buses.Length ? Buses[index] : null;
        }

        private static void CopyTerminated(string text, byte[] buffer, uint bufferSize)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text + "\0");
            Buffer.BlockCopy(bytes, 0, buffer, 0, (int)Math.Min(bytes.Length, Math.Min(bufferSize, buffer.Length)));
        }
        #endregion
    }

    /// <summary>
    /// The FTDI device list.
    /// </summary>
    public class FTDI2XX
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_INVALID_HANDLE,
            FT_DEVICE_NOT_FOUND
        }

        public class FT_DEVICE_INFO_NODE
        {
            public string Description;
            public string SerialNumber;
        }

        public FT_STATUS GetNumberOfDevices(ref UInt32 devcount)
        {
            devcount = (UInt32)I2CWrapper.Channels.Length;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Fills as many entries as the list holds, up to the number of devices.
        /// </summary>
        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] devicelist)
        {
            string[] channels = I2CWrapper.Channels;
            for (int i = 0; i < devicelist.Length && i < channels.Length; i++)
            {
                devicelist[i] = new FT_DEVICE_INFO_NODE();
                devicelist[i].Description = I2CWrapper.DeviceName + " " + channels[i];
                devicelist[i].SerialNumber = "SIM2232" + channels[i];
            }
            return FT_STATUS.FT_OK;
        }
    }
}
