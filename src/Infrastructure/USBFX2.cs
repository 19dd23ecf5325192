using System;
using CyUSB;

namespace Infrastructure
{
    /// <summary>
    /// The program's access to an FX2 device: vendor requests on the control endpoint, FPGA
    /// register words and blocks, and the bulk endpoints EP2 (out) and EP6 (in). Every call
    /// returns false when the device does not take or give all the bytes.
    /// </summary>
    public class USBFX2
    {
        /// <summary>
        /// Largest data stage of one control transfer; LoadFPGA sends its data in these chunks.
        /// </summary>
        public const int MAX_ENDP0_SIZE = 64;

        // No request is known for the FPGA registers, so the two free codes of the 0xB0-0xB8
        // range are used. 0xB5 writes one 32-bit register word (wValue = register,
        // 4 data bytes, low byte first) or, with no data, selects the register for a block that
        // then goes over EP2 or comes over EP6, 4 bytes a word. 0xB6 reads one register word.
        private const byte RequestRegisterWrite = 0xB5;
        private const byte RequestRegisterRead = 0xB6;

        // VibroDAQ's GPIF request (Hardware.cs CommandGpif): its one data byte is the CPLD
        // address, plus 0x80 for a write. GpifEnable sends it with wValue 0x0020, the GPIF enable
        // bit of VibroDAQ's HardwareCommand; no value is known for it.
        private const byte RequestGpif = 0xB9;
        private const ushort GpifEnableValue = 0x0020;

        private const byte EP2OutAddress = 0x02;
        private const byte EP6InAddress = 0x86;

        private readonly CyUSBDevice device;

        // Register blocks are a select then a bulk transfer, and the control endpoint's setup
        // fields are shared, so each call runs whole.
        private readonly object sync = new object();

        public USBFX2(CyUSBDevice dev)
        {
            if (dev == null) { throw new ArgumentNullException("USBFX2.dev"); }
            device = dev;
        }

        #region Vendor requests

        /// <summary>
        /// Vendor request to the device with no data stage.
        /// </summary>
        public bool WriteRequest(byte req, ushort value)
        {
            return WriteRequest(req, value, 0, null);
        }

        /// <summary>
        /// Vendor request to the device; data (may be null) is its data stage.
        /// </summary>
        public bool WriteRequest(byte req, ushort value, ushort index, byte[] data)
        {
            byte[] buf = data ?? new byte[0];
            lock (sync)
            {
                return Control(CyConst.DIR_TO_DEVICE, req, value, index, ref buf);
            }
        }

        /// <summary>
        /// Vendor request from the device, filling data to its length.
        /// </summary>
        public bool ReadRequest(byte req, ushort value, ushort index, ref byte[] data)
        {
            lock (sync)
            {
                return Control(CyConst.DIR_FROM_DEVICE, req, value, index, ref data);
            }
        }

        #endregion

        #region FPGA registers

        /// <summary>
        /// Writes one register word.
        /// </summary>
        public bool Write(int reg, int value)
        {
            byte[] buf = new byte[4];
            PutWords(new int[] { value }, buf, 1);
            lock (sync)
            {
                return Control(CyConst.DIR_TO_DEVICE, RequestRegisterWrite, (ushort)reg, 0, ref buf);
            }
        }

        /// <summary>
        /// Writes one register word given unsigned (the trigger delay and space).
        /// </summary>
        public bool Write(int reg, uint value)
        {
            return Write(reg, unchecked((int)value));
        }

        /// <summary>
        /// Writes all words of data to a register block.
        /// </summary>
        public bool Write(int reg, ref int[] data)
        {
            return Write(reg, ref data, data.Length);
        }

        /// <summary>
        /// Writes the first len words of data to a register block.
        /// </summary>
        public bool Write(int reg, ref int[] data, int len)
        {
            byte[] buf = new byte[len * 4];
            PutWords(data, buf, len);
            lock (sync)
            {
                return SelectBlock(reg) && BulkOut(buf, buf.Length);
            }
        }

        /// <summary>
        /// Reads one register word; 0 when the read fails.
        /// </summary>
        public bool Read(int reg, out int value)
        {
            byte[] buf = new byte[4];
            int[] word = new int[1];
            bool ok;
            lock (sync)
            {
                ok = Control(CyConst.DIR_FROM_DEVICE, RequestRegisterRead, (ushort)reg, 0, ref buf);
            }
            GetWords(buf, word, 1);
            value = ok ? word[0] : 0;
            return ok;
        }

        /// <summary>
        /// Reads a register block to the length of data.
        /// </summary>
        public bool Read(int reg, ref int[] data)
        {
            return Read(reg, ref data, data.Length);
        }

        /// <summary>
        /// Reads len words of a register block into data, which grows to len if shorter.
        /// </summary>
        public bool Read(int reg, ref int[] data, int len)
        {
            byte[] buf = new byte[len * 4];
            if (!Read(reg, ref buf, len))
            {
                return false;
            }
            if (data == null || data.Length < len)
            {
                Array.Resize(ref data, len);
            }
            GetWords(buf, data, len);
            return true;
        }

        /// <summary>
        /// Reads len words of a register block as raw bytes (4 a word) into data, which grows to
        /// len * 4 if shorter.
        /// </summary>
        public bool Read(int reg, ref byte[] data, int len)
        {
            if (data == null || data.Length < len * 4)
            {
                Array.Resize(ref data, len * 4);
            }
            lock (sync)
            {
                return SelectBlock(reg) && BulkIn(data, len * 4);
            }
        }

        #endregion

        #region Bulk endpoints and GPIF

        /// <summary>
        /// Aborts the pending transfers of every bulk endpoint.
        /// </summary>
        public bool EndPointsAbort()
        {
            bool ok = true;
            foreach (CyUSBEndPoint ep in device.EndPoints)
            {
                if (ep != device.ControlEndPt)
                {
                    ok &= ep.Abort();
                }
            }
            return ok;
        }

        /// <summary>
        /// Resets every bulk endpoint.
        /// </summary>
        public bool EndPointsReset()
        {
            bool ok = true;
            foreach (CyUSBEndPoint ep in device.EndPoints)
            {
                if (ep != device.ControlEndPt)
                {
                    ok &= ep.Reset();
                }
            }
            return ok;
        }

        /// <summary>
        /// Switches the device's GPIF engine on before a GPIF exchange.
        /// </summary>
        public bool GpifEnable()
        {
            return WriteRequest(RequestGpif, GpifEnableValue);
        }

        /// <summary>
        /// Sends all of data out over EP2.
        /// </summary>
        public bool WriteEP2(ref byte[] data)
        {
            lock (sync)
            {
                return BulkOut(data, data.Length);
            }
        }

        /// <summary>
        /// Reads the GPIF FIFO at the CPLD address addr over EP6, filling data to its length.
        /// </summary>
        public bool ReadGpifFifo(byte addr, ref byte[] data)
        {
            byte[] sel = new byte[] { addr };
            lock (sync)
            {
                return Control(CyConst.DIR_TO_DEVICE, RequestGpif, 0, 0, ref sel) && BulkIn(data, data.Length);
            }
        }

        #endregion

        #region Transfers

        private bool Control(byte direction, byte req, ushort value, ushort index, ref byte[] data)
        {
            CyControlEndPoint ep = device.ControlEndPt;
            ep.Target = CyConst.TGT_DEVICE;
            ep.ReqType = CyConst.REQ_VENDOR;
            ep.Direction = direction;
            ep.ReqCode = req;
            ep.Value = value;
            ep.Index = index;
            int len = data.Length;
            return ep.XferData(ref data, ref len) && len == data.Length;
        }

        private bool SelectBlock(int reg)
        {
            byte[] none = new byte[0];
            return Control(CyConst.DIR_TO_DEVICE, RequestRegisterWrite, (ushort)reg, 0, ref none);
        }

        private bool BulkOut(byte[] data, int count)
        {
            CyUSBEndPoint ep = device.EndPointOf(EP2OutAddress);
            if (ep == null) { return false; }
            int done = 0;
            while (done < count)
            {
                int len = Math.Min(count - done, ep.XferSize);
                byte[] chunk = new byte[len];
                Array.Copy(data, done, chunk, 0, len);
                if (!ep.XferData(ref chunk, ref len) || len <= 0) { return false; }
                done += len;
            }
            return true;
        }

        // A short transfer does not end the read: the next one goes on until count bytes are in.
        private bool BulkIn(byte[] data, int count)
        {
            CyUSBEndPoint ep = device.EndPointOf(EP6InAddress);
            if (ep == null) { return false; }
            byte[] chunk = new byte[Math.Min(count, ep.XferSize)];
            int done = 0;
            while (done < count)
            {
                int len = Math.Min(count - done, chunk.Length);
                if (!ep.XferData(ref chunk, ref len) || len <= 0) { return false; }
                Array.Copy(chunk, 0, data, done, len);
                done += len;
            }
            return true;
        }

        // Words go on the wire low byte first.
        private static void PutWords(int[] words, byte[] bytes, int count)
        {
            for (int i = 0; i < count; i++)
            {
                bytes[4 * i] = (byte)words[i];
                bytes[4 * i + 1] = (byte)(words[i] >> 8);
                bytes[4 * i + 2] = (byte)(words[i] >> 16);
                bytes[4 * i + 3] = (byte)(words[i] >> 24);
            }
        }

        private static void GetWords(byte[] bytes, int[] words, int count)
        {
            for (int i = 0; i < count; i++)
            {
                words[i] = bytes[4 * i] | (bytes[4 * i + 1] << 8) | (bytes[4 * i + 2] << 16) | (bytes[4 * i + 3] << 24);
            }
        }

        #endregion
    }
}
