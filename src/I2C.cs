using System;

namespace Intel.GALDETRO.Services.I2C
{
    /// <summary>
    /// Available I2C devices
    /// </summary>
    public enum I2CDevice
    {
        /// <summary>
        /// DeVaSys adapter
        /// </summary>
        DeVaSys,
        /// <summary>
        /// iPort adapter
        /// </summary>
        iPort,
        /// <summary>
        /// Fpga I2C
        /// </summary>
        FpgaI2C,
        /// <summary>
        /// Ftdi Cable
        /// </summary>
        Ftdi,
        /// <summary>
        /// XDP cable
        /// </summary>
        XDP,
        /// <summary>
        /// Fpga I2C, new D06 native support.
        /// </summary>
        FpgaI2CIp,
        /// <summary>
        /// OS I2C device with IPC.
        /// </summary>
        IPC,

        /// <summary>
        /// CPU I2C accesss by VCD mode (Debug)
        /// </summary>
        CPUI2C,
        /// <summary>
        /// Thumbking Cable
        /// </summary>
        ThumbKing,
        /// <summary>
        /// TTK3 cable
        /// </summary>
        TTK3

    }

    /// <summary>
    /// Clock Freq
    /// </summary>
    public enum Freq
    {
        /// <summary>
        /// 100KHz
        /// </summary>
        F100Khz,
        /// <summary>
        /// 200KHz
        /// </summary>
        F200Khz,
        /// <summary>
        /// 400Khz
        /// </summary>
        F400Khz,
        /// <summary>
        /// 1Mhz
        /// </summary>
        F1000Khz,
        /// <summary>
        /// High speed 1.7Mhz
        /// </summary>
        HS1p7Mhz,
        /// <summary>
        /// High speed 3.4Mhz
        /// </summary>
        HS3p4Mhz
    }

    /// <summary>
    /// The values are ordinal. NOADR_NS differs from NOADR only by name, as nothing here gives it a
    /// meaning.
    /// </summary>
    public enum I2C_TRANS_TYPE
    {
        I2C_TRANS_NOADR,
        I2C_TRANS_8ADR,
        I2C_TRANS_16ADR,
        I2C_TRANS_NOADR_NS
    }


    /// <summary>
    /// The explicit values start at 1, so default(SerialBusCtlSpeed) is 0 and is not a named
    /// member.
    /// </summary>
    public enum SerialBusCtlSpeed
    {
        F100Khz = 1,
        F200khz = 2
    }

    /// <summary>
    /// Slave addresses passed to these methods are 8-bit forms. VcdI2cIp shifts them right by one
    /// to get the 7-bit address.
    /// </summary>
    public interface I2CInterface
    {
        /// <summary>
        /// For IP only
        /// </summary>
        void SendStop(bool doStop);

        /// <summary>
        /// For IP only
        /// </summary>
        void _SetDelayAfterOffsetWrite(int timeInMilliSec);

        void Open();

        void Close();

        void SetClock(int inKhz);

        int GetClock();

        void Lock();

        void Unlock();
        
        /// <summary>
        /// size must not exceed data.Length.
        /// </summary>
        void Write(Byte deviceAddress, Byte offset, Byte[] data, int size);

        void Write(Byte deviceAddress, Byte offset, Byte[] data);

        void Write(Byte deviceAddress, Byte offset, UInt32 data);

        void Write(Byte deviceAddress, Byte offset, Byte data);

        void Write(Byte deviceAddress, Byte offset);

        void Write(Byte deviceAddress, Byte[] wtData);

        void Write(Byte deviceAddress, Byte[] wtData, int size);

        void Write(Byte deviceAddress, Byte command, Byte offset, UInt32 data);

        void WriteByte(Byte deviceAddress, Byte data);

        Byte[] ReadBuffer(Byte deviceAddress, Byte offset, int size);

        UInt32 ReadUInt32(Byte deviceAddress, Byte offset, int size);

        /// <summary>
        /// Reads from the device's current address pointer with no offset write first.
        /// </summary>
        UInt32 ReadUInt32(Byte deviceAddress, int size);

        Byte[] ReadBuffer(Byte deviceAddress, int size, Byte[] wtBuffer);

        UInt32 ReadUInt32(Byte deviceAddress, int size, Byte[] wtBuffer);

        UInt32 ReadUInt32(Byte deviceAddress, Byte command, Byte offset, int size);

        Byte[] ReadBuffer(Byte deviceAddress, int size);

        Byte ReadByte(Byte deviceAddress);

        void ReadModifyWriteUInt32(Byte deviceAddress, Byte offset, UInt32 andMask, UInt32 orMask);
    }

    public interface IFpgaI2CInterfaceAccess
    {
        void WriteFPGAReg(UInt32 registerAddress, UInt32 data);

        void WriteFPGAReg(String registerName, UInt32 data);

        UInt32 ReadFPGAReg(String registerName);

        UInt32 ReadFPGAReg(UInt32 registerAddress);
    }
}
