// Stand-in for the 13.56 MHz RFID reader, which no machine here has. It answers the frame protocol of
// RFID.Api over TCP (127.0.0.1:6001), the network search over UDP (127.0.0.1:6000), and, as the card of
// vsmartcard's virtual PC/SC reader (vpcd on 127.0.0.1:35963), both frames and plain ISO7816 APDUs.
// Behind the commands it keeps the state of the cards a reader would see; every answer is computed
// from what was sent.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RFID;

static class ReaderSim
{
    const byte OK = 0, NO_CARD = 0x01, BAD_PARAM = 0x02, DENIED = 0x03, UNKNOWN = 0x04;
    const int TcpPort = 6001, UdpPort = 6000;

    static readonly Random rnd = new Random();
    static readonly object sync = new object();
    static SEC.CFGBody cfg = new SEC.CFGBody
    {
        MAC = new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 }, LocalIP = new byte[] { 127, 0, 0, 1 },
        SubnetMask = new byte[] { 255, 0, 0, 0 }, Gateway = new byte[] { 127, 0, 0, 1 }, LocalPort = TcpPort
    };
    // The ISO7816 card behind the APDU and TPCL commands, the contact slot 0 and PC/SC.
    static readonly byte[] atr = { 0x3B, 0x80, 0x80, 0x01, 0x01 };
    static readonly byte[] binary = new byte[256];
    static bool slot0Powered;
    static byte slot0Baudrate;
    static readonly byte[] uid15693 = { 0xE0, 0x04, 0x01, 0x00, 0x12, 0x34, 0x56, 0x78 };
    static readonly byte[] iclassUid = { 0x51, 0x2C, 0x6A, 0x00, 0xF7, 0xFF, 0x12, 0xE0 };
    static readonly byte[] srUid = { 0x3A, 0x21, 0x43, 0x65, 0x87, 0x09, 0x02, 0xD0 };
    static readonly byte[] srBlocks = new byte[16 * 4];
    // ISO18000-3M3 tag: banks Reserved (kill and access passwords), EPC (CRC, PC, EPC), TID, User.
    static readonly byte[][] banks =
    {
        new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x77, 0x88 },
        new byte[] { 0x00, 0x00, 0x30, 0x00, 0xE2, 0x00, 0x34, 0x12, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 },
        new byte[] { 0xE2, 0x00, 0x34, 0x12, 0x01, 0x6E, 0x00, 0x01 },
        new byte[32],
    };
    static readonly ushort[] permalock = new ushort[4];
    static ushort lockBits;
    static bool secured, killed;
    static byte[] handle = new byte[2];

    static void Main()
    {
        new Thread(Search) { IsBackground = true }.Start();
        new Thread(Vpcd) { IsBackground = true }.Start();
        TcpListener listener = new TcpListener(IPAddress.Loopback, TcpPort);
        listener.Start();
        Console.WriteLine("ReaderSim: TCP " + TcpPort + ", UDP " + UdpPort);
        while (true)
        {
            TcpClient client = listener.AcceptTcpClient();
            new Thread(() => Serve(client)) { IsBackground = true }.Start();
        }
    }

    static void Serve(TcpClient client)
    {
        using (client)
        using (NetworkStream stream = client.GetStream())
        {
            try
            {
                while (true)
                {
                    byte[] reply = Handle(Api.ReadFrame(stream));
                    stream.Write(reply, 0, reply.Length);
                }
            }
            catch (Exception) { }
        }
    }

    static void Search()
    {
        UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, UdpPort));
        while (true)
        {
            IPEndPoint from = null;
            byte[] msg = udp.Receive(ref from);
            string head = Encoding.ASCII.GetString(msg, 0, Math.Min(4, msg.Length));
            lock (sync)
            {
                if (head == "SERH")
                {
                    byte[] body = SEC.StructToBytes(cfg);
                    udp.Send(body, body.Length, from);
                }
                else if (head == "CNFG")
                    cfg = (SEC.CFGBody)SEC.BytesToStuct(msg.Skip(4).ToArray(), typeof(SEC.CFGBody));
            }
        }
    }

    /// <summary>
    /// The card of vpcd: 2-byte big-endian length, then a 1-byte control message (0 off, 1 on,
    /// 2 reset, 4 ATR) or a command, which is a reader frame or an APDU for the ISO7816 card.
    /// </summary>
    static void Vpcd()
    {
        while (true)
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", 35963))
                using (NetworkStream s = client.GetStream())
                {
                    while (true)
                    {
                        byte[] len = Api.ReadFully(s, 2);
                        byte[] msg = Api.ReadFully(s, (len[0] << 8) | len[1]);
                        byte[] reply;
                        if (msg.Length == 1)
                            reply = msg[0] == 4 ? atr : null;
                        else if (Api.Unframe(msg, msg.Length) != null)
                            reply = Handle(msg);
                        else
                            lock (sync)
                                reply = Card(msg);
                        if (reply != null)
                            s.Write(new[] { (byte)(reply.Length >> 8), (byte)reply.Length }.Concat(reply).ToArray(), 0, reply.Length + 2);
                    }
                }
            }
            catch (Exception)
            {
                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// Answers one request frame with the address it was sent.
    /// </summary>
    static byte[] Handle(byte[] frame)
    {
        byte[] data = Api.Unframe(frame, frame.Length);
        byte status = BAD_PARAM;
        byte[] reply = new byte[0];
        if (data != null)
        {
            lock (sync)
            {
                try
                {
                    status = Command(frame[2], data, ref reply);
                }
                catch (IndexOutOfRangeException)
                {
                    status = BAD_PARAM;
                }
                catch (ArgumentException)
                {
                    status = BAD_PARAM;
                }
            }
        }
        return Api.Frame(frame[1], status, reply);
    }

    static byte Command(byte cmd, byte[] d, ref byte[] r)
    {
        if (killed && cmd >= Api.CMD_M3_ACTIVATE && cmd <= Api.CMD_M3_BLOCK_PERMALOCK)
            return NO_CARD;
        switch (cmd)
        {
            case Api.CMD_GET_FW_VERSION: r = Encoding.ASCII.GetBytes("SIM-FW 1.0"); return OK;
            case Api.CMD_GET_HW_VERSION: r = Encoding.ASCII.GetBytes("SIM-HW 2.1"); return OK;
            case Api.CMD_PICC_ACTIVATE_A: r = new byte[] { 0x04, 0x00, 0x20, 0x04, 0xA1, 0xB2, 0xC3, 0xD4 }; return OK;
            case Api.CMD_PICC_ACTIVATE_B:
                r = new byte[] { 0x50, 0x92, 0x3A, 0x1C, 0x0F, d[0], 0x00, 0x00, 0x00, 0x00, 0x71, 0x71 };
                return OK;
            case Api.CMD_PICC_APDU:
            case Api.CMD_PICC_TPCL: r = Card(d); return OK;
            case Api.CMD_ISO15693_GET_SYSINFO:
                if ((d[0] & 0x20) != 0 && !d.Skip(1).SequenceEqual(uid15693))
                    return NO_CARD;
                r = new byte[] { 0x00, 0x0F, 0x00 }.Concat(uid15693).Concat(new byte[] { 0x00, 0x00, 0x1F, 0x03, 0x01 }).ToArray();
                return OK;
            case Api.CMD_ICC_CHECK_PRES: r = new[] { (byte)(d[0] == 0 ? 1 : 0) }; return OK;
            case Api.CMD_ICC_SET_BAUDRATE:
                if (d[0] != 0)
                    return NO_CARD;
                slot0Baudrate = d[1];
                return OK;
            case Api.CMD_ICC_POWER_UP:
                if (d[0] != 0)
                    return NO_CARD;
                slot0Powered = true;
                r = atr;
                return OK;
            case Api.CMD_ICC_APDU:
                if (d[0] != 0 || !slot0Powered)
                    return NO_CARD;
                r = Card(d.Skip(1).ToArray());
                return OK;
            case Api.CMD_HID_ICLASS_UID: r = iclassUid; return OK;
            case Api.CMD_ST_SR_ACTIVE: r = srUid; return OK;
            case Api.CMD_ST_SR_READ:
                r = new byte[4];
                Array.Copy(srBlocks, d[0] * 4, r, 0, 4);
                return OK;
            case Api.CMD_ST_SR_WRITE:
                if (d.Length != 5)
                    return BAD_PARAM;
                Array.Copy(d, 1, srBlocks, d[0] * 4, 4);
                return OK;
        }
        return Tag(cmd, d, ref r);
    }

    /// <summary>
    /// The ISO18000-3M3 tag. Memory addresses come as a length byte and a big-endian word address.
    /// </summary>
    static byte Tag(byte cmd, byte[] d, ref byte[] r)
    {
        switch (cmd)
        {
            case Api.CMD_M3_ACTIVATE:
                secured = false;
                handle = new byte[2];
                rnd.NextBytes(handle);
                r = new byte[] { 0x00, 0x00 }.Concat(handle).ToArray();
                return OK;
            case Api.CMD_M3_ACK: r = banks[1].Skip(2).ToArray(); return OK;
            case Api.CMD_M3_REQ_RN:
                rnd.NextBytes(handle);
                r = handle;
                return OK;
            case Api.CMD_M3_SET_HANDLE:
                if (d.Length != 2)
                    return BAD_PARAM;
                handle = d;
                return OK;
            case Api.CMD_M3_READ:
                r = banks[d[0]].Skip(Word(d, 1) * 2).Take(Count(d, 2 + d[1]) * 2).ToArray();
                return r.Length == Count(d, 2 + d[1]) * 2 ? OK : BAD_PARAM;
            case Api.CMD_M3_WRITE: return Store(d[1], Word(d, 2), d.Skip(4 + d[2]).ToArray(), d[3 + d[2]]);
            case Api.CMD_M3_BLOCK_WRITE: return Store(d[0], Word(d, 1), d.Skip(4 + d[1]).ToArray(), d[3 + d[1]]);
            case Api.CMD_M3_BLOCK_ERASE:
                return Store(d[0], Word(d, 1), new byte[Count(d, 2 + d[1]) * 2], Count(d, 2 + d[1]) - 1);
            case Api.CMD_M3_ACCESS:
                secured = d.Skip(1).SequenceEqual(banks[0].Skip(4));
                return secured ? OK : DENIED;
            case Api.CMD_M3_KILL:
                killed = d.Skip(1).Take(4).SequenceEqual(banks[0].Take(4));
                return killed ? OK : DENIED;
            case Api.CMD_M3_LOCK:
                if (!secured || d.Length != 4)
                    return DENIED;
                ushort mask = (ushort)(((d[0] << 8) | d[1]) & 0x3FF);
                lockBits = (ushort)((lockBits & ~mask) | ((d[2] << 8) | d[3]) & mask);
                return OK;
            case Api.CMD_M3_BLOCK_PERMALOCK:
                if (d[0] == 1)
                {
                    r = new[] { (byte)(permalock[d[1]] >> 8), (byte)permalock[d[1]] };
                    return OK;
                }
                if (!secured)
                    return DENIED;
                permalock[d[1]] |= (ushort)Count(d, d.Length - 2);
                return OK;
        }
        return UNKNOWN;
    }

    static int Word(byte[] d, int at)
    {
        int word = 0;
        for (int i = 0; i < d[at]; i++)
            word = (word << 8) | d[at + 1 + i];
        return word;
    }

    static int Count(byte[] d, int at)
    {
        return (d[at] << 8) | d[at + 1];
    }

    /// <summary>
    /// Writes num + 1 words, unless the bank's lock bits or permalocked blocks forbid it.
    /// Lock field per bank: kill and access password (bank 0), EPC, TID, User; the high bit of
    /// pair 10 asks for the secured state, 11 forbids writing for good.
    /// </summary>
    static byte Store(int bank, int word, byte[] data, int num)
    {
        if (data.Length != (num + 1) * 2 || (word + num + 1) * 2 > banks[bank].Length)
            return BAD_PARAM;
        int field = bank == 0 ? (word < 2 ? 0 : 1) : bank + 1;
        int bits = (lockBits >> (8 - 2 * field)) & 3;
        if (bits == 3 || (bits == 2 && !secured) || (permalock[bank] >> (15 - word / 8 % 16) & 1) != 0)
            return DENIED;
        data.CopyTo(banks[bank], word * 2);
        return OK;
    }

    /// <summary>
    /// The ISO7816 card: GET CHALLENGE, SELECT, READ BINARY and UPDATE BINARY.
    /// </summary>
    static byte[] Card(byte[] a)
    {
        byte[] ok = { 0x90, 0x00 };
        if (a.Length < 4)
            return new byte[] { 0x67, 0x00 };
        // P1 and P2 always form one offset here, whereas ISO7816 reads a P1 with its high bit set
        // as a short file identifier; the class byte a[0] is never checked.
        int offset = (a[2] << 8) | a[3];
        // In ISO7816 a short Le of 00 stands for 256 bytes, but here that byte, or a missing fifth
        // byte, gives n = 0, so GET CHALLENGE and READ BINARY then return only 90 00.
        int n = a.Length > 4 ? a[4] : 0;
        switch (a[1])
        {
            case 0x84:
                byte[] challenge = new byte[n];
                rnd.NextBytes(challenge);
                return challenge.Concat(ok).ToArray();
            // SELECT answers 90 00 for any name or identifier, where a card without that file
            // answers 6A 82; reads and writes always use the one binary buffer whatever was
            // selected.
            case 0xA4: return ok;
            case 0xB0:
                if (offset + n > binary.Length)
                    return new byte[] { 0x6B, 0x00 };
                return binary.Skip(offset).Take(n).Concat(ok).ToArray();
            case 0xD6:
                if (offset + n > binary.Length || a.Length != 5 + n)
                    return new byte[] { 0x67, 0x00 };
                Array.Copy(a, 5, binary, offset, n);
                return ok;
        }
        return new byte[] { 0x6D, 0x00 };
    }
}
