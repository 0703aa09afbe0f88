/*
 * Each test drives one job through VendorCmdManager against SimulatedDongle devices. Most tests
 * build a Session, issue commands, and check both the manager's return values and the state the
 * dongle recorded per target, where slot 0 is the local device and slot 1 the first peer. Round
 * trips write and read back through the same manager, so they pass only if request encoding and
 * reply decoding agree with the dongle's frame layout. The plugged-dongle list is static and
 * shared, so tests that plug extra dongles unplug them again, keeping index lookups in other tests
 * stable.
 */
using System;
using System.Linq;
using CmdToolSet.ToolSet;
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using HIDCtrl;
using Xunit;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;

namespace CmdToolSet.Tests
{
    /// <summary>
    /// One test a job of jobs.md, through VendorCmdManager as a host program calls it.
    /// </summary>
    public class JobTests
    {
        /// <summary>
        /// The tests read Local's effects from s.Dongle[0] and Peer's from s.Dongle[1], so these
        /// targets land in those slots.
        /// </summary>
        private const Cmd_target_t Local = Cmd_target_t.LOCAL_DEVICE;
        private const Cmd_target_t Peer = Cmd_target_t.PEER_DEVICE_0;
        private const Read_Write_Cmd_Def.Cmd_reg_bank_type_t Bank = Read_Write_Cmd_Def.Cmd_reg_bank_type_t.GPIO_CTRL_BANK;

        [Fact]
        public void J1_OpenAndClose()
        {
            using var s = new Session(reportSize: 48, open: false);
            var info = new MiscCmd_def.Rsp_get_release_info_param_t();

            // Fails because the stub's Open first matches vid and pid, and no plugged dongle has
            // pid 0x9999.
            Assert.False(s.Manager.OpenHid(Session.Vid, 0x9999, 0xFF00, 1, 0xFF00, 1, 0xFF00, 1, 3));
            // The report-id overload succeeds with all ids 0; the stub compares each one with the
            // dongle's single ReportId, which defaults to 0.
            Assert.True(s.Manager.OpenHid(Session.Vid, Session.Pid, 0, 0, 0, 3));
            Assert.True(s.Manager.OpenHid(Session.Vid, Session.Pid, 0xFF00, 1, 0xFF00, 1, 0xFF00, 1, 3));
            // The stub reports ReportSize as its transfer size, and the manager's maximum is
            // expected to equal the 48 given to the session.
            Assert.Equal(48, s.Manager.GetVendorCmdDataMaxLength());
            Assert.True(s.Manager.GetReleaseInfo(Local, ref info, 0));

            // Commands are expected to fail after CloseHid; the stub's Send returns false once its
            // handles are null, as HIDClose leaves them.
            s.Manager.CloseHid();
            Assert.False(s.Manager.GetReleaseInfo(Local, ref info, 0));
        }

        [Fact]
        public void J2_FindTheDongle()
        {
            using var s = new Session();
            // Both dongles share vid and pid, so only FwCheckId (1 and 2) and the second one's
            // release version 9 tell them apart.
            s.Dongle.FwCheckId = 1;
            var second = new SimulatedDongle(Session.Vid, Session.Pid) { FwCheckId = 2, ReleaseInfo = new byte[] { 9, 0, 0, 0, 0, 0, 0, 0, 0 } };
            second.Plug();
            try
            {
                // Builds a probe that asks whichever dongle is open for its check id and accepts
                // it only on a match.
                Func<bool> Wants(byte id) => () =>
                {
                    byte got = 0;
                    return s.Manager.Get_Fw_Check_ID(Local, ref got, 0) && got == id;
                };

                // Dongles sit in plug order, with the session's dongle at index 0 and this one at
                // 1, so the search for id 2 should stop at 1. The release read that follows
                // returns version 9, which shows the manager stays on the dongle it found.
                Assert.Equal(1, s.Manager.DetectDongle(Wants(2)));
                var info = new MiscCmd_def.Rsp_get_release_info_param_t();
                Assert.True(s.Manager.GetReleaseInfo(Local, ref info, 0));
                Assert.Equal(9, info.ver);

                Assert.Equal(0xFF, s.Manager.DetectDongle(Wants(5)));
                Assert.True(s.Manager.DetectSpecificDongle(0, Wants(1)));
                // Index 2 is past both plugged dongles, so the stub's PluggedAt gives null and
                // opening there fails.
                Assert.False(s.Manager.DetectSpecificDongle(2, Wants(2)));
            }
            finally
            {
                // Unplugging in finally keeps this dongle out of the static list, where it would
                // shift indexes seen by other tests.
                second.Unplug();
            }
        }

        [Fact]
        public void J3_UsbPlugAndUnplug()
        {
            var manager = new VendorCmdManager();
            int plugged = 0, unplugged = 0;
            manager.SetAddUSB_CB((sender, e) => plugged++);
            manager.SetRemoveUSB_CB((sender, e) => unplugged++);
            var dongle = new SimulatedDongle(Session.Vid, Session.Pid);

            // With the stub watcher, events are raised at once on the plugging thread, so the
            // counts can be checked right after Plug and Unplug.
            dongle.Plug();
            Assert.Equal((1, 0), (plugged, unplugged));
            dongle.Unplug();
            Assert.Equal((1, 1), (plugged, unplugged));

            // After Close, neither plug nor unplug may reach a callback, so both counts stay at
            // one.
            manager.Close();
            dongle.Plug();
            dongle.Unplug();
            Assert.Equal((1, 1), (plugged, unplugged));
        }

        [Theory]
        [InlineData(0u)]
        [InlineData(1u)]
        public void J4_Registers(uint transferType)
        {
            using var s = new Session();
            byte[] data = new byte[5];

            // Runs for transfer types 0 and 1; the five bytes at 0x40 must read back unchanged
            // either way. Five is also the fixed length the simulated dongle returns per register
            // read.
            Assert.True(s.Manager.WriteReg(Local, Bank, 0x40, 5, new byte[] { 1, 2, 3, 4, 5 }, transferType));
            Assert.True(s.Manager.ReadReg(Local, Bank, 0x40, 5, ref data, transferType));

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, data);
        }

        [Fact]
        public void J5_AmbMemory()
        {
            using var s = new Session();
            byte[] data = new byte[3];

            Assert.True(s.Manager.WriteAmb(Local, 0x20001000, 3, new byte[] { 7, 8, 9 }, 0));
            Assert.True(s.Manager.ReadAmb(Local, 0x20001000, 3, ref data, 0));

            Assert.Equal(new byte[] { 7, 8, 9 }, data);
        }

        [Fact]
        public void J6_DeviceInfo()
        {
            using var s = new Session();
            // The last two release bytes, 0x34 then 0x12, are expected as chksum 0x1234, so that
            // field is read little-endian.
            s.Dongle.ReleaseInfo = new byte[] { 1, 2, 3, 4, 26, 12, 14, 0x34, 0x12 };
            s.Dongle.FwCheckId = 0x5A;
            var info = new MiscCmd_def.Rsp_get_release_info_param_t();
            byte id = 0, pipe = 0;

            Assert.True(s.Manager.GetReleaseInfo(Local, ref info, 0));
            Assert.Equal((1, 2, 3, 4, 26, 12, 14, 0x1234),
                (info.ver, info.sub_ver, info.minor_ver, info.build_part, info.yy, info.mm, info.dd, info.chksum));
            Assert.True(s.Manager.Get_Fw_Check_ID(Local, ref id, 0));
            Assert.Equal(0x5A, id);

            // Pairing pipe 3 and then pipe 1 leaves the stub's RecentPipe at 1, the last pipe set,
            // and GetRecentDevAddr must report it.
            s.Manager.Set_Pair_Mode(Local, true, false, 3, 0);
            s.Manager.Set_Pair_Mode(Local, true, false, 1, 0);
            Assert.True(s.Manager.GetRecentDevAddr(Local, ref pipe, 0));
            Assert.Equal(1, pipe);
        }

        [Theory]
        [InlineData(64)] // long frames
        [InlineData(33)] // short frames
        public void J7_FirmwareUpdate(byte reportSize)
        {
            using var s = new Session(reportSize);
            // 100 bytes of i*3 truncated to a byte, so the values wrap once i*3 passes 255.
            byte[] content = Enumerable.Range(0, 100).Select(i => (byte)(i * 3)).ToArray();
            var init = new OtaCmd_def.Ota_cmd_init_new_t
            {
                opcode = OtaCmd_def.Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW,
                fw_length = (uint)content.Length,
                ota_setting = OtaCmd_def.Ota_process_setting.OTA_MAIN_FW
            };
            // Reports longer than 41 bytes take the long chunk size, and the two cases (64 and 33)
            // send the same 100 bytes in different chunk counts.
            int chunk = reportSize > 41 ? OtaCmd_def.OTA_DATA_MAX_LEN_LONG : OtaCmd_def.OTA_DATA_MAX_LEN;

            // Opcode 0x44 first empties the stub's stored image, so the length check below counts
            // only this run's data.
            Assert.True(s.Manager.OTA_Write(Local, new byte[] { 0x44 }, false, 0));
            Assert.True(s.Manager.OTA_Write(Local, ByteStructTransformer.StructToBytes(init), false, 0));
            for (int offset = 0; offset < content.Length; offset += chunk)
            {
                Assert.True(s.Manager.OTA_Write(Local, content.Skip(offset).Take(chunk).ToArray(), true, 0));
            }
            byte[] read = null;
            // For opcode 0x23 the stub places the image length, as a little-endian u32, right
            // after the response code. The assertion expects read to begin with those four bytes.
            Assert.True(s.Manager.OTA_Read(Local, new byte[] { 0x23 }, false, ref read, 0));

            Assert.Equal((uint)content.Length, BitConverter.ToUInt32(read, 0));
            Assert.Equal(content, s.Dongle[0].OtaImage);
            // 0x99 is outside the stub's opcode set, so the stub replies with response code 3 and
            // the write is expected to fail.
            Assert.False(s.Manager.OTA_Write(Local, new byte[] { 0x99 }, false, 0));
        }

        [Fact]
        public void J8_FlashProfile()
        {
            using var s = new Session();
            byte[] local = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            byte[] peer = local.Reverse().ToArray();
            byte[] readLocal = new byte[16], readPeer = new byte[16];

            // Both targets use offset 0x100, but the stub keeps a profile store per target, so the
            // reversed peer data must not overwrite the local copy.
            Assert.True(s.Manager.Write_Flash_Profile(Local, 0x100, 16, local, 0));
            Assert.True(s.Manager.Write_Flash_Profile(Peer, 0x100, 16, peer, 0));
            Assert.True(s.Manager.Read_Flash_Profile(Local, 0x100, 16, ref readLocal, 0));
            Assert.True(s.Manager.Read_Flash_Profile(Peer, 0x100, 16, ref readPeer, 0));

            Assert.Equal(local, readLocal);
            Assert.Equal(peer, readPeer);
        }

        [Theory]
        [InlineData(Cmd_target_t.LOCAL_DEVICE)]
        [InlineData(Cmd_target_t.PEER_DEVICE_0)] // written in 8-byte chunks
        public void J9_ConnectionProfile(Cmd_target_t target)
        {
            using var s = new Session();
            // 40 bytes exceed the 16 the simulated dongle moves per connection-profile request.
            // The round trip passes only if the manager splits the transfer and reassembles the
            // reads, for both targets.
            byte[] data = Enumerable.Range(0, 40).Select(i => (byte)(0x80 + i)).ToArray();
            byte[] read = new byte[40];

            Assert.True(s.Manager.Write_Dev_Conn_Flash_Profile(target, 0x10, 40, data, 0));
            Assert.True(s.Manager.Read_Dev_Conn_Flash_Profile(target, 0x10, 40, ref read, 0));

            Assert.Equal(data, read);
        }

        [Fact]
        public void J10_ConnectionAddress()
        {
            using var s = new Session();
            s.Dongle.ConnAddr = new byte[] { 0xC1, 0xC2, 0xC3, 0xC4 };
            byte[] addr = new byte[4];

            Assert.True(s.Manager.Read_Dev_Flash_Conn_Addr(Local, ref addr, 0));

            Assert.Equal(s.Dongle.ConnAddr, addr);
        }

        [Fact]
        public void J11_DeviceAccessCode()
        {
            using var s = new Session();
            // Five bytes fill the stub's device setting block (type 0) exactly.
            byte[] code = { 0x8E, 0x89, 0xBE, 0xD6, 0x01 };
            byte[] read = new byte[5];

            Assert.True(s.Manager.Write_Dev_Flash_Setting(Local, code, 0));
            Assert.True(s.Manager.Read_Dev_Flash_Setting(Local, ref read, 0));

            Assert.Equal(code, read);
        }

        [Fact]
        public void J12_DongleAccessCodes()
        {
            using var s = new Session();
            var helper = new FlashSettingCmdHelper(s.Manager);
            byte[] p0 = { 1, 1, 1, 1, 1 }, p1 = { 2, 2, 2, 2, 2 }, newP1 = { 9, 8, 7, 6, 5 };
            // Two 5-byte codes plus four single bytes make 14 bytes, the size of the stub's dongle
            // setting block (type 1).
            Assert.True(s.Manager.Write_Dongle_Flash_Setting(Local, p0, p1, 0x22, 0x33, 0x44, 0x55));

            // The helper rewrites only pipe 1's code and pipe 4's byte; the full read below checks
            // that the other fields kept their values.
            Assert.True(helper.FlashSetting_write_dongle_p0_p1_access_code(1, newP1));
            Assert.True(helper.FlashSetting_write_dongle_p2_to_p5_access_code(4, 0xA4));
            byte[] code = new byte[5];
            byte code4 = 0;
            Assert.True(helper.FlashSetting_load_dongle_p0_p1_access_code(1, ref code));
            Assert.True(helper.FlashSetting_load_dongle_p2_to_p5_access_code(4, ref code4));
            Assert.Equal(newP1, code);
            Assert.Equal(0xA4, code4);

            byte[] r0 = new byte[5], r1 = new byte[5];
            byte r2 = 0, r3 = 0, r4 = 0, r5 = 0;
            Assert.True(s.Manager.Read_Dongle_Flash_Setting(Local, ref r0, ref r1, ref r2, ref r3, ref r4, ref r5));
            Assert.Equal(new[] { p0, newP1 }, new[] { r0, r1 });
            // Pipe 4 now holds 0xA4, while pipes 2, 3 and 5 keep 0x22, 0x33 and 0x55 from the
            // first write.
            Assert.Equal((0x22, 0x33, 0xA4, 0x55), (r2, r3, r4, r5));

            // The p0/p1 helper must reject pipe 2 and the p2-to-p5 helper must reject pipe 1, for
            // loads and writes alike.
            Assert.False(helper.FlashSetting_load_dongle_p0_p1_access_code(2, ref code));
            Assert.False(helper.FlashSetting_write_dongle_p0_p1_access_code(2, newP1));
            Assert.False(helper.FlashSetting_load_dongle_p2_to_p5_access_code(1, ref code4));
            Assert.False(helper.FlashSetting_write_dongle_p2_to_p5_access_code(1, 0));
        }

        [Fact]
        public void J13_CommonSettings()
        {
            using var s = new Session();
            // Twelve channels 18, 24 … 84 (i from 3 to 14, times 6). With four ushorts, a 2-byte
            // key and a language byte they add up to 23 bytes, the stub's common setting block
            // (type 2).
            byte[] channels = Enumerable.Range(3, 12).Select(i => (byte)(i * 6)).ToArray();
            byte[] key = { 0x4B, 0x59 };
            byte[] readChannels = new byte[12], readKey = new byte[2];
            ushort vid = 0, pid = 0, wakeup = 0, suspend = 0;
            byte language = 0;

            Assert.True(s.Manager.Write_Common_Flash_Setting(Local, channels, 0x248A, 0x8367, 300, 1500, key, 4, 0));
            Assert.True(s.Manager.Read_Common_Flash_Setting(Local, ref readChannels, ref vid, ref pid, ref wakeup,
                ref suspend, ref readKey, ref language, 0));

            Assert.Equal(new[] { channels, key }, new[] { readChannels, readKey });
            Assert.Equal((0x248A, 0x8367, 300, 1500, 4), (vid, pid, wakeup, suspend, language));
        }

        [Fact]
        public void J14_RemoteNotify()
        {
            using var s = new Session();

            Assert.True(s.Manager.Notify_Remote_Dev_Send(Peer, 0));
            Assert.True(s.Dongle[1].Notified);
            Assert.True(s.Manager.Notify_Remote_Dev_End(Peer, 0));
            Assert.False(s.Dongle[1].Notified);
        }

        [Fact]
        public void J15_RadioTest()
        {
            using var s = new Session();

            // Transmitter mode sets DtmMode 1 and stores the params; receiver mode then sets 2 and
            // replaces them; stop sets 0.
            Assert.True(s.Manager.DTM_Transmitter_Mode(Local, 0, 19, 37, 2, 1, 3, 0));
            Assert.Equal(1, s.Dongle[0].DtmMode);
            Assert.Equal(new byte[] { 1, 19, 37, 2, 1, 3 }, s.Dongle[0].DtmParams);
            Assert.True(s.Manager.DTM_Receiver_Mode(Local, 20, 1, 0));
            Assert.Equal(2, s.Dongle[0].DtmMode);
            Assert.Equal(new byte[] { 20, 1 }, s.Dongle[0].DtmParams);
            Assert.True(s.Manager.DTM_Stop(Local, 0));
            Assert.Equal(0, s.Dongle[0].DtmMode);

            // On a peer, stop is expected to fail, and slot 1 stays in receiver mode (2).
            s.Manager.DTM_Receiver_Mode(Peer, 20, 1, 0);
            Assert.False(s.Manager.DTM_Stop(Peer, 0));
            Assert.Equal(2, s.Dongle[1].DtmMode);
        }

        [Fact]
        public void J16_Pairing()
        {
            using var s = new Session();
            bool paired = false, failed = false;
            var mode = MiscCmd_def.Dongle_sc_pair_mode_t.DONGLE_PAIR_MODE_NONE;
            byte count = 0;
            var scMode = new MiscCmd_def.Rsp_cmd_get_sc_pair_mode_t();

            // Pairing pipe 2 with an app passkey sets the stub's PairMode to 2, zeroes the pipe's
            // passkey count and makes 2 the recent pipe. The passkey call names no pipe, so the
            // stub counts it against that recent pipe, giving a count of 1.
            Assert.True(s.Manager.Set_Pair_Mode(Local, true, true, 2, 0));
            Assert.True(s.Manager.Set_sc_pair_passkey(123456, 0));
            Assert.True(s.Manager.Get_Pair_st(Local, 2, ref paired, ref mode, ref failed, ref count, 0));
            Assert.Equal((true, MiscCmd_def.Dongle_sc_pair_mode_t.DONGLE_PAIR_MODE_PASSKEY, (byte)1), (paired, mode, count));
            Assert.True(s.Manager.Get_sc_pair_mode(2, ref scMode, 0));
            // The stub returns the stored passkey 123456 as a little-endian u32 after the mode and
            // peer-type bytes.
            Assert.Equal((MiscCmd_def.Dongle_sc_pair_mode_t.DONGLE_PAIR_MODE_PASSKEY, 123456u), (scMode.dongle_sc_pair_mode, scMode.passkey));

            Assert.True(s.Manager.Clear_Pair_Pipe(Local, 2, 0));
            Assert.True(s.Manager.Get_Pair_st(Local, 2, ref paired, ref mode, ref failed, ref count, 0));
            Assert.False(paired);
        }

        [Fact]
        public void J17_GpioAndAdc()
        {
            using var s = new Session();
            // The stub sends both ADC values back to back as little-endian u32s, and they must
            // land in the matching fields.
            s.Dongle.GpadcValue = 2100;
            s.Dongle.FullBatGpadcValue = 3300;
            var adc = new MiscCmd_def.Rsp_get_gpadc_param_t();

            Assert.True(s.Manager.Gpo_operation(Local, 7, true, 0));
            Assert.True(s.Dongle[0].Gpo[7]);
            Assert.True(s.Manager.Gpo_operation(Local, 7, false, 0));
            Assert.False(s.Dongle[0].Gpo[7]);
            Assert.True(s.Manager.Get_gpadc(Local, ref adc, 0));
            Assert.Equal((2100u, 3300u), (adc.gpadc_value, adc.full_bat_gpadc_value));
        }

        [Fact]
        public void J18_KeyboardInfo()
        {
            using var s = new Session();
            var info = new MiscCmd_def.Rsp_cmd_get_kb_info_t();

            // The 2-byte key and the language byte fill the stub's 3-byte keyboard record, which
            // the get returns unchanged.
            Assert.True(s.Manager.Set_kb_info(Local, new byte[] { 0x12, 0x34 }, 5, 0));
            Assert.True(s.Manager.Get_kb_info(Local, ref info, 0));

            Assert.Equal(new byte[] { 0x12, 0x34 }, info.keyboard_paring_key);
            Assert.Equal(5, info.kb_language);
        }

        [Fact]
        public void J19_BootModeAndReset()
        {
            using var s = new Session();
            byte[] reg = new byte[2], profile = new byte[2];

            // Set_boot_mode names no target, and the flag is expected on local slot 0.
            Assert.True(s.Manager.Set_boot_mode(0));
            Assert.True(s.Dongle[0].BootMode);

            s.Manager.WriteReg(Local, Bank, 0x10, 2, new byte[] { 0xAA, 0xBB }, 0);
            s.Manager.Write_Flash_Profile(Local, 0, 2, new byte[] { 0xCC, 0xDD }, 0);
            // The stub's reset clears registers and AMB memory but keeps flash profiles. The
            // register reads as zeros, because unwritten addresses read as 0, while the profile
            // keeps 0xCC, 0xDD.
            Assert.True(s.Manager.Set_sys_reset(Local, 0));
            s.Manager.ReadReg(Local, Bank, 0x10, 2, ref reg, 0);
            s.Manager.Read_Flash_Profile(Local, 0, 2, ref profile, 0);
            Assert.Equal(new byte[2], reg);
            Assert.Equal(new byte[] { 0xCC, 0xDD }, profile);

            s.Manager.WriteReg(Local, Bank, 0x10, 2, new byte[] { 0xAA, 0xBB }, 0);
            s.Manager.WriteReg(Peer, Bank, 0x10, 2, new byte[] { 0x11, 0x22 }, 0);
            // Resetting the peer clears only slot 1's registers; the local values written again
            // above survive.
            Assert.True(s.Manager.Set_sys_reset(Peer, 0));
            byte[] peerReg = new byte[2];
            s.Manager.ReadReg(Local, Bank, 0x10, 2, ref reg, 0);
            s.Manager.ReadReg(Peer, Bank, 0x10, 2, ref peerReg, 0);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, reg);
            Assert.Equal(new byte[2], peerReg);
        }
    }
}
