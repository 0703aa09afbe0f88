/*
 * Puts one vendor-command implementation, obtained from a factory in the constructor, behind a
 * single public API. The API groups HID open and close, register and memory access, OTA, flash
 * profile and setting access, DTM radio tests, and dongle pairing control. Each public method
 * passes its arguments to the implementation or to one of six command helpers built around that
 * same instance, and mostly returns the boolean result unchanged. Read methods allocate a response
 * object and copy fields or a prefix of its buffer into the caller's arrays or ref parameters only
 * when the helper reports success. For any target other than LOCAL_DEVICE, the flash profile
 * methods first send a remote-command notification and pause 100 ms.
 */
using System;
using CmdToolSet.ToolSet.Cmd;
using CmdToolSet.ToolSet.Def;

namespace CmdToolSet.ToolSet
{
    public class VendorCmdManager
    {
        /// <summary>
        /// Kept only so that Close can release what the factory holds.
        /// </summary>
        private readonly VendorCmdFactory _factory;
        /// <summary>
        /// All six helpers below receive this same instance in their constructors.
        /// </summary>
        private readonly ToolSet.VendorCmdManagerImp _vendorCmdMgrImp;

        private readonly CmdToolSet.ToolSet.Cmd.ReadWriteReg_Cmd _readWriteCmd;
        private readonly CmdToolSet.ToolSet.Cmd.MiscCmd _miscCmd;
        private readonly CmdToolSet.ToolSet.Cmd.OtaCmd _otaCmd;
        private readonly CmdToolSet.ToolSet.Cmd.FlashProfileCmd _flashProfileCmd;
        private readonly CmdToolSet.ToolSet.Cmd.FlashSettingCmd _flashSettingCmd;
        private readonly CmdToolSet.ToolSet.Cmd.DtmCmd _dtmCmd;
        
        public VendorCmdManager()
        {
            // The order matters: the factory must exist before the implementation is requested,
            // and the implementation must exist before any helper is built, because each helper
            // takes it as a constructor argument.
            _factory = new VendorCmdFactory();
            _vendorCmdMgrImp = _factory.GetVendorCmdManager_Imp();
            _readWriteCmd = new ReadWriteReg_Cmd(_vendorCmdMgrImp);
            _miscCmd = new MiscCmd(_vendorCmdMgrImp);
            _otaCmd = new OtaCmd(_vendorCmdMgrImp);
            _flashProfileCmd = new FlashProfileCmd(_vendorCmdMgrImp);
            _dtmCmd = new DtmCmd(_vendorCmdMgrImp);
            _flashSettingCmd = new FlashSettingCmd(_vendorCmdMgrImp);
        }

        #region Misc APIs

        /// <summary>
        /// Open HID device for HID report IO
        /// </summary>
        /// <param name="vid">target vendor ID</param>
        /// <param name="pid">target product ID</param>
        /// <param name="usagePageIn">target input report page</param>
        /// <param name="usageIn">target input usage</param>
        /// <param name="usagePageOut">target output report page</param>
        /// <param name="usageOut">target output usage</param>
        /// <param name="usagePageFeature">target feature report page</param>
        /// <param name="usageFeature">target feature usage</param>
        /// <param name="retryCnt">retry count</param>
        /// <returns> true:success;false:failed</returns>
        public bool OpenHid(uint vid, uint pid, UInt16 usagePageIn, UInt16 usageIn,
            UInt16 usagePageOut, UInt16 usageOut, UInt16 usagePageFeature, UInt16 usageFeature,
            uint retryCnt)
        {
            // This overload selects the device by usage page and usage for each report kind, while
            // the other overload selects it by report ID. Both return the implementation's result
            // as is.
            return _vendorCmdMgrImp.OpenHid(vid, pid, 
                usagePageIn, usageIn, 
                usagePageOut,usageOut, usagePageFeature, 
                usageFeature, retryCnt);
        }

        /// <summary>
        /// Open HID device for HID report IO
        /// </summary>
        /// <param name="vid">target vendor ID</param>
        /// <param name="pid">target product ID</param>
        /// <param name="inputReportId">target input report ID</param>
        /// <param name="outputReportId">target output report ID</param>
        /// <param name="featureReportId">target feature report ID</param>
        /// <param name="retryCnt">retry count</param>
        /// <returns> true:success;false:failed</returns>
        public bool OpenHid(uint vid, uint pid, byte inputReportId, byte outputReportId,
            byte featureReportId, uint retryCnt)
        {
            return _vendorCmdMgrImp.OpenHid(vid, pid,inputReportId, outputReportId, featureReportId, retryCnt);
        }

        /// <summary>
        /// Close HID device
        /// </summary>
        public void CloseHid()
        {
            _vendorCmdMgrImp.CloseHid();
        }

        public byte GetVendorCmdDataMaxLength()
        {
            // Returns 0 instead of throwing when the factory supplied no implementation, unlike
            // OpenHid and the other direct calls on the implementation in this class.
            return _vendorCmdMgrImp?.GetVendorCmdDataMaxLength() ?? 0;
        }
        
        public void SetAddUSB_CB(System.Management.EventArrivedEventHandler usbInsertHandler)
        {
            // The handler is only stored by the implementation; when it fires is decided there.
            _vendorCmdMgrImp.SetAddUSB_CB(usbInsertHandler);
        }

        public void SetRemoveUSB_CB(System.Management.EventArrivedEventHandler usbRemovedHandler)
        {
            _vendorCmdMgrImp.SetRemoveUSB_CB(usbRemovedHandler);
        }

        #endregion

        #region Read/Write commamd APIs

        public bool ReadReg(BasicCmd_def.Cmd_target_t target,
            Read_Write_Cmd_Def.Cmd_reg_bank_type_t readBank, byte readAdd,
            byte readLen, ref byte[] data, uint transferType)
        {
            // A fresh response object is made per call, and the helper fills it through the ref
            // argument.
            var rsp = new Read_Write_Cmd_Def.Rsp_read_reg_param_t();
            bool ret = _readWriteCmd.Read_reg(target, readBank, readAdd, readLen, ref rsp, transferType);
            if (ret)
            {
                // Only readLen bytes are copied, so data must already be at least that long or
                // Array.Copy throws. On failure data is left untouched. The ref is never
                // reassigned, so the caller's own array is what gets filled.
                Array.Copy(rsp.buf, data, readLen);
            }

            return ret;
        }

        public bool ReadAmb(BasicCmd_def.Cmd_target_t target, uint readAdd, byte readLen, ref byte[] data, uint transferType)
        {
            var rsp = new Read_Write_Cmd_Def.Rsp_read_amb_param_t();
            bool ret = _readWriteCmd.Read_amb(target, readAdd, readLen, ref rsp, transferType);
            if (ret)
            {
                // Same rule as ReadReg: readLen bytes go into data only on success. Here the
                // address is a uint rather than a byte.
                Array.Copy(rsp.buf, data, readLen);
            }

            return ret;
        }

        public bool WriteReg(BasicCmd_def.Cmd_target_t target,
            Read_Write_Cmd_Def.Cmd_reg_bank_type_t writeBank, byte writeAdd, byte writeLen,
            byte[] data, uint transferType)
        {
            // Passed straight through; writeLen is not checked against data.Length here.
            return _readWriteCmd.Write_reg(target, writeBank, writeAdd, writeLen, data, transferType);
        }
        
        public bool WriteAmb(BasicCmd_def.Cmd_target_t target, uint writeAdd, byte writeLen, byte[] data, uint transferType)
        {
            return _readWriteCmd.Write_amb(target, writeAdd, writeLen, data, transferType);
        }

        #endregion

        #region OTA Update APIs

        public bool GetReleaseInfo(BasicCmd_def.Cmd_target_t target, ref MiscCmd_def.Rsp_get_release_info_param_t rspParam, uint transferType)
        {
            return _miscCmd.Get_release_info(target, ref rspParam, transferType);
        }

        public bool GetRecentDevAddr(BasicCmd_def.Cmd_target_t target, ref byte rspParam, uint transferType)
        {
            return _miscCmd.Get_Recent_Dev_Addr(target, ref rspParam, transferType);
        }

        public bool OTA_Write(BasicCmd_def.Cmd_target_t target, byte[] dataBuf, bool isContent, uint transferType)
        {
            return _otaCmd.Ota_cmd_write(target, dataBuf, isContent, transferType);
        }

        public bool OTA_Read(BasicCmd_def.Cmd_target_t target, byte[] data_buf, bool isContent, ref byte[] readBuf, uint transfer_type)
        {
            return _otaCmd.Ota_cmd_read(target, data_buf, isContent, ref readBuf, transfer_type);
        }

        #endregion

        #region Flash APIs
        /// <summary>
        /// read local or peer device flash
        /// </summary>
        /// <param name="target">target device, local or peer </param>
        /// <param name="offset">start address</param>
        /// <param name="len">read length</param>
        /// <param name="_data">read data buffer</param>
        /// <param name="transfer_type">transfer type</param>
        public bool Read_Flash_Profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len,
            ref byte[] _data, uint transfer_type)
        {
                // read profile, flash profile
                bool retVal = true;
            // Peer targets are notified first. LOCAL_DEVICE skips both the notification and the
            // pause.
            if (target != BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
            {
                //notify remote flash has been unloaded to SRAM
                retVal = _miscCmd.Notify_remote_dev_cmd_send(target, transfer_type);
                // The 100 ms pause runs even when the notification failed. The read below is then
                // skipped by the retVal check.
                System.Threading.Thread.Sleep(100); //wait device to init flash inner
            }

            if (retVal)
            {
                var rsp_flash = new FlashProfileCmd_def.Flash_profile_read_rsp_param_t();
                // A single request covers the whole len, with no chunking, unlike
                // Read_Dev_Conn_Flash_Profile.
                bool retVal1 = _flashProfileCmd.Read_flash_profile(target, offset, len, ref rsp_flash, transfer_type);
                // Nothing is copied when len is 0. Otherwise _data needs room for len bytes.
                if (retVal1 && len != 0 && rsp_flash != null)
                {
                    Array.Copy(rsp_flash.buf, _data, len);
                }

                // Returns the read result; the notification result only decides the outcome when
                // it failed.
                return retVal1;
            }
            else
            {
                return retVal;
            }
        }
        
        /// <summary>
        /// write local or peer device flash
        /// </summary>
        /// <param name="target">target device, local or peer </param>
        /// <param name="offset">start address</param>
        /// <param name="len">write length</param>
        /// <param name="_data">write data buffer</param>
        /// <param name="transfer_type">transfer type</param>
        public bool Write_Flash_Profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len,
            byte[] _data, uint transfer_type)
        {
            // write profile, flash profile
            bool retVal = true;
            if (target != BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
            {
                //notify remote flash has been unloaded to SRAM
                retVal = _miscCmd.Notify_remote_dev_cmd_send(target, transfer_type);
                System.Threading.Thread.Sleep(100); //wait device to init flash inner
            }

            // Short-circuit: the write is sent only if the notification succeeded, or if the
            // target is local and retVal kept its initial true.
            return (retVal) && _flashProfileCmd.Write_flash_profile(target, offset, len, _data, transfer_type);
        }

        /// <summary>
        /// read local or peer non profile flash
        /// </summary>
        /// <param name="target">target device, local or peer</param>
        /// <param name="offset">start address</param>
        /// <param name="len">read length</param>
        /// <param name="_data">read data buffer</param>
        /// <param name="transfer_type">transfer type</param>
        public bool Read_Dev_Conn_Flash_Profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len, ref byte[] _data, uint transfer_type)
        {
            uint msg_offset = 0;
            uint read_len = 0;
            // Unlike Read_Flash_Profile, a failed notification returns at once, before the pause.
            if (target != BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
            {
                //notify remote flash has been unloaded to SRAM
                if (!_miscCmd.Notify_remote_dev_cmd_send(target, transfer_type))
                {
                    return false;
                }

                System.Threading.Thread.Sleep(100); //wait device to init flash inner
            }
            // One response object is reused for every chunk, and each read overwrites its buf.
            var rsp_profile = new FlashProfileCmd_def.Flash_profile_read_rsp_param_t();
                // A do-while loop, so a len of 0 still sends one request with read_len 0 and
                // copies nothing.
                do
                {
                    // Worked example with a 16-byte limit and len 40: reads of 16, 16 and 8 bytes
                    // at offset, offset+16 and offset+32.
                    read_len = (len > FlashProfileCmd_def.FLASH_PROFILE_MAX_SZ) ? FlashProfileCmd_def.FLASH_PROFILE_MAX_SZ : len; // len > 16 bytes, read by 16 bytes
                    if (!_flashProfileCmd.Read_flash_dev_conn_profile(target, (offset + msg_offset), read_len,
                        ref rsp_profile, transfer_type))
                    {
                        // A failing chunk stops the loop, but earlier chunks stay in _data, so the
                        // buffer can be partly filled when false is returned.
                        return false;
                    }

                    // Each chunk lands at _data[msg_offset], so _data needs room for the full
                    // original len.
                    System.Array.Copy(rsp_profile.buf, 0, _data, msg_offset, read_len);
                    msg_offset += read_len;
                    len -= read_len;
                } while (len > 0);

            return true;
        }
        
        /// <summary>
        /// write local or peer non profile flash
        /// </summary>
        /// <param name="target">target device, local or peer</param>
        /// <param name="offset">start address</param>
        /// <param name="len">write length</param>
        /// <param name="data">write data buffer</param>
        /// <param name="transferType">transfer type</param>
        public bool Write_Dev_Conn_Flash_Profile(BasicCmd_def.Cmd_target_t target, uint offset, uint len, byte[] data, uint transferType)
        {
            uint msg_offset = 0;
            uint write_len = 0;

            // The chunk size depends on the target: 16 bytes (MAX_BUF_SIZE / 4) for the local
            // device, 8 bytes (MAX_BUF_SIZE / 8) for a peer. Only peer writes are preceded by a
            // notification and pause.
            if (target == BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
            {
                // The staging buffer is reused for every chunk, and only write_len is passed as
                // the length of each write.
                byte[] dev_conn_data_buf = new byte[Def.BasicCmd_def.MAX_BUF_SIZE / 4];
                do
                {
                    // Example: len 20 writes 16 bytes at offset, then 4 bytes at offset+16. A len
                    // of 0 still sends one zero-length write because of the do-while.
                    write_len = (len > (Def.BasicCmd_def.MAX_BUF_SIZE / 4))
                        ? (Def.BasicCmd_def.MAX_BUF_SIZE / 4)
                        : len; // len > 16 bytes, write by 16 bytes
                    // data must hold at least len bytes from index 0. A shorter array makes
                    // Array.Copy throw partway through, after earlier chunks have already been
                    // written to flash.
                    System.Array.Copy(data, msg_offset, dev_conn_data_buf, 0, write_len);
                    if (!_flashProfileCmd.Write_flash_dev_conn_profile(target, (offset + msg_offset), write_len,
                        dev_conn_data_buf, transferType))
                    {
                        return false;
                    }

                    msg_offset += write_len;
                    len -= write_len;
                } while (len > 0);
            }
            else
            {
                byte[] dev_conn_data_buf = new byte[Def.BasicCmd_def.MAX_BUF_SIZE / 8];
                // A failed notification returns before any write is sent.
                if (!_miscCmd.Notify_remote_dev_cmd_send(target, transferType))
                {
                    return false;
                }

                System.Threading.Thread.Sleep(100); //wait device to init flash inner
                do
                {
                    // Example: len 20 writes 8, 8 and 4 bytes at offset, offset+8 and offset+16.
                    write_len = (len > (Def.BasicCmd_def.MAX_BUF_SIZE / 8))
                        ? (Def.BasicCmd_def.MAX_BUF_SIZE / 8)
                        : len; // len > 8 bytes, write by 8 bytes
                    System.Array.Copy(data, msg_offset, dev_conn_data_buf, 0, write_len);
                    if (!_flashProfileCmd.Write_flash_dev_conn_profile(target, (offset + msg_offset), write_len,
                        dev_conn_data_buf, transferType))
                    {
                        return false;
                    }

                    msg_offset += write_len;
                    len -= write_len;
                } while (len > 0);
            }

            // Reached only when every chunk write returned true.
            return true;
        }

        /// <summary>
        /// read local device or peer profile flash setting conn. addr
        /// </summary>
        /// <param name="target">target device,local or peer</param>
        /// <param name="addr">get access address buffer</param>
        /// <param name="transfer_type">transfer type</param>
        public bool Read_Dev_Flash_Conn_Addr(BasicCmd_def.Cmd_target_t target, ref byte[] addr, uint transfer_type)
        {
            // Unlike the setting reads below, the response's addr array is not pre-allocated here.
            var param_t = new FlashSettingCmd_def.Rsp_2_4g_device_flash_conn_addr_t();
            bool ret = _flashSettingCmd.Read_dev_conn_addr(target, ref param_t, transfer_type);
            if (ret)
            {
                // addr.Length sets the copy count, so the caller's array must not be longer than
                // the response's addr array.
                Array.Copy(param_t.addr, addr, addr.Length);
            }
            return ret;
        }

        /// <summary>
        /// read device profile flash setting
        /// </summary>
        public bool Read_Dev_Flash_Setting(BasicCmd_def.Cmd_target_t target, ref byte[] device_acc_code, uint transfer_type)
        {
            // The nested setting object and its access-code array of
            // FLASH_SETTING_ACCESS_CODE_MAX_SZ bytes are built before the read, giving the
            // response a place to hold the code.
            var rsp_device_setting = new FlashSettingCmd_def.Rsp_2_4g_protocol_dev_flash_setting_read_cmd_param_t
            {
                dev_flash_protocol_setting = new FlashSettingCmd_def._2_4g_device_flash_protocol_setting_t
                {
                    device_acc_code = new byte[FlashSettingCmd_def.FLASH_SETTING_ACCESS_CODE_MAX_SZ]
                }
            };
            bool ret = _flashSettingCmd.Read_dev_flash_setting(target, ref rsp_device_setting, transfer_type);
            // If the read succeeds but reports a setting type other than the mouse type, the
            // method still returns true and leaves device_acc_code untouched. A true result alone
            // therefore does not mean data was copied.
            if (ret &&
                (rsp_device_setting.flash_protocol_setting_type ==
                 FlashSettingCmd_def._2_4g_flash_protocol_setting_type_t._2_4G_MOUSE_PROTOCOL_FLASH_SETTING))
            {
                Array.Copy(rsp_device_setting.dev_flash_protocol_setting.device_acc_code, device_acc_code,
                    device_acc_code.Length);
            }

            return ret;
        }

        /// <summary>
        /// write device flash setting
        /// </summary>
        public bool Write_Dev_Flash_Setting(BasicCmd_def.Cmd_target_t target, byte[] device_acc_code, uint transfer_type)
        {
            return _flashSettingCmd.Write_dev_flash_setting(target, device_acc_code, transfer_type);
        }

        /// <summary>
        /// read dongle flash setting
        /// </summary>
        public bool Read_Dongle_Flash_Setting(BasicCmd_def.Cmd_target_t target, ref byte[] p0AccessCode,
            ref byte[] p1AccessCode,
            ref byte p2AccessCode, ref byte p3AccessCode, ref byte p4AccessCode, ref byte p5AccessCode,
            uint transferType = 0)
        {
            // Only the p0 and p1 codes are arrays that need pre-allocation; p2 to p5 are single
            // bytes in the response.
            var rsp_dongle_settting = new FlashSettingCmd_def.Rsp_2_4g_protocol_dongle_flash_setting_read_cmd_param_t
            {
                dongle_flash_protocol_setting = new FlashSettingCmd_def._2_4g_dongle_flash_protocol_setting_t
                {
                    nac_dongle_p0_acc_code = new byte[FlashSettingCmd_def.FLASH_SETTING_ACCESS_CODE_MAX_SZ],
                    nac_dongle_p1_acc_code = new byte[FlashSettingCmd_def.FLASH_SETTING_ACCESS_CODE_MAX_SZ]
                }
            };
            bool ret = _flashSettingCmd.Read_dongle_flash_setting(target, ref rsp_dongle_settting, transferType);
            // Same rule as Read_Dev_Flash_Setting: the outputs change only when the dongle setting
            // type comes back, yet ret is returned either way.
            if (ret && (rsp_dongle_settting.flash_protocol_setting_type ==
                        FlashSettingCmd_def._2_4g_flash_protocol_setting_type_t.DONGLE_PROTOCOL_FLASH_SETTING))
            {
                // The copy lengths come from the caller's arrays, so each must not be longer than
                // the matching response array.
                Array.Copy(rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p0_acc_code, p0AccessCode,
                    p0AccessCode.Length);
                Array.Copy(rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p1_acc_code, p1AccessCode,
                    p1AccessCode.Length);
                p2AccessCode = rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p2_acc_code;
                p3AccessCode = rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p3_acc_code;
                p4AccessCode = rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p4_acc_code;
                p5AccessCode = rsp_dongle_settting.dongle_flash_protocol_setting.nac_dongle_p5_acc_code;
            }

            return ret;
        }

        /// <summary>
        /// write dongle flash setting
        /// </summary>
        public bool Write_Dongle_Flash_Setting(BasicCmd_def.Cmd_target_t target, byte[] p0AccessCode,
            byte[] p1AccessCode,
            byte p2AccessCode, byte p3AccessCode, byte p4AccessCode, byte p5AccessCode, uint transferType = 0)
        {
            return _flashSettingCmd.Write_dongle_flash_setting(target, p0AccessCode, p1AccessCode, p2AccessCode,
                p3AccessCode, p4AccessCode, p5AccessCode, transferType);
        }

        /// <summary>
        /// read device/dongle - usb/kb common setting
        /// </summary>
        public bool Read_Common_Flash_Setting(BasicCmd_def.Cmd_target_t target, ref byte[] channel, ref ushort vid,
            ref ushort pid, ref ushort wakeupTime, ref ushort suspendTime, ref byte[] keyboardParingKey,
            ref byte keyboardLanguageSetting, uint transferType)
        {
            // Every nested part is built before the read: the channel array, the USB setting
            // object, and the keyboard setting with a 2-byte pairing key array.
            var rsp_comm_settting =
                new FlashSettingCmd_def.Rsp_2_4g_protocol_common_flash_setting_read_cmd_param_t
                {
                    common_flash_protocol_setting = new FlashSettingCmd_def._2_4g_common_flash_protocol_setting_t
                    {
                        channel = new byte[FlashSettingCmd_def.FLASH_SETTING_CHANNEL_MAX_SZ],
                        usb_setting = new FlashSettingCmd_def._Usb_related_setting_t(),
                        kb_setting = new FlashSettingCmd_def._Kb_related_setting_t
                        {
                            keyboard_paring_key = new byte[2],
                        }
                    }
                };
            bool ret = _flashSettingCmd.Read_common_flash_setting(target, ref rsp_comm_settting, transferType);
            // The outputs are set only for the common setting type, and true is still returned for
            // any other type.
            if (ret && (rsp_comm_settting.flash_protocol_setting_type ==
                        FlashSettingCmd_def._2_4g_flash_protocol_setting_type_t.COMMON_PROTOCOL_FLASH_SETTING))
            {
                // channel and keyboardParingKey each set their own copy length. A
                // keyboardParingKey longer than the response key (built at 2 bytes above) makes
                // Array.Copy throw.
                Array.Copy(rsp_comm_settting.common_flash_protocol_setting.channel, channel, channel.Length);
                vid = rsp_comm_settting.common_flash_protocol_setting.usb_setting.vid;
                pid = rsp_comm_settting.common_flash_protocol_setting.usb_setting.pid;
                wakeupTime = rsp_comm_settting.common_flash_protocol_setting.usb_setting.wakeup_time;
                suspendTime = rsp_comm_settting.common_flash_protocol_setting.usb_setting.suspend_time;
                Array.Copy(rsp_comm_settting.common_flash_protocol_setting.kb_setting.keyboard_paring_key,
                    keyboardParingKey, keyboardParingKey.Length);
                keyboardLanguageSetting = rsp_comm_settting.common_flash_protocol_setting.kb_setting
                    .keybaord_language_setting;
            }

            return ret;
        }

        /// <summary>
        /// write device/dongle - usb/kb common setting
        /// </summary>
        public bool Write_Common_Flash_Setting(BasicCmd_def.Cmd_target_t target, byte[] channel, ushort vid,
            ushort pid, ushort wakeupTime, ushort suspendTime, byte[] keyboardParingKey,
            byte keyboardLanguageSetting, uint transferType)
        {
            return _flashSettingCmd.Write_common_flash_setting(target, channel, vid, pid, wakeupTime, suspendTime,
                keyboardParingKey, keyboardLanguageSetting, transferType);
        }

        #endregion

        #region Misc Command APIs

        /// <summary>
        /// notify remote device cmd send
        /// </summary>
        public bool Notify_Remote_Dev_Send(BasicCmd_def.Cmd_target_t target, uint transfer_type)
        {
            // The flash profile methods above already send this notification for peer targets. No
            // method in this class sends the matching end notification.
            return _miscCmd.Notify_remote_dev_cmd_send(target, transfer_type);
        }
        
        /// <summary>
        /// notify remote device cmd end
        /// </summary>
        public bool Notify_Remote_Dev_End(BasicCmd_def.Cmd_target_t target, uint transfer_type)
        {
            return _miscCmd.Notify_remote_dev_cmd_end(target, transfer_type);
        }

        #endregion

        #region DTM Cmd Apis

        /// <summary>
        /// DTM Tx Mode
        /// </summary>
        public bool DTM_Transmitter_Mode(BasicCmd_def.Cmd_target_t target, byte txMode, byte rfChannel,
            byte len, byte payload, byte phyMode, byte power, uint transfer_type)
        {
            // txMode + 1 maps the caller's 0-based choice onto Evravio_tx_mode_t: 0 becomes
            // MODULATION_MODE (1) and 1 becomes CARRIER_MODE (2). The other bytes are cast without
            // a range check, so an unlisted value passes through unchanged.
            return _dtmCmd.Start_DTM_Transmitter_Mode(target, (DtmCmd_def.Evravio_tx_mode_t)(txMode + 1),
                rfChannel,
                len,
                 (DtmCmd_def.Evravio_tx_payload_t)payload,
                 (DtmCmd_def.Evravio_trx_phy_t)phyMode,
                 (DtmCmd_def.Rf_tx_power_t)power,
                transfer_type);
        }
        
        /// <summary>
        /// DTM Rx Mode
        /// </summary>
        public bool DTM_Receiver_Mode(BasicCmd_def.Cmd_target_t target, byte rfChannel, byte phyMode,
            uint transferType)
        {
            // phyMode is cast without a check: 0 is PHY_1M, 1 is PHY_2M, and any other byte passes
            // through as is.
            return _dtmCmd.Start_DTM_Receiver_Mode(target,
                rfChannel,
                 (DtmCmd_def.Evravio_trx_phy_t)phyMode,
                transferType);
        }

        /// <summary>
        /// stop DTM
        /// </summary>
        public bool DTM_Stop(BasicCmd_def.Cmd_target_t target, uint transferType)
        {
            // Only the local device can be stopped. Any other target returns false and, by
            // short-circuit, sends nothing.
            return target == BasicCmd_def.Cmd_target_t.LOCAL_DEVICE &&
                   _dtmCmd.Stop_DTM_Mode(target, transferType);
        }

        #endregion
        
        #region 2.4G dongle additional function (for PC host or MCU to control dongle)
        /// <summary>
        /// clear dongle pairing pipe
        /// </summary>
        public bool Clear_Pair_Pipe(BasicCmd_def.Cmd_target_t target, byte clrPipe, uint transferType)
        {
            return (_miscCmd.Clear_pair_pipe(target, clrPipe, transferType));
        }
        
        /// <summary>
        /// Set pair mode
        /// </summary>
        public bool Set_Pair_Mode(BasicCmd_def.Cmd_target_t target, bool enable, bool is_app_genkey,
            byte pairPipe, uint transferType)
        {
            // The helper takes pairPipe before is_app_genkey, the reverse of this method's
            // parameter order.
            return _miscCmd.Set_pair_mode(target, enable, pairPipe, is_app_genkey, transferType);
        }

        /// <summary>
        /// Get pair status
        /// </summary>
        public bool Get_Pair_st(BasicCmd_def.Cmd_target_t target, byte pairPipe, ref bool isPaired, ref MiscCmd_def.Dongle_sc_pair_mode_t dongleScPairMode,
            ref bool passkeyIsPairFail, ref byte passkeyInputCnt, uint transferType)
        {
            var rspPairSt = new MiscCmd_def.Rsp_cmd_chk_pair_st_t();
            // On failure the four ref outputs keep the values the caller passed in.
            if (_miscCmd.Get_pair_st(target, pairPipe, ref rspPairSt, transferType))
            {
                // The flags count as true only when they are exactly 1; any other value, including
                // other nonzero bytes, reads as false.
                isPaired = rspPairSt.is_paired == 1;
                dongleScPairMode = rspPairSt.dongle_sc_pair_mode;
                passkeyIsPairFail = rspPairSt.passkey_is_pair_fail == 1;
                passkeyInputCnt = rspPairSt.passkey_input_cnt;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Get FW check ID
        /// </summary>
        public bool Get_Fw_Check_ID(BasicCmd_def.Cmd_target_t target, ref byte id, uint transferType)
        {
            var rsp = new MiscCmd_def.Rsp_cmd_get_fw_chk_id_t();
            bool ret = _miscCmd.Get_Fw_check_id(target, ref rsp, transferType);
            if (ret)
            {
                // id changes only when the helper succeeds.
                id = rsp.fw_id;
            }

            return ret;
        }

        /// <summary>
        /// GPO control
        /// </summary>
        public bool Gpo_operation(BasicCmd_def.Cmd_target_t target, uint padNum, bool gpoHigh,
            uint transferType)
        {
            return _miscCmd.Gpo_operation(target, padNum, gpoHigh, transferType);
        }
        
        /// <summary>
        /// Get GPADC
        /// </summary>
        public bool Get_gpadc(BasicCmd_def.Cmd_target_t target, ref MiscCmd_def.Rsp_get_gpadc_param_t rsp,
            uint transferType)
        {
            return _miscCmd.Get_gpadc(target, ref rsp, transferType);
        }

        /// <summary>
        /// Get KB info
        /// </summary>
        public bool Get_kb_info(BasicCmd_def.Cmd_target_t target, ref MiscCmd_def.Rsp_cmd_get_kb_info_t rsp,
            uint transferType)
        {
            return _miscCmd.Get_kb_info(target, ref rsp, transferType);
        }

        /// <summary>
        /// Set KB info
        /// </summary>
        public bool Set_kb_info(BasicCmd_def.Cmd_target_t target, byte[] kbPairKey, byte kbLanguage,
            uint transferType)
        {
            return _miscCmd.Set_kb_info(target, kbPairKey, kbLanguage, transferType);
        }

        /// <summary>
        /// Get SC pair mode
        /// </summary>
        public bool Get_sc_pair_mode(byte pairPipe, ref MiscCmd_def.Rsp_cmd_get_sc_pair_mode_t rsp,
            uint transferType)
        {
            // Takes no target, unlike most methods here; the same holds for the passkey, boot mode
            // and reset-free calls that follow.
            return _miscCmd.Get_sc_pair_mode(pairPipe, ref rsp, transferType);
        }

        /// <summary>
        /// Set SC pair passkey
        /// </summary>
        public bool Set_sc_pair_passkey(uint passkey, uint transferType)
        {
            return _miscCmd.Set_sc_pair_passkey(passkey, transferType);
        }

        /// <summary>
        /// Set boot mode
        /// </summary>
        public bool Set_boot_mode(uint transfer_type)
        {
            return _miscCmd.Set_boot_mode(transfer_type);
        }

        /// <summary>
        /// Set system reset
        /// </summary>
        public bool Set_sys_reset(BasicCmd_def.Cmd_target_t target, uint transfer_type)
        {
            return _miscCmd.Set_sys_reset(target, transfer_type);
        }
        #endregion
        
        /// <summary>
        /// chkFunc is forwarded unchanged, and the returned byte is whatever the implementation
        /// produces.
        /// </summary>
        public byte DetectDongle(Func<bool> chkFunc)
        {
            return _vendorCmdMgrImp.DetectDongle(chkFunc);
        }
        /// <summary>
        /// idx and chkFunc are forwarded unchanged to the implementation.
        /// </summary>
        public bool DetectSpecificDongle(byte idx, Func<bool> chkFunc)
        {
            return _vendorCmdMgrImp.DetectSpecificDongle(idx, chkFunc);
        }

        /// <summary>
        /// close factory resource
        /// </summary>
        public void Close()
        {
            // Releases the factory only; it does not call CloseHid itself.
            _factory.Close();
        }
    }
}
