/*
 * Reads and writes the 2.4G protocol flash settings of a target in three groups (device, dongle
 * and common), and also reads the stored dongle pairing address. All three setting reads send
 * USB_CMD_FLASH_SETTING_READ with a one-byte payload that selects the group, and each fills a
 * group-specific response struct by ref. All three writes send USB_CMD_FLASH_SETTING_WRITE with a
 * struct whose flash_protocol_setting_type field names the group, alongside that group's setting
 * fields. Every call goes through BasicCmd's templates with the vendor command manager stored at
 * construction.
 */
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.FlashSettingCmd_def;
using System;

namespace CmdToolSet.ToolSet.Cmd
{
    internal class FlashSettingCmd
    {
        private readonly VendorCmdManagerImp _vendorCmdManagerImp;

        public FlashSettingCmd(VendorCmdManagerImp vendorCmdManagerImp)
        {
            _vendorCmdManagerImp = vendorCmdManagerImp;
        }

        /// <summary>
        /// Passes a null FillBufFunc, so no request payload is built here, and the pairing record
        /// comes back only through rsp.
        /// </summary>
        public bool Read_dev_conn_addr(BasicCmd_def.Cmd_target_t target, ref Rsp_2_4g_device_flash_conn_addr_t rsp,
            uint transfer_type)
        {
            /* 获取dongle配对记录的蓝牙地址和nac地址 */
            /*
             * 发送完后再发一次USB_CMD_FLASH_DEV_CONN_ADDR_READ来获取dongle配对记录, 
             * 要在发送USB_CMD_FLASH_SETTING_READ与接收发送USB_CMD_FLASH_SETTING_READ的输入报文之间，调用此API来获取dongle配对记录
             */
            return BasicCmd.SendCmd_Template(
                FillBufFunc: null,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_DEV_CONN_ADDR_READ,
                rsp: ref rsp,
                transferType: transfer_type);
        }
        public bool  Read_dev_flash_setting(BasicCmd_def.Cmd_target_t target, ref Rsp_2_4g_protocol_dev_flash_setting_read_cmd_param_t rsp, uint transferType)
        {
            // The payload is the selector enum value cast to one byte; each Read_*_flash_setting
            // pairs one selector with one response struct type, so adding or changing a group
            // means changing both together.
            byte[] FillBufFunc()
            {
                var w = _2_4g_flash_protocol_setting_type_t._2_4G_MOUSE_PROTOCOL_FLASH_SETTING;
                return new byte[1] {(byte) w};
            }
            /* 获取鼠标配对时freemouse协议的配置 */
            return BasicCmd.SendCmd_Template(
                FillBufFunc: FillBufFunc,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_READ,
                rsp: ref rsp,
                transferType: transferType);
        }
        public bool Read_dongle_flash_setting(BasicCmd_def.Cmd_target_t target, ref Rsp_2_4g_protocol_dongle_flash_setting_read_cmd_param_t rsp, uint transferType)
        {
            // Differs from Read_dev_flash_setting only in the selector,
            // DONGLE_PROTOCOL_FLASH_SETTING, and in the response struct type.
            byte[] FillBufFunc()
            {
                var w = _2_4g_flash_protocol_setting_type_t.DONGLE_PROTOCOL_FLASH_SETTING;
                return new byte[1] {(byte) w};
            }
            /* 获取studio配对时dongle端freemouse协议的配置 */
            return BasicCmd.SendCmd_Template(
                FillBufFunc: FillBufFunc,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_READ,
                rsp: ref rsp,
                transferType: transferType);
        }

        public bool Read_common_flash_setting(BasicCmd_def.Cmd_target_t target,
            ref Rsp_2_4g_protocol_common_flash_setting_read_cmd_param_t rsp, uint transferType)
        {
            // Selects COMMON_PROTOCOL_FLASH_SETTING, the same group that
            // Write_common_flash_setting tags with channel, USB and keyboard fields.
            byte[] FillBufFunc()
            {
                var w = _2_4g_flash_protocol_setting_type_t.COMMON_PROTOCOL_FLASH_SETTING;
                return new byte[1] {(byte) w};
            }
            return BasicCmd.SendCmd_Template(
                FillBufFunc: FillBufFunc,
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_READ,
                rsp: ref rsp,
                transferType: transferType);
        }
        
        public bool Write_dev_flash_setting(BasicCmd_def.Cmd_target_t target, byte[] deviceAccessCode,uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // The type field uses the same _2_4G_MOUSE_PROTOCOL_FLASH_SETTING selector as
                    // Read_dev_flash_setting, so a write followed by that read addresses the same
                    // group.
                    var w = new _2_4g_protocol_dev_flash_setting_write_cmd_param_t
                    {
                        flash_protocol_setting_type = _2_4g_flash_protocol_setting_type_t._2_4G_MOUSE_PROTOCOL_FLASH_SETTING,
                        dev_flash_protocol_setting =
                            new _2_4g_device_flash_protocol_setting_t {device_acc_code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ]}
                    };
                    // Copies exactly FLASH_SETTING_ACCESS_CODE_MAX_SZ bytes, the destination's
                    // length: a longer deviceAccessCode is cut to that size, and a shorter one
                    // makes Array.Copy throw ArgumentException when the callback runs.
                    Array.Copy(deviceAccessCode, w.dev_flash_protocol_setting.device_acc_code,
                        w.dev_flash_protocol_setting.device_acc_code.Length);
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_WRITE,
                transferType: transferType
            );
        }

        public bool Write_dongle_flash_setting(BasicCmd_def.Cmd_target_t target, byte[] p0AccessCode,
            byte[] p1AccessCode, byte p2AccessCode, byte p3AccessCode, byte p4AccessCode, byte p5AccessCode,
            uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template
            (
                FillBufFunc: () =>
                {
                    // The p0 and p1 arrays take the caller's lengths, so the Array.Copy calls
                    // below always copy every input byte and cannot overrun, while a null input
                    // throws at .Length; p2 to p5 are single bytes assigned directly.
                    var w = new _2_4g_protocol_dongle_flash_setting_write_cmd_param_t
                    {
                        flash_protocol_setting_type =
                            _2_4g_flash_protocol_setting_type_t.DONGLE_PROTOCOL_FLASH_SETTING,
                        dongle_flash_protocol_setting = new _2_4g_dongle_flash_protocol_setting_t
                        {
                            nac_dongle_p0_acc_code = new byte[p0AccessCode.Length],
                            nac_dongle_p1_acc_code = new byte[p1AccessCode.Length]
                        }
                    };
                    Array.Copy(p0AccessCode, w.dongle_flash_protocol_setting.nac_dongle_p0_acc_code,
                        w.dongle_flash_protocol_setting.nac_dongle_p0_acc_code.Length);
                    Array.Copy(p1AccessCode, w.dongle_flash_protocol_setting.nac_dongle_p1_acc_code,
                        w.dongle_flash_protocol_setting.nac_dongle_p1_acc_code.Length);
                    w.dongle_flash_protocol_setting.nac_dongle_p2_acc_code = p2AccessCode;
                    w.dongle_flash_protocol_setting.nac_dongle_p3_acc_code = p3AccessCode;
                    w.dongle_flash_protocol_setting.nac_dongle_p4_acc_code = p4AccessCode;
                    w.dongle_flash_protocol_setting.nac_dongle_p5_acc_code = p5AccessCode;
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_WRITE,
                transferType: transferType);
        }

        public bool Write_common_flash_setting(BasicCmd_def.Cmd_target_t target, byte[] channel, ushort vid, ushort pid,
            ushort wakeupTime, ushort suspendTime, byte[] keyboardPairKey, byte keyboardLanguage, uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template
            (
                FillBufFunc: () =>
                {
                    // kb_setting is created inside the initializer so that its key and language
                    // fields can be assigned further down; channel and usb_setting are filled
                    // after construction.
                    var w = new _2_4g_protocol_common_flash_setting_write_cmd_param_t
                    {
                        common_flash_protocol_setting = new _2_4g_common_flash_protocol_setting_t
                            {kb_setting = new _Kb_related_setting_t()},
                        flash_protocol_setting_type = _2_4g_flash_protocol_setting_type_t.COMMON_PROTOCOL_FLASH_SETTING
                    };
                    // channel is sized to the caller's array, so the copy below takes every byte
                    // given, whatever the length.
                    w.common_flash_protocol_setting.channel = new byte[channel.Length];
                    Array.Copy(channel, w.common_flash_protocol_setting.channel,
                        w.common_flash_protocol_setting.channel.Length);
                    // The four USB values pass through unchanged as ushorts; wakeupTime and
                    // suspendTime are neither scaled nor range-checked here.
                    w.common_flash_protocol_setting.usb_setting = new _Usb_related_setting_t
                    {
                        vid = vid,
                        pid = pid,
                        wakeup_time = wakeupTime,
                        suspend_time = suspendTime
                    };

                    // Unlike Set_kb_info in MiscCmd, which always uses a 2-byte key, this key is
                    // sized to keyboardPairKey, and the copy length is the input's length, so
                    // every byte given is sent.
                    w.common_flash_protocol_setting.kb_setting.keyboard_paring_key = new byte[keyboardPairKey.Length];
                    Array.Copy(keyboardPairKey, w.common_flash_protocol_setting.kb_setting.keyboard_paring_key,
                        keyboardPairKey.Length);
                    w.common_flash_protocol_setting.kb_setting.keybaord_language_setting = keyboardLanguage;

                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: _vendorCmdManagerImp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_SETTING_WRITE,
                transferType: transferType);
        }
    }
}
