/*
 * Reads and writes two flash profile areas on a target, the general profile and the
 * device-connection profile, through BasicCmd's send templates. A read serializes an offset/length
 * request, and the caller's ref response struct is filled from the reply. A write serializes
 * offset, length and a fixed-size data buffer, and reports only success as a bool. Both pairs use
 * the same request structs and differ only in the USB command code they send. All of them go
 * through the vendor command manager held by the instance.
 */
using System;
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.FlashProfileCmd_def;

namespace CmdToolSet.ToolSet.Cmd
{
    public class FlashProfileCmd
    {
        private readonly VendorCmdManagerImp m_vendorcmdManager_imp;

        public FlashProfileCmd(VendorCmdManagerImp vendorcmdManager_imp)
        {
            m_vendorcmdManager_imp = vendorcmdManager_imp;
        }

        /// <summary>
        /// offset and len are sent exactly as given; the template fills rsp by ref, and the bool
        /// reports whether the exchange succeeded.
        /// </summary>
        public bool Read_flash_profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len,
            ref FlashProfileCmd_def.Flash_profile_read_rsp_param_t rsp, uint transfer_type)
        {
            return BasicCmd.SendCmd_Template(
                FillBufFunc: () =>
                {
                    var w = new FlashProfileCmd_def.Flash_profile_read_param_t
                    {
                        offset = offset,
                        len = len
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_PROFILE_READ,
                rsp: ref rsp,
                transferType: transfer_type
            );
        }

        public bool Write_flash_profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len, byte[] data_buf,
            uint transfer_type)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // buf is always allocated at FLASH_PROFILE_MAX_SZ bytes whatever len is, so
                    // the serialized request has one fixed size; bytes past the end of data_buf
                    // stay zero, for example a 10-byte data_buf leaves index 10 onward zeroed.
                    var w = new FlashProfileCmd_def.Flash_profile_write_param_t
                    {
                        offset = offset,
                        len = len,
                        buf = new byte[FLASH_PROFILE_MAX_SZ]
                    };
                    // CopyTo throws if data_buf is null or longer than FLASH_PROFILE_MAX_SZ;
                    // because this runs inside the callback, the exception appears when the
                    // template invokes FillBufFunc, not when the method is entered.
                    data_buf.CopyTo(w.buf, 0);
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_PROFILE_WRITE,
                transferType: transfer_type
            );
        }

        /// <summary>
        /// Same request layout as Read_flash_profile; only USB_CMD_FLASH_DEV_CONN_PROFILE_READ
        /// tells the target to read the device-connection area.
        /// </summary>
        public bool Read_flash_dev_conn_profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len,
            ref FlashProfileCmd_def.Flash_profile_read_rsp_param_t rsp, uint transfer_type)
        {
            return BasicCmd.SendCmd_Template(
                FillBufFunc: () =>
                {
                    var w = new FlashProfileCmd_def.Flash_profile_read_param_t
                    {
                        offset = offset,
                        len = len
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_DEV_CONN_PROFILE_READ,
                rsp: ref rsp,
                transferType: transfer_type
            );
        }

        public bool Write_flash_dev_conn_profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len, byte[] data_buf,
            uint transfer_type)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // Mirrors Write_flash_profile, including the fixed-size, zero-padded buffer
                    // and the same CopyTo limits, but is sent with the device-connection profile
                    // write code.
                    var w = new FlashProfileCmd_def.Flash_profile_write_param_t
                    {
                        offset = offset,
                        len = len,
                        buf = new byte[FLASH_PROFILE_MAX_SZ]
                    };
                    data_buf.CopyTo(w.buf, 0);
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_FLASH_DEV_CONN_PROFILE_WRITE,
                transferType: transfer_type
            );
        }
    }
}
