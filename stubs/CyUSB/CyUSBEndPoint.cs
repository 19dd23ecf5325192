// Stand-in for the Cypress CyUSB library, written from this program's callers; it attaches no
// real device. An endpoint answers IN transfers from the bytes a test queued for it and keeps
// every OUT transfer the program made; it knows nothing of the device's protocol.
using System;
using System.Collections.Generic;

namespace CyUSB
{
    /// <summary>Test-facing: one transfer as the endpoint saw it. For the control endpoint the
    /// setup values are those set when it ran; for a bulk endpoint only Direction is set.</summary>
    public sealed class CyTransfer
    {
        public byte ReqType;
        public byte Direction;
        public byte ReqCode;
        public ushort Value;
        /// <summary>OUT: the bytes written. IN: the bytes returned.</summary>
        public byte[] Data;
    }

    public abstract class CyUSBEndPoint
    {
        private readonly object sync = new object();
        private readonly LinkedList<byte[]> queue = new LinkedList<byte[]>();
        private int headOffset;
        private readonly List<CyTransfer> transfers = new List<CyTransfer>();

        internal CyUSBEndPoint(USBDevice device, byte address, int xferSize)
        {
            Device = device;
            Address = address;
            XferSize = xferSize;
            TimeOut = 10000;
        }

        internal USBDevice Device { get; private set; }
        public byte Address { get; private set; }
        public bool bIn { get { return (Address & 0x80) != 0; } }
        public uint TimeOut { get; set; }
        public int XferSize { get; set; }

        /// <summary>IN: copies up to len bytes (and at most buf.Length) from the queued chunk at
        /// the head, sets len to the count and returns true; a chunk shorter than len ends the
        /// transfer short, a longer one keeps its rest for the next transfer. Nothing queued:
        /// len = 0, false (still recorded). OUT: records the first len bytes of buf and returns
        /// true. A detached device fails every transfer with len = 0.</summary>
        public virtual bool XferData(ref byte[] buf, ref int len)
        {
            return Transfer(bIn, ref buf, ref len);
        }

        /// <summary>Cancels pending transfers: nothing is pending here, so this only reports
        /// whether the device is attached.</summary>
        public bool Abort()
        {
            return Device.Connected;
        }

        /// <summary>Resets the endpoint: queued bytes stay; reports whether the device is attached.</summary>
        public bool Reset()
        {
            return Device.Connected;
        }

        // ---- test-facing ----

        /// <summary>Queues bytes the device will answer the next IN transfer with.</summary>
        public void Queue(params byte[] data)
        {
            if (data == null) throw new ArgumentNullException("data");
            lock (sync) queue.AddLast((byte[])data.Clone());
        }

        /// <summary>The OUT transfers, in order.</summary>
        public IList<CyTransfer> Written
        {
            get { lock (sync) return transfers.FindAll(t => !IsIn(t)).AsReadOnly(); }
        }

        /// <summary>All transfers, IN and OUT, in order (an unanswered IN one with empty Data).</summary>
        public IList<CyTransfer> Transfers
        {
            get { lock (sync) return transfers.ToArray(); }
        }

        /// <summary>Drops the queued bytes and the recorded transfers.</summary>
        public void Clear()
        {
            lock (sync)
            {
                queue.Clear();
                headOffset = 0;
                transfers.Clear();
            }
        }

        // ---- shared by the endpoint kinds ----

        internal virtual CyTransfer NewRecord(bool input)
        {
            return new CyTransfer { Direction = input ? CyConst.DIR_FROM_DEVICE : CyConst.DIR_TO_DEVICE };
        }

        private static bool IsIn(CyTransfer t)
        {
            return t.Direction == CyConst.DIR_FROM_DEVICE;
        }

        internal bool Transfer(bool input, ref byte[] buf, ref int len)
        {
            int capacity = buf == null ? 0 : buf.Length;
            int want = Math.Max(0, Math.Min(len, capacity));
            lock (sync)
            {
                if (!Device.Connected) { len = 0; return false; }
                CyTransfer rec = NewRecord(input);
                if (!input)
                {
                    rec.Data = new byte[want];
                    if (want > 0) Array.Copy(buf, rec.Data, want);
                    transfers.Add(rec);
                    len = want;
                    return true;
                }
                if (queue.Count == 0)
                {
                    rec.Data = new byte[0];
                    transfers.Add(rec);
                    len = 0;
                    return false;
                }
                byte[] head = queue.First.Value;
                int n = Math.Min(want, head.Length - headOffset);
                if (n > 0) Array.Copy(head, headOffset, buf, 0, n);
                headOffset += n;
                if (headOffset >= head.Length) { queue.RemoveFirst(); headOffset = 0; }
                rec.Data = new byte[n];
                if (n > 0) Array.Copy(buf, rec.Data, n);
                transfers.Add(rec);
                len = n;
                return true;
            }
        }
    }

    public class CyBulkEndPoint : CyUSBEndPoint
    {
        internal CyBulkEndPoint(USBDevice device, byte address)
            : base(device, address, 0x10000) { }
    }

    public class CyControlEndPoint : CyUSBEndPoint
    {
        internal CyControlEndPoint(USBDevice device)
            : base(device, 0x00, 64) { }

        public byte Target { get; set; }
        public byte ReqType { get; set; }
        /// <summary>CyConst.DIR_TO_DEVICE or DIR_FROM_DEVICE: the way XferData moves data.</summary>
        public byte Direction { get; set; }
        public byte ReqCode { get; set; }
        public ushort Value { get; set; }
        public ushort Index { get; set; }

        public override bool XferData(ref byte[] buf, ref int len)
        {
            return Transfer(Direction == CyConst.DIR_FROM_DEVICE, ref buf, ref len);
        }

        /// <summary>Sets Direction to DIR_FROM_DEVICE and transfers.</summary>
        public bool Read(ref byte[] buf, ref int len)
        {
            Direction = CyConst.DIR_FROM_DEVICE;
            return XferData(ref buf, ref len);
        }

        /// <summary>Sets Direction to DIR_TO_DEVICE and transfers.</summary>
        public bool Write(ref byte[] buf, ref int len)
        {
            Direction = CyConst.DIR_TO_DEVICE;
            return XferData(ref buf, ref len);
        }

        internal override CyTransfer NewRecord(bool input)
        {
            return new CyTransfer
            {
                ReqType = ReqType, ReqCode = ReqCode, Value = Value,
                Direction = input ? CyConst.DIR_FROM_DEVICE : CyConst.DIR_TO_DEVICE
            };
        }
    }
}
