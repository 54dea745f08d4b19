/*
 * Reads and writes 32-bit registers that are reached indirectly through three host registers over
 * an I2CInterface. Every transfer is addressed to McuBaseAddress, with FPGABaseAddress as the
 * command byte and one host-register offset. A write sends the data to I2CHostDataWr and then the
 * register address to I2CHostAddress. A read sends the address with bit 0 set to I2CHostAddress
 * and then reads four bytes from I2CHostDataRd. Name-based overloads look up the numeric address
 * in the XML reader created when XmlDocumentPath is set, and the bit and field helpers are built
 * on these reads and writes.
 */
using System;
using stlibs;
using tutilities;
using XML.XMLmanager.EasXml;

namespace Intel.GALDETRO.Services.I2C
{
    public class GoshenI2CInterfaceAccess : IFpgaI2CInterfaceAccess
    {
        /// <summary>
        /// All five bytes stay 0 until the long constructor or the write-only properties set them,
        /// and each one is used as the device, command or offset byte in every transfer.
        /// </summary>
        byte I2CHostDataWr;
        byte I2CHostAddress;
        byte FPGABaseAddress;
        byte McuBaseAddress;
        byte I2CHostDataRd;
        /// <summary>
        /// Null until XmlDocumentPath is assigned; until then every name-based method throws.
        /// </summary>
        XMLRegisterFieldsPropertyRead xmlDocument;
        string xmlDocumentPath;

        I2CInterface connector;

        /// <summary>
        /// Chains to the one-argument constructor so the connector is stored before the five
        /// address bytes.
        /// </summary>
        public GoshenI2CInterfaceAccess(I2CInterface connector,byte I2CHostDataWr, byte I2CHostDataRd, byte I2CHostAddress, byte FPGABaseAddress, byte McuBaseAddress)
            : this(connector)
        {
            this.I2CHostDataWr = I2CHostDataWr;
            this.I2CHostAddress = I2CHostAddress;
            this.FPGABaseAddress = FPGABaseAddress;
            this.I2CHostDataRd = I2CHostDataRd;
            this.McuBaseAddress = McuBaseAddress;
        }

        public GoshenI2CInterfaceAccess(I2CInterface connector)
        {
            this.connector = connector;
        }

        #region IFpgaI2CInterfaceAccess Members

        public byte _I2CHostDataRd
        {
            set
            {
                this.I2CHostDataRd = value;
            }
        }

        public byte _I2CHostDataWr
        {
            set
            {
                this.I2CHostDataWr = value;
            }
        }

        public byte _I2CHostAddress
        {
            set
            {
                this.I2CHostAddress = value;
            }
        }

        public byte _FPGABaseAddress
        {
            set
            {
                this.FPGABaseAddress = value;
            }
        }

        public byte _McuBaseAddress
        {
            set
            {
                this.McuBaseAddress = value;
            }
        }

        /// <summary>
        /// Each assignment builds a new reader from the path and replaces the previous one.
        /// </summary>
        public string XmlDocumentPath
        {
            set
            {
                this.xmlDocumentPath = value;
                this.xmlDocument = new XMLRegisterFieldsPropertyRead(this.xmlDocumentPath);
            }
        }

        /// <summary>
        /// Sends the data first and the address second; e.g. register 0x40 with data 5 sends 5 to
        /// I2CHostDataWr, then 0x40 to I2CHostAddress.
        /// </summary>
        public void WriteFPGAReg(uint registerAddress, uint data)
        {
            try
            {
                connector.Write(McuBaseAddress, FPGABaseAddress, I2CHostDataWr, data);
                connector.Write(McuBaseAddress, FPGABaseAddress, I2CHostAddress, registerAddress);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void WriteFPGAReg(string registerName, uint data)
        {
            try
            {
                if (this.xmlDocument == null)
                {
                    throw new Exception("Set XML path in: XmlDocumentPath property");
                }
                // Turns the name into its numeric address before any bus traffic, so a failed
                // lookup sends nothing.
                uint registerNumericalValue = this.xmlDocument.GetRegisterPropertyAsUint(registerName, Properties.NumericAddress);
                connector.Write(McuBaseAddress, FPGABaseAddress, I2CHostDataWr, data);
                connector.Write(McuBaseAddress, FPGABaseAddress, I2CHostAddress, registerNumericalValue);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public uint ReadFPGAReg(string registerName)
        {
            try
            {
                if (this.xmlDocument == null)
                {
                    throw new Exception("Set XML path in: XmlDocumentPath property");
                }
                uint registerNumericalValue = this.xmlDocument.GetRegisterPropertyAsUint(registerName, Properties.NumericAddress);
                // Bit 0 is set on the address for a read, e.g. 0x40 goes out as 0x41.
                this.connector.Write(this.McuBaseAddress, this.FPGABaseAddress, this.I2CHostAddress, (registerNumericalValue | 1));
                return connector.ReadUInt32(this.McuBaseAddress, this.FPGABaseAddress, this.I2CHostDataRd, 4);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public uint ReadFPGAReg(uint registerAddress)
        {
            try
            {
                this.connector.Write(McuBaseAddress, FPGABaseAddress, I2CHostAddress, (registerAddress | 1));
                return connector.ReadUInt32(this.McuBaseAddress, this.FPGABaseAddress, this.I2CHostDataRd, 4);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True sets the bit and false clears it, e.g. 0x0F with bit 4 set gives 0x1F. The shift is
        /// done on an int, so C# masks the count to five bits and bit 32 acts as bit 0.
        /// </summary>
        public void ReadModifyBitInt(uint registerAddress, int bitNumber, bool polarity)
        {
            try
            {
                uint data;
                data = ReadFPGAReg(registerAddress);

                if (polarity)
                {
                    WriteFPGAReg(registerAddress, (data | (uint)(1 << bitNumber)));
                }
                else
                {
                    WriteFPGAReg(registerAddress, (data & (uint)(~(1 << bitNumber))));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void ReadModifyBitInt(string registerName, int bitNumber, bool polarity)
        {
            try
            {
                uint data;
                data = ReadFPGAReg(registerName);

                if (polarity)
                {
                    WriteFPGAReg(registerName, (data | (uint)(1 << bitNumber)));
                }
                else
                {
                    WriteFPGAReg(registerName, (data & (uint)(~(1 << bitNumber))));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Uses a uint shift, so bit 31 tests the top bit without a sign change.
        /// </summary>
        public bool BitIsHighLevelForInt(uint registerAddress, int bitNumber)
        {
            try
            {
                uint data;

                data = ReadFPGAReg(registerAddress);
                uint registerBitValue = data & (1u << bitNumber);
                if (registerBitValue != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public bool BitIsHighLevelForInt(string registerName, int bitNumber)
        {
            try
            {
                uint data;

                data = ReadFPGAReg(registerName);

                uint registerBitValue = data & (1u << bitNumber);
                if (registerBitValue != 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The mask covers startBit through endBit inclusive, and the result is not shifted down;
        /// e.g. bits 4 to 7 of 0xABCD give 0xC0. A startBit above endBit leaves the mask and the
        /// result at 0.
        /// </summary>
        public uint ReadIntSubValue(uint registerAddress, int startBit, int endBit)
        {
            uint data;
            uint bitMask = 0;

            try
            {
                data = ReadFPGAReg(registerAddress);
                for (int i = startBit; i <= endBit; i++)
                {
                    bitMask = (uint)(Math.Pow(2, i)) | bitMask;
                }
                return data & bitMask;

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public uint ReadIntSubValue(string registerName, int startBit, int endBit)
        {
            uint data;
            uint bitMask = 0;

            try
            {
                data = ReadFPGAReg(registerName);
                for (int i = startBit; i <= endBit; i++)
                {
                    bitMask = (uint)(Math.Pow(2, i)) | bitMask;
                }

                return data & bitMask;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        #endregion
    }
}
