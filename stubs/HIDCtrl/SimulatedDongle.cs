// Stand-in for the 2.4G USB dongle and the peer devices paired to it, which no machine here has.
// It answers every vendor command of the library from state kept per target (0 the dongle itself,
// 1 to 5 its peers): CHIDCtrl hands it each request frame and reads back its reply frame.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace HIDCtrl
{
    public class SimulatedDongle
    {
        private static readonly List<SimulatedDongle> s_plugged = new List<SimulatedDongle>();
        private static int s_lastId;
        private static readonly byte[] s_none = new byte[0];
        // FLASH_SETTING block sizes by type: device, dongle, common.
        private static readonly int[] s_settingSizes = { 5, 14, 23 };

        public static event EventHandler Plugged;
        public static event EventHandler Unplugged;

        internal readonly int Id = System.Threading.Interlocked.Increment(ref s_lastId);
        internal readonly ushort Vid;
        internal readonly ushort Pid;
        internal readonly byte ReportSize;
        internal byte[] Reply = s_none;
        private readonly Target[] _targets = Enumerable.Range(0, 6).Select(_ => new Target()).ToArray();

        public ushort UsagePage { get; set; } = 0xFF00;
        public ushort Usage { get; set; } = 1;
        public byte ReportId { get; set; }
        public byte[] ReleaseInfo { get; set; } = new byte[9];
        public byte FwCheckId { get; set; }
        public byte[] ConnAddr { get; set; } = new byte[4];
        public uint GpadcValue { get; set; }
        public uint FullBatGpadcValue { get; set; }
        public byte PeerDeviceType { get; set; }

        /// <summary>
        /// The state of one target: 0 the dongle itself, 1 to 5 its peers.
        /// </summary>
        public Target this[int target] => _targets[target];

        public SimulatedDongle(ushort vid, ushort pid, byte reportSize = 64)
        {
            Vid = vid;
            Pid = pid;
            ReportSize = reportSize;
        }

        public class Target
        {
            internal readonly Dictionary<long, byte> Regs = new Dictionary<long, byte>();
            internal readonly Dictionary<long, byte> Amb = new Dictionary<long, byte>();
            internal readonly Dictionary<long, byte> Profile = new Dictionary<long, byte>();
            internal readonly Dictionary<long, byte> ConnProfile = new Dictionary<long, byte>();
            internal readonly byte[][] Settings = s_settingSizes.Select(n => new byte[n]).ToArray();
            internal readonly bool[] Paired = new bool[256];
            internal readonly byte[] PairMode = new byte[256];
            internal readonly byte[] PasskeyCount = new byte[256];
            internal byte RecentPipe;
            internal uint Passkey;
            internal readonly byte[] KbInfo = new byte[3];

            public bool Notified { get; internal set; }
            public byte DtmMode { get; internal set; }
            public byte[] DtmParams { get; internal set; } = s_none;
            public Dictionary<uint, bool> Gpo { get; } = new Dictionary<uint, bool>();
            public bool BootMode { get; internal set; }
            public byte[] OtaImage { get; internal set; } = s_none;
        }

        internal bool IsPlugged
        {
            get { lock (s_plugged) return s_plugged.Contains(this); }
        }

        public void Plug()
        {
            lock (s_plugged) s_plugged.Add(this);
            Plugged?.Invoke(this, EventArgs.Empty);
        }

        public void Unplug()
        {
            bool removed;
            lock (s_plugged) removed = s_plugged.Remove(this);
            if (removed)
            {
                Unplugged?.Invoke(this, EventArgs.Empty);
            }
        }

        internal static SimulatedDongle PluggedAt(int index)
        {
            lock (s_plugged) return index >= 0 && index < s_plugged.Count ? s_plugged[index] : null;
        }

        internal static SimulatedDongle PluggedWithId(int id)
        {
            return FirstPlugged(d => d.Id == id);
        }

        internal static SimulatedDongle FirstPlugged(Func<SimulatedDongle, bool> fits)
        {
            lock (s_plugged) return s_plugged.FirstOrDefault(fits);
        }

        /// <summary>
        /// Request: [0] checksum of bytes 1..end, [1] code, [2] param length n, [3] sn, [4] target,
        /// [5..5+n) params. Reply: [0] code, [1] status (0 success, 1 fail), [2] length, [3] sn, [4..] params.
        /// </summary>
        internal void Receive(byte[] request)
        {
            byte code = request.Length > 1 ? request[1] : (byte)0;
            byte[] rsp = null;
            if (request.Length >= 5 && request.Length >= 5 + request[2] && request[4] < _targets.Length &&
                (byte)request.Skip(1).Sum(b => b) == request[0])
            {
                try
                {
                    rsp = Execute(_targets[request[4]], code, request.Skip(5).Take(request[2]).ToArray());
                }
                catch (Exception)
                {
                    // params too short for their command: the request fails
                }
            }
            byte[] reply = new byte[ReportSize];
            reply[0] = code;
            reply[1] = (byte)(rsp == null ? 1 : 0);
            reply[2] = (byte)(rsp?.Length ?? 0);
            reply[3] = request.Length > 3 ? request[3] : (byte)0;
            rsp?.CopyTo(reply, 4);
            Reply = reply;
        }

        /// <summary>
        /// Returns the reply params, empty when there are none, or null when the command fails.
        /// </summary>
        private byte[] Execute(Target t, byte code, byte[] p)
        {
            switch (code)
            {
                case 0x01: // READ_REG: bank, addr, len
                    return Read(t.Regs, p[0] * 256 + p[1], 5);
                case 0x02: // WRITE_REG: bank, addr, len, buf[5]
                    Write(t.Regs, p[0] * 256 + p[1], p, 3, p[2]);
                    return s_none;
                case 0x03: // READ_AMB: addr u32, len
                    return Read(t.Amb, U32(p, 0), 5);
                case 0x04: // WRITE_AMB: addr u32, len, buf[5]
                    Write(t.Amb, U32(p, 0), p, 5, p[4]);
                    return s_none;
                case 0x05: // FLASH_PROFILE_READ: offset u32, len u32
                case 0x09: // FLASH_DEV_CONN_PROFILE_READ
                    return Read(code == 0x05 ? t.Profile : t.ConnProfile, U32(p, 0), 16)
                        .Append((byte)Math.Min(U32(p, 4), 16)).ToArray();
                case 0x06: // FLASH_PROFILE_WRITE: offset u32, len u32, buf[16]
                case 0x0A: // FLASH_DEV_CONN_PROFILE_WRITE
                    Write(code == 0x06 ? t.Profile : t.ConnProfile, U32(p, 0), p, 8, Math.Min(U32(p, 4), 16));
                    return s_none;
                case 0x07: // FLASH_SETTING_READ: type
                    return p[0] < t.Settings.Length ? t.Settings[p[0]].Prepend(p[0]).ToArray() : null;
                case 0x08: // FLASH_SETTING_WRITE: type, block
                    if (p[0] >= t.Settings.Length)
                    {
                        return null;
                    }
                    Array.Copy(p, 1, t.Settings[p[0]], 0, Math.Min(p.Length - 1, t.Settings[p[0]].Length));
                    return s_none;
                case 0x0B: // FLASH_DEV_CONN_ADDR_READ
                    return ConnAddr;
                case 0x1A: // NOTIFY_REMOTE_DEV_CMD_SEND
                case 0x1B: // NOTIFY_REMOTE_DEV_CMD_END
                    t.Notified = code == 0x1A;
                    return s_none;
                case 0x20: // DTM_TRANSMITTER_MODE: tx_mode, channel, len, payload, phy, power
                case 0x21: // DTM_RECEIVER_MODE: channel, phy
                    t.DtmMode = (byte)(code == 0x20 ? 1 : 2);
                    t.DtmParams = p;
                    return s_none;
                case 0x22: // DTM_STOP_MODE
                    t.DtmMode = 0;
                    return s_none;
                case 0x30: // GET_RELEASE_INFO
                    return ReleaseInfo;
                case 0x31: // SET_PAIR_MODE: pipe, en_pair, en_app_gen_passkey
                    if (p[1] != 0)
                    {
                        t.Paired[p[0]] = true;
                        t.PairMode[p[0]] = (byte)(p[2] != 0 ? 2 : 1);
                        t.PasskeyCount[p[0]] = 0;
                        t.RecentPipe = p[0];
                    }
                    return s_none;
                case 0x32: // CHK_PAIR_ST: pipe
                    return new byte[] { (byte)(t.Paired[p[0]] ? 1 : 0), t.PairMode[p[0]], 0, t.PasskeyCount[p[0]] };
                case 0x33: // GET_FW_CHK_ID
                    return new[] { FwCheckId };
                case 0x34: // GET_FW_RECENT_PIPE
                    return new[] { t.RecentPipe };
                case 0x35: // CLR_PAIR_PIPE: pipe
                    t.Paired[p[0]] = false;
                    t.PairMode[p[0]] = 0;
                    return s_none;
                case 0x36: // GPO_OPERATION: pad u32, high (4 bytes)
                    t.Gpo[U32(p, 0)] = U32(p, 4) != 0;
                    return s_none;
                case 0x37: // GET_GPADC
                    return LittleEndian(GpadcValue).Concat(LittleEndian(FullBatGpadcValue)).ToArray();
                case 0x38: // GET_SC_PAIR_MODE: pipe
                    return new[] { t.PairMode[p[0]], PeerDeviceType }.Concat(LittleEndian(t.Passkey)).ToArray();
                case 0x39: // SET_SC_PAIR_PASSKEY: passkey u32
                    t.Passkey = U32(p, 0);
                    t.PasskeyCount[t.RecentPipe]++;
                    return s_none;
                case 0x50: // SET_BOOT_MODE
                    t.BootMode = true;
                    return s_none;
                case 0x51: // SET_SYS_RESET: flash, settings and pairing stay
                    t.Regs.Clear();
                    t.Amb.Clear();
                    t.DtmMode = 0;
                    return s_none;
                case 0x65: // OTA, replied
                case 0x66: // SEND_OTA, not replied
                    byte[] rsp = Ota(t, p);
                    return code == 0x65 ? rsp : s_none;
                case 0x69: // GET_KB_INFO
                    return t.KbInfo.ToArray();
                case 0x6A: // SET_KB_INFO: key[2], language
                    Array.Copy(p, t.KbInfo, 3);
                    return s_none;
                default:
                    return null;
            }
        }

        /// <summary>
        /// OTA packet: cmd_code, sn, data_len, data. Reply: rsp_code, data[25].
        /// </summary>
        private static byte[] Ota(Target t, byte[] p)
        {
            byte opcode = p[0];
            byte[] rsp = new byte[26];
            // The opcodes of OtaCmd_def.Ota_cmd_opcode_t.
            if (!(opcode is 0x10 or 0x11 or >= 0x16 and <= 0x19 or >= 0x20 and <= 0x2B or >= 0x40 and <= 0x44))
            {
                rsp[0] = 3; // ota_rsp_code_error
                return rsp;
            }
            if (opcode == 0x44 || opcode == 0x27)
            {
                t.OtaImage = s_none;
            }
            if (opcode == 0x40)
            {
                t.OtaImage = t.OtaImage.Concat(p.Skip(3).Take(p[2])).ToArray();
            }
            if (opcode == 0x23)
            {
                LittleEndian((uint)t.OtaImage.Length).CopyTo(rsp, 1);
            }
            if (opcode == 0x42)
            {
                rsp[1] = 1; // OTA_SPEC_CHECK_OK
            }
            return rsp;
        }

        private static uint U32(byte[] p, int at)
        {
            return BinaryPrimitives.ReadUInt32LittleEndian(p.AsSpan(at, 4));
        }

        private static byte[] LittleEndian(uint value)
        {
            byte[] bytes = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, value);
            return bytes;
        }

        private static byte[] Read(Dictionary<long, byte> memory, long at, int len)
        {
            byte[] bytes = new byte[len];
            for (int i = 0; i < len; i++)
            {
                memory.TryGetValue(at + i, out bytes[i]);
            }
            return bytes;
        }

        private static void Write(Dictionary<long, byte> memory, long at, byte[] src, int from, long len)
        {
            for (int i = 0; i < len; i++)
            {
                memory[at + i] = src[from + i];
            }
        }
    }
}
