/*
 * Groups assorted single-purpose commands for a target: release and firmware check ID queries, a
 * recent pipe query, remote-command notifications, pairing control, GPIO output, ADC reading,
 * keyboard info, boot mode and system reset. Each method sends a small serialized struct, or no
 * payload, and returns success. The ones that also read a reply use BasicCmd.SendCmd_Template and
 * fill a caller's ref response; the rest use BasicCmd.SendCmd_No_rsp_Template. Most take the
 * target from the caller, but Get_sc_pair_mode, Set_sc_pair_passkey and Set_boot_mode always
 * address LOCAL_DEVICE. All calls share the vendor command manager supplied at construction.
 */
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.MiscCmd_def;
using System;

namespace CmdToolSet.ToolSet.Cmd
{
    public class MiscCmd
    {
        /// <summary>
        /// Held from construction and passed to every template call; the class keeps no other
        /// state, so calls do not depend on one another.
        /// </summary>
        private readonly VendorCmdManagerImp _vendorCmdManagerImp;

        public MiscCmd(VendorCmdManagerImp vendorCmdManagerImp)
        {
            _vendorCmdManagerImp = vendorCmdManagerImp;
        }

        /// <summary>
        /// Sends no payload; the release information comes back entirely through rsp.
        /// </summary>
        public bool Get_release_info(BasicCmd_def.Cmd_target_t target, ref Rsp_get_release_info_param_t rsp,
            uint transferType)
        {
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_RELEASE_INFO,
                rsp: ref rsp,
                transferType: transferType);
        }

        /// <summary>
        /// Here the response type is a single byte rather than a struct, filled by ref from the
        /// USB_CMD_GET_FW_RECENT_PIPE reply.
        /// </summary>
        public bool Get_Recent_Dev_Addr(BasicCmd_def.Cmd_target_t target, ref byte rsp, uint transferType)
        {
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_FW_RECENT_PIPE,
                rsp: ref rsp,
                transferType: transferType);
        }

        public bool Notify_remote_dev_cmd_send(BasicCmd_def.Cmd_target_t target, uint transferType)
        {
            // Carries no payload, so only the command code distinguishes it from
            // Notify_remote_dev_cmd_end below.
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_NOTIFY_REMOTE_DEV_CMD_SEND,
                transferType: transferType);
        }

        public bool Notify_remote_dev_cmd_end(BasicCmd_def.Cmd_target_t target, uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_NOTIFY_REMOTE_DEV_CMD_END,
                transferType: transferType);
        }

        public bool Clear_pair_pipe(BasicCmd_def.Cmd_target_t target, byte clrPipe, uint transferType)
        {
            // The pipe byte is wrapped in Cmd_clr_pair_pipe_data_t, so the payload layout comes
            // from that struct rather than a raw byte.
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    var w = new Cmd_clr_pair_pipe_data_t
                    {
                        pipe = clrPipe
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_CLR_PAIR_PIPE,
                transferType: transferType);
        }

        public bool Set_pair_mode(BasicCmd_def.Cmd_target_t target, bool enPair, byte pairPipe, bool is_app_genkey,
            uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // Convert.ToByte maps true to 1 and false to 0; for example, enPair true with
                    // is_app_genkey false sends en_pair 1 and en_app_gen_passkey 0.
                    var w = new Cmd_set_pair_mode_t
                    {
                        pipe = pairPipe,
                        en_pair = Convert.ToByte(enPair),
                        en_app_gen_passkey = Convert.ToByte(is_app_genkey)
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_SET_PAIR_MODE,
                transferType: transferType);
        }

        public bool Get_pair_st(BasicCmd_def.Cmd_target_t target, byte pairPipe, ref Rsp_cmd_chk_pair_st_t rsp,
            uint transferType)
        {
            // The pipe goes out in the request, and the pairing state reported for that pipe is
            // returned in rsp.
            return BasicCmd.SendCmd_Template(
                FillBufFunc: () =>
                {
                    var w = new Cmd_chk_pair_st_t
                    {
                        pipe = pairPipe
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_CHK_PAIR_ST,
                rsp: ref rsp,
                transferType: transferType);
        }
        
        public bool Get_sc_pair_mode(byte pairPipe, ref Rsp_cmd_get_sc_pair_mode_t rsp,
            uint transferType)
        {
            // There is no target parameter; as with Set_sc_pair_passkey, the request is always
            // sent to LOCAL_DEVICE.
            return BasicCmd.SendCmd_Template(
                FillBufFunc: () =>
                {
                    var w = new Cmd_get_sc_pair_mode_t
                    {
                        pipe = pairPipe
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: Cmd_target_t.LOCAL_DEVICE,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_SC_PAIR_MODE,
                rsp: ref rsp,
                transferType: transferType);
        }
        
        /// <summary>
        /// The target is fixed to LOCAL_DEVICE, not a caller-chosen value.
        /// </summary>
        public bool Set_sc_pair_passkey(uint passkey,uint transferType)
        {
            // The full 32-bit passkey is stored in Cmd_set_pair_passkey_t without any range check,
            // so the value reaches the struct unchanged.
            return  BasicCmd.SendCmd_No_rsp_Template(
            FillBufFunc: () =>
            {
                var w = new Cmd_set_pair_passkey_t
                {
                    passkey = passkey
                };
                return ByteStructTransformer.StructToBytes(w);
            },
            vendorCmdManagerImp: _vendorCmdManagerImp,
            target: Cmd_target_t.LOCAL_DEVICE,
            usbCmdCode: Usb_cmd_code_t.USB_CMD_SET_SC_PAIR_PASSKEY,
            transferType: transferType);
        }
        
        public bool Get_Fw_check_id(BasicCmd_def.Cmd_target_t target, ref Rsp_cmd_get_fw_chk_id_t rsp, uint transferType)
        {
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_FW_CHK_ID,
                rsp: ref rsp,
                transferType: transferType);
        }

        public bool Gpo_operation(BasicCmd_def.Cmd_target_t target, uint padNum, bool gpoHigh, uint transferType)
        {
            // padNum selects the pad and gpoHigh the output level; the bool is put in the struct
            // as is, and ByteStructTransformer decides how it is represented in bytes.
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    var w = new Cmd_gpo_operation_t
                    {
                        pad_num = padNum,
                        gpo_high = gpoHigh
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GPO_OPERATION,
                transferType: transferType);
        }

        public bool Get_gpadc(BasicCmd_def.Cmd_target_t target, ref Rsp_get_gpadc_param_t rsp, uint transferType)
        {
            // The request has no payload; the ADC result arrives in rsp.
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_GPADC,
                rsp: ref rsp,
                transferType: transferType);
        }

        public bool Get_kb_info(BasicCmd_def.Cmd_target_t target, ref Rsp_cmd_get_kb_info_t rsp, uint transferType)
        {
            // Sends no payload and returns the keyboard info in rsp.
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_GET_KB_INFO,
                rsp: ref rsp,
                transferType: transferType);
        }

        public bool Set_kb_info(BasicCmd_def.Cmd_target_t target, byte[] kbPairKey, byte kbLanguage, uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // keyboard_paring_key is always 2 bytes: a shorter kbPairKey leaves the tail
                    // zero, a longer one makes CopyTo throw ArgumentException when the callback
                    // runs, and a null one throws NullReferenceException.
                    var w = new Cmd_set_kb_info_t
                    {
                        keyboard_paring_key = new byte[2],
                        kb_language = kbLanguage
                    };
                    kbPairKey.CopyTo(w.keyboard_paring_key, 0);
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_SET_KB_INFO,
                transferType: transferType);
        }

        /// <summary>
        /// The target is fixed to LOCAL_DEVICE, and no payload is sent.
        /// </summary>
        public bool Set_boot_mode(uint transfer_type)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: Cmd_target_t.LOCAL_DEVICE,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_SET_BOOT_MODE,
                transferType: transfer_type);
        }

        /// <summary>
        /// Resets the given target, the dongle itself or a peer.
        /// </summary>
        public bool Set_sys_reset(BasicCmd_def.Cmd_target_t target, uint transfer_type)
        {
            // Uses the no-response template with a null FillBufFunc, so no reply body is read
            // back, and the bool reflects only the template's result.
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_SET_SYS_RESET,
                transferType: transfer_type);
        }
    }
}
