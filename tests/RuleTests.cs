/*
 * Checks the rules under every command. BasicCmd.Paser_rsp_buf should accept a reply only for its
 * own command. VendorCmdManager register calls should return false when the dongle is gone or the
 * data is too long. A model info reply should decode through ByteStructTransformer, and
 * VendorCmdImpThread should still work after a restart. Each test that uses the manager builds a
 * Session, which plugs a simulated dongle and opens it, and disposes the Session when done.
 */
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Cmd;
using CmdToolSet.ToolSet.Def;
using Xunit;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;

namespace CmdToolSet.Tests
{
    /// <summary>
    /// The rules that every job rests on: how a reply is accepted and decoded, what a failed
    /// transfer gives, and the command thread that carries each command.
    /// </summary>
    public class RuleTests
    {
        private const Read_Write_Cmd_Def.Cmd_reg_bank_type_t Bank = Read_Write_Cmd_Def.Cmd_reg_bank_type_t.USB_BANK;

        [Fact]
        public void Paser_rsp_buf_accepts_only_the_reply_of_its_command()
        {
            // [0] code, [1] status, [2] param length, [3] sn, [4..] params
            byte[] Reply(byte code, byte status, byte sn) => new byte[] { code, status, 2, sn, 0xAB, 0xCD, 0, 0 };
            byte[] param = new byte[8];
            byte len = 0;

            // The sequence number 6 differs from the expected 5, so the reply is rejected.
            Assert.False(BasicCmd.Paser_rsp_buf(Usb_cmd_code_t.USB_CMD_READ_REG, 5, Reply(0x01, 0, 6), ref param, ref len));
            Assert.False(BasicCmd.Paser_rsp_buf(Usb_cmd_code_t.USB_CMD_READ_REG, 5, Reply(0x03, 0, 5), ref param, ref len));
            // A nonzero status byte fails the reply even when the code and sequence number match.
            Assert.False(BasicCmd.Paser_rsp_buf(Usb_cmd_code_t.USB_CMD_READ_REG, 5, Reply(0x01, 1, 5), ref param, ref len));
            Assert.True(BasicCmd.Paser_rsp_buf(Usb_cmd_code_t.USB_CMD_READ_REG, 5, Reply(0x01, 0, 5), ref param, ref len));
            // On success, len takes byte [2] and the params are copied from byte [4] on.
            Assert.Equal((2, (byte)0xAB, (byte)0xCD), (len, param[0], param[1]));
        }

        [Fact]
        public void A_command_after_the_dongle_is_unplugged_gives_false()
        {
            using var s = new Session();
            byte[] data = new byte[1];
            // The manager still holds the device it opened, but the device is now gone.
            s.Dongle.Unplug();

            Assert.False(s.Manager.ReadReg(Cmd_target_t.LOCAL_DEVICE, Bank, 0, 1, ref data, 0));
            Assert.False(s.Manager.WriteReg(Cmd_target_t.LOCAL_DEVICE, Bank, 0, 1, data, 0));
        }

        [Fact]
        public void Data_longer_than_its_command_buffer_gives_false_and_sends_nothing()
        {
            using var s = new Session();
            byte[] read = new byte[5];

            Assert.False(s.Manager.WriteReg(Cmd_target_t.LOCAL_DEVICE, Bank, 0, 6, new byte[] { 1, 2, 3, 4, 5, 6 }, 0));
            // Reading five zero bytes back shows the rejected write changed nothing in the
            // register.
            Assert.True(s.Manager.ReadReg(Cmd_target_t.LOCAL_DEVICE, Bank, 0, 5, ref read, 0));
            Assert.Equal(new byte[5], read);
        }

        [Fact]
        public void A_model_info_reply_decodes_its_five_version_bytes()
        {
            byte[] reply = new byte[21];
            // Per the asserts, ver spans offsets 14 to 18, and chksum is little-endian, so bytes
            // 0x34 and 0x12 give 0x1234.
            reply[14] = 1; reply[18] = 5; reply[19] = 0x34; reply[20] = 0x12;

            var info = (MiscCmd_def.Get_model_info_param_t)ByteStructTransformer.BytesToStruct(reply, typeof(MiscCmd_def.Get_model_info_param_t));

            Assert.Equal(new byte[] { 1, 0, 0, 0, 5 }, info.ver);
            Assert.Equal(0x1234, info.chksum);
        }

        [Fact]
        public void The_command_thread_after_a_restart_answers_with_its_own_result()
        {
            var thread = new VendorCmdImpThread();
            thread.StartThread();
            thread.StopThread();
            // Stopping and starting again checks that the restarted worker still runs commands.
            thread.StartThread();
            var param = new VendorCmdImpThread.FuncWorkerParam();

            // The 50 ms delay makes ProcessFunc wait for the worker before it reads back Result.
            thread.ProcessFunc((byte t, byte c, byte[] w, byte ws, uint r) => { System.Threading.Thread.Sleep(50); return true; }, ref param);
            thread.StopThread();

            Assert.True(param.Result);
        }
    }
}
