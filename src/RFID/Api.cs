/*
 * Drives the reader over one transport at a time: a serial port, a TCP stream or a PC/SC card, and
 * each Open method first closes whatever was open. Every command method builds DATA with Cat, Addr
 * and Head and hands it to Exchange. Exchange frames it, sends it through Transfer, checks the
 * reply with Unframe and copies the reply DATA to the caller. Transfer uses the stream whenever
 * one is set and otherwise passes the framed bytes through SCardTransmit. The shared state is the
 * stream, the PC/SC handles, the protocol and the address byte put into every request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Text;
using MIREVIK.PCSC;

namespace RFID
{
    /// <summary>
    /// The reader driver. Request 02 ADDR CMD LENH LENL DATA.. BCC 03, reply 02 ADDR STATUS LENH LENL
    /// DATA.. BCC 03, BCC being the XOR of ADDR..DATA. Each method packs its arguments into DATA, makes
    /// one exchange over the open serial port, TCP connection or PC/SC card, copies the reply DATA into
    /// the caller's buffer and returns STATUS (0 is success; ERR_TRANSPORT when nothing usable came back).
    /// </summary>
    public class Api
    {
        /// <summary>
        /// Receives log text; every piece ends in CRLF, so a multi-line box can append it as is.
        /// </summary>
        public delegate void CallbackDelegate(string message);

        public const byte CMD_GET_FW_VERSION = 0x01;
        public const byte CMD_GET_HW_VERSION = 0x02;
        public const byte CMD_PICC_ACTIVATE_A = 0x10;
        public const byte CMD_PICC_ACTIVATE_B = 0x11;
        public const byte CMD_PICC_APDU = 0x12;
        public const byte CMD_PICC_TPCL = 0x13;
        public const byte CMD_ISO15693_GET_SYSINFO = 0x20;
        public const byte CMD_ICC_CHECK_PRES = 0x30;
        public const byte CMD_ICC_SET_BAUDRATE = 0x31;
        public const byte CMD_ICC_POWER_UP = 0x32;
        public const byte CMD_ICC_APDU = 0x33;
        public const byte CMD_M3_ACTIVATE = 0x40;
        public const byte CMD_M3_ACK = 0x41;
        public const byte CMD_M3_REQ_RN = 0x42;
        public const byte CMD_M3_READ = 0x43;
        public const byte CMD_M3_WRITE = 0x44;
        public const byte CMD_M3_ACCESS = 0x45;
        public const byte CMD_M3_LOCK = 0x46;
        public const byte CMD_M3_KILL = 0x47;
        public const byte CMD_M3_SET_HANDLE = 0x48;
        public const byte CMD_M3_BLOCK_ERASE = 0x49;
        public const byte CMD_M3_BLOCK_WRITE = 0x4A;
        public const byte CMD_M3_BLOCK_PERMALOCK = 0x4B;
        public const byte CMD_HID_ICLASS_UID = 0x50;
        public const byte CMD_ST_SR_ACTIVE = 0x60;
        public const byte CMD_ST_SR_READ = 0x61;
        public const byte CMD_ST_SR_WRITE = 0x62;

        /// <summary>
        /// Cannot collide with a device status, which Exchange returns as the STATUS byte, 0 to
        /// 255.
        /// </summary>
        public const int ERR_TRANSPORT = -1;

        private SerialPort serial;
        private TcpClient tcp;
        /// <summary>
        /// Set for serial and TCP only. Transfer takes this path whenever it is non-null, so the
        /// PC/SC handles are used only when no stream is open.
        /// </summary>
        private Stream stream;
        /// <summary>
        /// Goes into ADDR of every request: serial takes it from the caller, while TCP and PC/SC
        /// use 0.
        /// </summary>
        private byte address;
        /// <summary>
        /// Zero when no PC/SC connection is open; Close and Transfer test against IntPtr.Zero.
        /// </summary>
        private IntPtr hContext, hCard;
        /// <summary>
        /// Protocol chosen by SCardConnect, reused for every transmit and state query.
        /// </summary>
        private SCARD_PROTOCOLS protocol;

        public int OpenSerial(string port, int baudrate, byte addr)
        {
            // Releases any earlier transport, so serial, TCP and PC/SC are never open together.
            Close();
            try
            {
                serial = new SerialPort(port, baudrate);
                // After one second without data, Read throws. Exchange catches that and returns
                // ERR_TRANSPORT instead of hanging.
                serial.ReadTimeout = 1000;
                serial.Open();
                // The base stream lets Transfer treat serial and TCP alike.
                stream = serial.BaseStream;
                address = addr;
                return 0;
            }
            catch (Exception)
            {
                // Clears a half-opened port so that every field is back to null.
                Close();
                return ERR_TRANSPORT;
            }
        }

        public int OpenTcp(string ip, int port)
        {
            Close();
            try
            {
                // The constructor connects at once; an unreachable host throws and lands in the
                // catch below.
                tcp = new TcpClient(ip, port);
                stream = tcp.GetStream();
                // Same one-second limit as serial, so a silent device ends in ERR_TRANSPORT.
                stream.ReadTimeout = 1000;
                address = 0;
                return 0;
            }
            catch (Exception)
            {
                Close();
                return ERR_TRANSPORT;
            }
        }

        public int OpenPcsc(string reader)
        {
            Close();
            address = 0;
            // PC/SC codes are returned as they are: 0 is success, and anything else is the PC/SC
            // error.
            int status = (int)WinsCard.SCardEstablishContext(SCARD_SCOPE.SCARD_SCOPE_USER, 0, 0, out hContext);
            if (status == 0)
                status = (int)WinsCard.SCardConnect(hContext, reader, SCARD_SHAREMODE.SCARD_SHARE_SHARED,
                    SCARD_PROTOCOLS.SCARD_PROTOCOL_T0 | SCARD_PROTOCOLS.SCARD_PROTOCOL_T1, ref hCard, ref protocol);
            // On either failure, Close releases what was obtained and resets the handles to zero.
            if (status != 0)
                Close();
            return status;
        }

        public void Close()
        {
            // Each release is guarded, so Close does nothing harmful when nothing is open, as
            // happens at the start of every Open method.
            if (serial != null)
                serial.Close();
            if (tcp != null)
                tcp.Close();
            if (hCard != IntPtr.Zero)
                WinsCard.SCardDisconnect(hCard, SCARD_DISPOSITION.SCARD_LEAVE_CARD);
            if (hContext != IntPtr.Zero)
                WinsCard.SCardReleaseContext(hContext);
            serial = null;
            tcp = null;
            stream = null;
            // Resetting after release makes a second Close do nothing and tells Transfer no
            // transport is open.
            hCard = hContext = IntPtr.Zero;
        }

        /// <summary>
        /// The names of the PC/SC readers, empty when there are none or no PC/SC service.
        /// </summary>
        public static string[] PcscReaders()
        {
            IntPtr context;
            // On input this is the buffer capacity; SCardListReaders replaces it with the length
            // of the list it wrote.
            int size = 4096;
            byte[] names = new byte[size];
            if (WinsCard.SCardEstablishContext(SCARD_SCOPE.SCARD_SCOPE_USER, 0, 0, out context) != 0)
                return new string[0];
            uint status = WinsCard.SCardListReaders(context, null, names, ref size);
            // The context is released before the status test, so it is freed on both paths.
            WinsCard.SCardReleaseContext(context);
            if (status != 0)
                return new string[0];
            // The list is names separated by NUL with an extra NUL at the end; RemoveEmptyEntries
            // drops the empty pieces, so A\0B\0\0 gives A and B.
            return Encoding.ASCII.GetString(names, 0, size).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Sends a raw APDU to the open PC/SC card.
        /// </summary>
        public int PcscTransmit(byte[] apdu, byte[] recvbuf, out int recvlen)
        {
            SCARD_IO_REQUEST send = new SCARD_IO_REQUEST { dwProtocol = protocol, cbPciLength = 8 };
            SCARD_IO_REQUEST recv = send;
            // On input this is the buffer capacity; it comes back as the count of bytes received.
            recvlen = recvbuf.Length;
            int status = (int)WinsCard.SCardTransmit(hCard, ref send, apdu, apdu.Length, ref recv, recvbuf, ref recvlen);
            // A failure leaves recvlen at 0, so callers that print recvbuf show nothing stale.
            if (status != 0)
                recvlen = 0;
            return status;
        }

        /// <summary>
        /// The state and ATR of the open PC/SC card.
        /// </summary>
        public int PcscState(byte[] atr, out int atrlen, out SCARD_STATUS state)
        {
            state = SCARD_STATUS.SCARD_UNKNOWN;
            // The enum is copied, so the state call cannot change the stored protocol.
            SCARD_PROTOCOLS proto = protocol;
            // In/out like recvlen: capacity in, ATR length out.
            atrlen = atr.Length;
            int status = (int)WinsCard.SCardState(hCard, ref state, ref proto, atr, ref atrlen);
            if (status != 0)
                atrlen = 0;
            return status;
        }

        /// <summary>
        /// With addr 00, code 01 and empty data, the result is 02 00 01 00 00 01 03, the BCC being
        /// 00^01^00^00.
        /// </summary>
        public static byte[] Frame(byte addr, byte code, byte[] data)
        {
            // The seven extra bytes are STX, ADDR, CMD, LENH, LENL, BCC and ETX.
            byte[] frame = new byte[data.Length + 7];
            frame[0] = 0x02;
            frame[1] = addr;
            frame[2] = code;
            // The length is big-endian in two bytes, so DATA must not exceed 65535 bytes.
            frame[3] = (byte)(data.Length >> 8);
            frame[4] = (byte)data.Length;
            Array.Copy(data, 0, frame, 5, data.Length);
            // XORs ADDR through the last DATA byte into the BCC slot, which starts at 0 in the new
            // array.
            for (int i = 1; i < data.Length + 5; i++)
                frame[data.Length + 5] ^= frame[i];
            frame[data.Length + 6] = 0x03;
            return frame;
        }

        /// <summary>
        /// The DATA of a whole frame, or null when its length, BCC or end byte is wrong.
        /// </summary>
        public static byte[] Unframe(byte[] frame, int len)
        {
            // Rejects frames that are shorter than the fixed bytes, that lack STX or ETX, or whose
            // LEN field disagrees with the bytes actually present.
            if (len < 7 || frame[0] != 0x02 || ((frame[3] << 8) | frame[4]) != len - 7 || frame[len - 1] != 0x03)
                return null;
            byte bcc = 0;
            // The sum includes the BCC itself, so a matching BCC cancels to 0; for 02 00 01 00 00
            // 01 03, 00^01^00^00^01 is 0.
            for (int i = 1; i < len - 1; i++)
                bcc ^= frame[i];
            if (bcc != 0)
                return null;
            byte[] data = new byte[len - 7];
            Array.Copy(frame, 5, data, 0, data.Length);
            return data;
        }

        /// <summary>
        /// Reads one frame from a stream: the 5-byte head, then DATA, BCC and end byte.
        /// </summary>
        public static byte[] ReadFrame(Stream s)
        {
            // LEN is read from head[3..4]; the extra 2 bytes are BCC and ETX. LEN 0003 makes rest
            // 5 bytes and the frame 10 bytes. STX is not checked here; Unframe does that
            // afterwards.
            byte[] head = ReadFully(s, 5);
            byte[] rest = ReadFully(s, ((head[3] << 8) | head[4]) + 2);
            byte[] frame = new byte[head.Length + rest.Length];
            head.CopyTo(frame, 0);
            rest.CopyTo(frame, head.Length);
            return frame;
        }

        /// <summary>
        /// Exactly n bytes from the stream; the stream ending first is an error.
        /// </summary>
        public static byte[] ReadFully(Stream s, int n)
        {
            byte[] buf = new byte[n];
            for (int got = 0, r; got < n; got += r)
            {
                // Read may return fewer bytes than asked for, so the loop keeps going until n
                // bytes have arrived. A return of 0 means the stream ended mid-frame.
                r = s.Read(buf, got, n - got);
                if (r == 0)
                    throw new IOException("Connection closed");
            }
            return buf;
        }

        private byte[] Transfer(byte[] request)
        {
            if (stream != null)
            {
                stream.Write(request, 0, request.Length);
                return ReadFrame(stream);
            }
            if (hCard == IntPtr.Zero)
                throw new IOException("Port is not open");
            // The whole PC/SC response is treated as one frame; the resize trims it to the
            // received length so that Unframe's length test sees the exact size.
            byte[] reply = new byte[1024];
            int len;
            int status = PcscTransmit(request, reply, out len);
            // Throwing lets Exchange log the code and return ERR_TRANSPORT, the same way as on
            // stream failures.
            if (status != 0)
                throw new IOException("SCardTransmit error " + status.ToString("X8"));
            Array.Resize(ref reply, len);
            return reply;
        }

        private int Exchange(byte cmd, byte[] data, byte[] outbuf, out int outlen, CallbackDelegate callback)
        {
            // outlen stays 0 on every failure path.
            outlen = 0;
            byte[] request = Frame(address, cmd, data);
            if (callback != null)
                callback("Send: " + Util.bytesToHexFormatString(request, request.Length) + "\r\n");
            byte[] reply = null, replyData = null;
            // Timeouts, closed ports and transmit errors all end here; their message is logged and
            // replyData stays null.
            try
            {
                reply = Transfer(request);
                replyData = Unframe(reply, reply.Length);
            }
            catch (Exception ex)
            {
                if (callback != null)
                    callback(ex.Message + "\r\n");
            }
            // Null means either nothing arrived or a frame failed Unframe's checks, so no STATUS
            // byte can be trusted.
            if (replyData == null)
            {
                if (callback != null)
                    callback("No valid reply\r\n");
                return ERR_TRANSPORT;
            }
            if (outbuf != null)
            {
                // The copy is capped by outbuf: 20 DATA bytes into a 16-byte buffer give outlen
                // 16, and the rest is dropped.
                outlen = Math.Min(replyData.Length, outbuf.Length);
                Array.Copy(replyData, outbuf, outlen);
            }
            if (callback != null)
                callback("Recv: " + Util.bytesToHexFormatString(reply, reply.Length) + "\r\nStatus: " + reply[2].ToString("X2") + (reply[2] == 0 ? " OK" : " Error") + "\r\n");
            // STATUS comes from the frame itself; any non-zero value is the device's own error
            // code.
            return reply[2];
        }

        /// <summary>
        /// For commands whose reply DATA the caller does not need; only the status comes back.
        /// </summary>
        private int Exchange(byte cmd, byte[] data, CallbackDelegate callback)
        {
            int len;
            return Exchange(cmd, data, null, out len, callback);
        }

        /// <summary>
        /// The parts joined into one DATA field; a null part adds nothing.
        /// </summary>
        private static byte[] Cat(params object[] parts)
        {
            List<byte> data = new List<byte>();
            foreach (object part in parts)
            {
                // Every part must be a byte or a byte[]. A boxed int is not a byte, so it falls
                // into the array cast and throws InvalidCastException.
                if (part is byte)
                    data.Add((byte)part);
                else if (part != null)
                    data.AddRange((byte[])part);
            }
            return data.ToArray();
        }

        /// <summary>
        /// A memory address of any length, sent behind its length byte.
        /// </summary>
        private static byte[] Addr(byte[] addr)
        {
            // Address 00 10 is sent as 02 00 10, and null is sent as a single 00. The length must
            // fit in one byte.
            return Cat((byte)(addr == null ? 0 : addr.Length), addr);
        }

        private static byte[] Head(byte[] buf, uint len)
        {
            // len must not exceed buf.Length, or Array.Copy throws; bytes past len are not sent.
            byte[] head = new byte[len];
            Array.Copy(buf, head, len);
            return head;
        }

        public int GetFWVersion(byte[] buf, out int retlen, CallbackDelegate callback)
        {
            // Cat() with no parts gives an empty DATA, so LEN is 0000.
            return Exchange(CMD_GET_FW_VERSION, Cat(), buf, out retlen, callback);
        }

        public int GetHWVersion(byte[] buf, out int retlen, CallbackDelegate callback)
        {
            return Exchange(CMD_GET_HW_VERSION, Cat(), buf, out retlen, callback);
        }

        public int piccActivateA(out int rxlen, byte[] recvbuf, CallbackDelegate callback)
        {
            return Exchange(CMD_PICC_ACTIVATE_A, Cat(), recvbuf, out rxlen, callback);
        }

        public int piccActivateB(byte afi, byte slots, byte mode, out int rxlen, byte[] recvbuf, CallbackDelegate callback)
        {
            // DATA is afi, slots, mode, in that order.
            return Exchange(CMD_PICC_ACTIVATE_B, Cat(afi, slots, mode), recvbuf, out rxlen, callback);
        }

        public int piccAPDU(uint txlen, byte[] txbuf, out uint rxlen, byte[] rxbuf, CallbackDelegate callback)
        {
            int len;
            // Only the first txlen bytes of txbuf are sent.
            int status = Exchange(CMD_PICC_APDU, Head(txbuf, txlen), rxbuf, out len, callback);
            rxlen = (uint)len;
            return status;
        }

        public int piccTPCL(uint txlen, byte[] txbuf, out uint rxlen, byte[] rxbuf, CallbackDelegate callback)
        {
            int len;
            int status = Exchange(CMD_PICC_TPCL, Head(txbuf, txlen), rxbuf, out len, callback);
            rxlen = (uint)len;
            return status;
        }

        /// <summary>
        /// uid is sent only for the addressed flags; null leaves it out.
        /// </summary>
        public int ISO15693_Get_SysInfor(byte flag, byte[] uid, out int retlen, byte[] outbuf, CallbackDelegate callback)
        {
            // With uid null, DATA is the flag byte alone.
            return Exchange(CMD_ISO15693_GET_SYSINFO, Cat(flag, uid), outbuf, out retlen, callback);
        }

        /// <summary>
        /// res is 1 when the slot holds a card, 0 when it is empty.
        /// </summary>
        public int iccCheck_Pres(byte slot, out byte res, CallbackDelegate callback)
        {
            // The one-byte buffer keeps only the first DATA byte. On failure the buffer stays
            // fresh, so res is 0.
            byte[] buf = new byte[1];
            int len;
            int status = Exchange(CMD_ICC_CHECK_PRES, Cat(slot), buf, out len, callback);
            res = buf[0];
            return status;
        }

        public int iccSetInitBaudrate(byte slot, byte baudrate, CallbackDelegate callback)
        {
            return Exchange(CMD_ICC_SET_BAUDRATE, Cat(slot, baudrate), callback);
        }

        public int iccPowerUp(byte slot, out int retlen, byte[] recvbuf, CallbackDelegate callback)
        {
            return Exchange(CMD_ICC_POWER_UP, Cat(slot), recvbuf, out retlen, callback);
        }

        public int iccAPDU(byte slot, int len, byte[] apdu, out uint recvlen, byte[] recvbuf, CallbackDelegate callback)
        {
            int rlen;
            // The slot byte goes before the APDU bytes.
            int status = Exchange(CMD_ICC_APDU, Cat(slot, Head(apdu, (uint)len)), recvbuf, out rlen, callback);
            recvlen = (uint)rlen;
            return status;
        }

        /// <summary>
        /// The reply is res, XPC_MB, then the tag's answer (its RN16).
        /// </summary>
        public int ISO18000P3M3_Activate(out int retlen, byte[] atq, out byte res, out byte xpc_mb, CallbackDelegate callback)
        {
            // Two extra bytes give room for res and xpc_mb ahead of the answer, so the answer can
            // never exceed atq.
            byte[] buf = new byte[atq.Length + 2];
            int len;
            int status = Exchange(CMD_M3_ACTIVATE, Cat(), buf, out len, callback);
            res = buf[0];
            xpc_mb = buf[1];
            // Math.Max covers replies shorter than two bytes, including failures with len 0, so
            // nothing is copied. A 6-byte DATA yields res, xpc_mb and 4 bytes in atq, with retlen
            // 4.
            retlen = Math.Max(len - 2, 0);
            Array.Copy(buf, 2, atq, 0, retlen);
            return status;
        }

        public int ISO18000P3M3_Ack(byte[] res, out int reslen, CallbackDelegate callback)
        {
            return Exchange(CMD_M3_ACK, Cat(), res, out reslen, callback);
        }

        public int ISO18000P3M3_ReqRn(byte[] rn16, CallbackDelegate callback)
        {
            int len;
            // The reply length is discarded, so the caller must know how many bytes of rn16 are
            // filled.
            return Exchange(CMD_M3_REQ_RN, Cat(), rn16, out len, callback);
        }

        public int ISO18000P3M3_Read(byte bank, byte[] addr, byte numH, byte numL, byte[] recvbuf, out int retlen, CallbackDelegate callback)
        {
            // The word count goes as two bytes, high then low, after bank and the length-prefixed
            // address.
            return Exchange(CMD_M3_READ, Cat(bank, Addr(addr), numH, numL), recvbuf, out retlen, callback);
        }

        /// <summary>
        /// num is the count of 16-bit words less one.
        /// </summary>
        public int ISO18000P3M3_Write(byte mode, byte bank, byte[] addr, byte num, byte[] data, CallbackDelegate callback)
        {
            // DATA is mode, bank, address length, address, num, then the data words.
            return Exchange(CMD_M3_WRITE, Cat(mode, bank, Addr(addr), num, data), callback);
        }

        public int ISO18000P3M3_Access(byte mode, byte[] password, CallbackDelegate callback)
        {
            return Exchange(CMD_M3_ACCESS, Cat(mode, password), callback);
        }

        public int ISO18000P3M3_Lock(byte[] mask, byte[] action, CallbackDelegate callback)
        {
            return Exchange(CMD_M3_LOCK, Cat(mask, action), callback);
        }

        public int ISO18000P3M3_Kill(byte mode, byte[] password, byte recom, CallbackDelegate callback)
        {
            // The password sits between mode and recom.
            return Exchange(CMD_M3_KILL, Cat(mode, password, recom), callback);
        }

        public int ISO18000P3M3_SetHandle(byte[] handle, CallbackDelegate callback)
        {
            return Exchange(CMD_M3_SET_HANDLE, Cat(handle), callback);
        }

        public int ISO18000P3M3_BlockErase(byte bank, byte[] addr, byte[] num, CallbackDelegate callback)
        {
            // num is sent as given, without a length byte, unlike addr.
            return Exchange(CMD_M3_BLOCK_ERASE, Cat(bank, Addr(addr), num), callback);
        }

        public int ISO18000P3M3_BlockWrite(byte bank, byte[] addr, byte mode, byte num, byte[] data, CallbackDelegate callback)
        {
            return Exchange(CMD_M3_BLOCK_WRITE, Cat(bank, Addr(addr), mode, num, data), callback);
        }

        /// <summary>
        /// readLock 0 permalocks the blocks set in mask, 1 reads the permalock bits back into recvbuf.
        /// </summary>
        public int ISO18000P3M3_BlockPermaLock(byte readLock, byte bank, byte[] blockPtr, byte blockRange, byte[] mask, byte[] recvbuf, out int retlen, CallbackDelegate callback)
        {
            // DATA is readLock, bank, pointer length, pointer, blockRange, then mask; mask is
            // null-tolerant like every Cat part.
            return Exchange(CMD_M3_BLOCK_PERMALOCK, Cat(readLock, bank, Addr(blockPtr), blockRange, mask), recvbuf, out retlen, callback);
        }

        public int GetHidIclass_uid(byte[] uid, out int retlen, CallbackDelegate callback)
        {
            return Exchange(CMD_HID_ICLASS_UID, Cat(), uid, out retlen, callback);
        }

        public int ST_SR_active(byte[] uid, out int retlen, CallbackDelegate callback)
        {
            return Exchange(CMD_ST_SR_ACTIVE, Cat(), uid, out retlen, callback);
        }

        public int ST_SR_read(byte addr, byte[] buf, out int retlen, CallbackDelegate callback)
        {
            // The block address is a single byte.
            return Exchange(CMD_ST_SR_READ, Cat(addr), buf, out retlen, callback);
        }

        public int ST_SR_write(byte addr, byte[] data, CallbackDelegate callback)
        {
            // The block address comes first, then the data bytes, and no reply data is read.
            return Exchange(CMD_ST_SR_WRITE, Cat(addr, data), callback);
        }
    }
}
