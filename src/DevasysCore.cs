/*
 * Wraps the DevaSys USB-I2C/IO native library for one adapter, using P/Invoke calls and a packed
 * transfer struct. The constructor checks that the library file exists. Init opens the device
 * instance and stores its handle. The read and write methods then pass that handle to the library
 * along with a transfer record, and UnInit closes it. Before each transfer, the stop flag set
 * through DoStop picks the transaction type. The sub-address property supplies the memory address.
 * When the library reports a byte count that differs from the one requested, CheckError reads the
 * library's debug buffer into an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
 
namespace Intel.GALDETRO.Services.I2C
{    
    public class DevasysCore : IDisposable
    {

        #region Dll functions
        /// <summary>
        /// Absolute path that every DllImport below binds to; the constructors refuse to build an
        /// instance when this file is absent.
        /// </summary>
        private const string pathToDll = "c:\\windows\\system32\\usbi2cio.dll";

        [DllImport(pathToDll, CharSet = CharSet.Auto)]
        public static extern ulong DAPI_GetDriverVersion();

        [DllImport(pathToDll, CharSet = CharSet.Auto)]
        private static extern bool DAPI_GetSerialId(IntPtr device, [MarshalAs(UnmanagedType.LPStr)]StringBuilder serialID);

        [DllImport(pathToDll, CharSet = CharSet.Auto)]
        private static extern IntPtr DAPI_OpenDeviceInstance(string device, int i);

        [DllImport(pathToDll)]
        private static extern void DAPI_CloseDeviceInstance(IntPtr device);

        [DllImport(pathToDll)]
        private static extern bool DAPI_DetectDevice(IntPtr device);

        [DllImport(pathToDll)]
        private static extern bool DAPI_ReadIoPorts(IntPtr device, ref int data);

        [DllImport(pathToDll)]
        private static extern byte DAPI_ConfigIoPorts(IntPtr device, uint configData);

        [DllImport(pathToDll)]
        private static extern byte DAPI_GetIoConfig(IntPtr device, ref uint configData);

        [DllImport(pathToDll)]
        private static extern byte DAPI_GetDeviceCount(string lpsDevName);

        [DllImport(pathToDll)]
        private static extern int DAPI_ReadI2c(IntPtr hDevInstance, ref I2C_TRANS TransI2C);

        [DllImport(pathToDll)]
        private static extern int DAPI_WriteI2c(IntPtr hDevInstance, ref I2C_TRANS TransI2C);        

        [DllImport(pathToDll, CharSet = CharSet.Auto)]
        private static extern int DAPI_ReadDebugBuffer( [MarshalAs(UnmanagedType.LPStr)] StringBuilder debugMsg, IntPtr hDevInstance, int maxBytes);

        [DllImport(pathToDll, CharSet = CharSet.Auto)]
        private static extern bool DAPI_WriteIoPorts(IntPtr hDevInstance, uint ulIoPortData, uint ulIoPortMask );
        #endregion Dll functions

        #region Members

        /// <summary>
        /// With Pack = 1 the native layout is byte, byte, ushort, ushort, then 256 data bytes, 262
        /// bytes in total with no padding between fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct I2C_TRANS
        {
            public byte TransType;              // follow one of 4 definations of I2C_TRANS_TYPE            
            public byte SecondLevelDevAddr;    // second-level device address, 7 bits address
            public ushort MemoryAddr;           // memory address
            public ushort Count;                // data count to be access
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
            public byte[] Data;                 // save write data and read data
        };

        /// <summary>
        /// Recorded by each transfer only so CheckError can print it; for reads it holds the
        /// address with bit 0 set.
        /// </summary>
        private byte slaveAddress;
        /// <summary>
        /// True selects the stop variant of the transaction type in CheckDoStop, false the no-stop
        /// variant; starts true.
        /// </summary>
        private bool doStop;
        /// <summary>
        /// Native device handle, zero until Init runs; every instance-level call passes it.
        /// </summary>
        private IntPtr inst;
        [MarshalAs(UnmanagedType.LPStr)]
        public StringBuilder _serial;
        [MarshalAs(UnmanagedType.LPStr)]
        public StringBuilder _debugMsg;
        private int deviceNumer;
        /// <summary>
        /// Overwritten by CheckDoStop at the start of every read and write, so a value assigned
        /// through TransType lasts only until the next transfer.
        /// </summary>
        I2C_TRANS_TYPE mTransType;     // follow one of 4 definations of I2C_TRANS_TYPE            
        ushort mSubAddr;
        #endregion


        #region Constructors
        /// <summary>
        /// Chains to the parameterless constructor first, so the library-file check still runs,
        /// then replaces the default device number 0.
        /// </summary>
        public DevasysCore(int deviceNumer)
            : this()
        {
            this.deviceNumer = deviceNumer;
        }

        public DevasysCore()
        {
            deviceNumer = 0;
            _serial = new StringBuilder();
            _debugMsg = new StringBuilder(256);

            doStop = true;
            if( !File.Exists( pathToDll ) )
            {
                throw new Exception( "Can not find usbi2cio.dll file! Check DevaSys drivers installation!" );
            }
        }
        #endregion

        #region Initialisation and Cleaning code
        /// <summary>
        /// Must precede any instance call; throws if the library cannot detect an adapter on the
        /// opened handle.
        /// </summary>
        public void Init()
        {
            inst = DAPI_OpenDeviceInstance("UsbI2cIo", deviceNumer);
            if( !DAPI_DetectDevice( inst ) )
            {
                throw new Exception("Can not find connected DevaSys device!");
            }
        }

        /// <summary>
        /// Releases the handle from Init; Dispose does not call this, so callers must do so
        /// themselves.
        /// </summary>
        public void UnInit()
        {
            try
            {
                DAPI_CloseDeviceInstance(inst);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The native call fills the shared _serial builder, and the same builder is returned, so a
        /// later call changes a previously returned value.
        /// </summary>
        public StringBuilder GetSeralID()
        {
            try
            {
                DAPI_GetSerialId(inst, _serial);
                return _serial;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes only the device name, not the handle, so it can be called before Init.
        /// </summary>
        public byte GetDeviceCount()
        {
            try
            {
                return DAPI_GetDeviceCount("UsbI2cIo");
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Returns whatever the native call wrote into data, or 0 if it wrote nothing.
        /// </summary>
        public uint ReadIOConfig()
        {
            uint data=0;            
            DAPI_GetIoConfig(inst, ref data);
            return data;
        }

        public void ConfigIOPorts(uint data)
        {            
            DAPI_ConfigIoPorts(inst, data);
        }
        public int ReadIoPorts()
        {
            int data = 0;
            try
            {
                DAPI_ReadIoPorts(inst, ref data);
                return data;
            }
            catch (Exception ex)
            {                
                throw ex;
            }            
        }

        public void DoStop( bool doStop )
        {
            this.doStop = doStop;
        }

        /// <summary>
        /// Every path through this method throws; callers use it only after a byte-count mismatch.
        /// </summary>
        void CheckError( bool wasRead )
        {
            string indicatedError = string.Empty;
            try
            {
                int debugDataLength = DAPI_ReadDebugBuffer(_debugMsg, inst, 256);
                // A non-negative length means the debug text is usable; for example, a failed
                // write to 0x50 gives "Tx error. Address: 0x50 " followed by that text.
                if (debugDataLength >= 0)
                {
                    indicatedError = wasRead ? "Rx" : "Tx";
                    throw new Exception(string.Format("{0} error. Address: 0x{1:x2} {2}", indicatedError, slaveAddress, _debugMsg.ToString()));
                }
                else
                {
                    throw new Exception("Devasys I2C Error, debug message unavailable!");
                }
            }
            catch( Exception )
            {
                throw;
            }
        }

        /// <summary>
        /// Sends the whole buffer; success means the library reports exactly buffer.Length bytes
        /// written.
        /// </summary>
        public void WriteBuffer(byte[] buffer, byte address)
        {
            CheckDoStop();
            try
            {
                I2C_TRANS theTrans = new I2C_TRANS();
                slaveAddress = address;

                theTrans.TransType = (byte)mTransType;
                theTrans.SecondLevelDevAddr = address;
                theTrans.MemoryAddr = mSubAddr; // subaddress
                theTrans.Count = (ushort)buffer.Length;
                theTrans.Data = new byte[256];
                // Data is fixed at 256 bytes, so a longer buffer makes CopyTo throw before
                // anything is sent.
                buffer.CopyTo(theTrans.Data, 0);
                int transStatus = DAPI_WriteI2c(inst, ref theTrans);

                if (transStatus != buffer.Length)
                {
                    CheckError(false);
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// Copies the whole buffer but declares only size bytes in Count, so just the first size
        /// bytes are sent and checked; for example, a 10-byte buffer with size 4 sends 4.
        /// </summary>
        public void WriteBuffer(byte[] buffer, int size, byte address)
        {
            CheckDoStop();
            try
            {
                I2C_TRANS theTrans = new I2C_TRANS();
                slaveAddress = address;

                theTrans.TransType = (byte)mTransType;
                theTrans.SecondLevelDevAddr = address;
                theTrans.MemoryAddr = mSubAddr; // subaddress
                theTrans.Count = (ushort)size;
                theTrans.Data = new byte[256];
                buffer.CopyTo(theTrans.Data, 0);
                int transStatus = DAPI_WriteI2c(inst, ref theTrans);
                
                if (transStatus != size)
                {
                    CheckError(false);                        
                }

            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
        /// <summary>
        /// Reads up to size bytes at the current sub-address and returns only as many as the
        /// library reports.
        /// </summary>
        public byte[] ReadBuffer(int size, byte address)
        {
            CheckDoStop();
            try
            {
                I2C_TRANS theTrans = new I2C_TRANS();
                // Sets the I2C read bit, so address 0xA0 becomes 0xA1 both in the transfer and in
                // any error message.
                slaveAddress = (byte)(address | 1);

                theTrans.TransType = (byte)mTransType;
                theTrans.SecondLevelDevAddr = (byte)(address | 1);
                theTrans.Count = (ushort)size;
                theTrans.MemoryAddr = mSubAddr; // subaddress
                int transStatus = DAPI_ReadI2c(inst, ref theTrans);
                if (transStatus != size)
                {
                    CheckError(true);
                }

                byte[] ret = theTrans.Data;
                // Trims the 256-byte array the native call filled to the reported count; for
                // example, size 4 with status 4 returns 4 bytes.
                Array.Resize(ref ret, transStatus);
                return ret;
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Maps the doStop flag to one of two I2C_TRANS_TYPE values just before the transfer record
        /// is built.
        /// </summary>
        private void CheckDoStop()
        {
            if (doStop)
            {
                mTransType = I2C_TRANS_TYPE.I2C_TRANS_NOADR;
            }
            else
            {
                mTransType = I2C_TRANS_TYPE.I2C_TRANS_NOADR_NS;
            }
        }


        public I2C_TRANS_TYPE TransType
        {
            get { return mTransType; }
            set { mTransType = value; }
        }

        public ushort SubAddress
        {
            get { return mSubAddr; }
            set { mSubAddr = value; }
        }

       #endregion

        #region IDisposable Members
        /// <summary>
        /// Only suppresses finalization; no native handle is released here or in the finalizer.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~DevasysCore()
        {
            Dispose(false);
        }
        #endregion
    }
}
