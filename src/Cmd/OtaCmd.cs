/*
 * Builds firmware-update (OTA) packets and sends them through BasicCmd's templates over a
 * VendorCmdManagerImp. Ota_cmd_write sends content and preceding packets as USB_CMD_SEND_OTA
 * without waiting for a reply, and other opcodes as USB_CMD_OTA with a reply; Ota_cmd_read always
 * sends USB_CMD_OTA and copies reply data back for a few opcodes. Every packet carries the OTA
 * sequence number _cmdSerial, which certain opcodes reset and which advances only on an ota_rsp_ok
 * reply. The packet layout switches to the long struct when the manager reports more than 41 bytes
 * of vendor data.
 */
using System;
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.OtaCmd_def;

namespace CmdToolSet.ToolSet.Cmd
{
    public class OtaCmd
    {
        /// <summary>
        /// OTA-level sequence number, separate from VendorCmdImp's sn; it is set inside the packet
        /// builders and read when they run, so its value depends on the order of calls on this
        /// instance.
        /// </summary>
        private byte _cmdSerial;
        private readonly VendorCmdManagerImp _vendorCmdManagerImp;

        public OtaCmd(VendorCmdManagerImp vendorCmdManagerImp)
        {
            _vendorCmdManagerImp = vendorCmdManagerImp;
        }

        /// <summary>
        /// isContent marks firmware content packets; otherwise dataBuf supplies the opcode in its
        /// first byte, and transferType is passed through to the template unchanged.
        /// </summary>
        public bool Ota_cmd_write(Cmd_target_t target, byte[] dataBuf, bool isContent, uint transferType)
        {
            // Content packets, and any packet whose first byte is CMD_FW_PRECEDING, take the
            // no-reply path; dataBuf[0] is read only when isContent is false, so a content dataBuf
            // may be empty.
            if (isContent || dataBuf[0] == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
            {
                // SendCmd_No_rsp_Template receives a builder lambda rather than bytes, together
                // with the manager, target, USB command code and transferType; the lambda's bytes
                // are the OTA packet carried inside that command.
                if (!BasicCmd.SendCmd_No_rsp_Template(() =>
                {
                    // More than 41 bytes of vendor data selects Cmd_ota_param_t_long with an
                    // OTA_DATA_MAX_LEN_LONG data array, otherwise Cmd_ota_param_t with
                    // OTA_DATA_MAX_LEN. The check runs each time the builder runs, so the layout
                    // follows the manager's current limit.
                    if (_vendorCmdManagerImp.GetVendorCmdDataMaxLength() > 41)
                    {
                        Cmd_ota_param_t_long otaCmd = new Cmd_ota_param_t_long();

                        // Content packets get CMD_FW_CONTENT as code; other packets use dataBuf[0]
                        // as code, and the whole dataBuf, opcode byte included, is still copied as
                        // data below.
                        if (isContent)
                        {
                            otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                        }
                        else
                        {
                            otaCmd.cmd_code = dataBuf[0];
                            // CMD_FW_PRECEDING restarts the serial at 0 and CMD_FW_OTA_INIT_NEW
                            // sets it to 1; this happens before cmd_sn is assigned, so the packet
                            // being built already carries the new value.
                            if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                            {
                                _cmdSerial = 0;
                            }

                            if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                            {
                                _cmdSerial = 1;
                            }
                        }

                        otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN_LONG];
                        // dataBuf.Length is cast to byte and must not exceed the data array
                        // length, or Array.Copy throws.
                        otaCmd.cmd_data_length = (byte)dataBuf.Length;
                        otaCmd.cmd_sn = _cmdSerial;
                        Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                        // StructToBytes marshals the whole struct, so the packet always has the
                        // struct's full size, with unused data bytes left zero.
                        return ByteStructTransformer.StructToBytes(otaCmd);
                    }
                    else
                    {
                        Cmd_ota_param_t otaCmd = new Cmd_ota_param_t();

                        if (isContent)
                        {
                            otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                        }
                        else
                        {
                            otaCmd.cmd_code = dataBuf[0];
                            if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                            {
                                _cmdSerial = 0;
                            }

                            if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                            {
                                _cmdSerial = 1;
                            }
                        }

                        otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN];
                        otaCmd.cmd_data_length = (byte)dataBuf.Length;
                        otaCmd.cmd_sn = _cmdSerial;
                        Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                        return ByteStructTransformer.StructToBytes(otaCmd);
                    }
                }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_SEND_OTA, transferType))
                {
                    // Both outcomes pause 1 ms; the no-reply path never advances _cmdSerial, so
                    // consecutive content packets carry the same serial.
                    System.Threading.Thread.Sleep(1);
                    return false;
                }
                else
                {
                    System.Threading.Thread.Sleep(1);
                }

                return true;
            }
            else
            {
                // The reply data buffer is OTA_DATA_MAX_LEN long even when the long command layout
                // is sent.
                var rsp = new Rsp_ota_param_t { rsp_data_buf = new byte[OTA_DATA_MAX_LEN] };

                // CMD_FW_CRC_CHECK and other opcodes go through builders with the same code and
                // the same USB_CMD_OTA command, so both branches send identical packets for the
                // same input.
                if (dataBuf[0] == (byte)Ota_cmd_opcode_t.CMD_FW_CRC_CHECK)
                {
                    if (!BasicCmd.SendCmd_Template(() =>
                    {
                        if (_vendorCmdManagerImp.GetVendorCmdDataMaxLength() > 41)
                        {
                            Cmd_ota_param_t_long otaCmd = new Cmd_ota_param_t_long();

                            if (isContent)
                            {
                                otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                            }
                            else
                            {
                                otaCmd.cmd_code = dataBuf[0];
                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                                {
                                    _cmdSerial = 0;
                                }

                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                                {
                                    _cmdSerial = 1;
                                }
                            }

                            otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN_LONG];
                            otaCmd.cmd_data_length = (byte)dataBuf.Length;
                            otaCmd.cmd_sn = _cmdSerial;
                            Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                            return ByteStructTransformer.StructToBytes(otaCmd);
                        }
                        else
                        {
                            Cmd_ota_param_t otaCmd = new Cmd_ota_param_t();

                            if (isContent)
                            {
                                otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                            }
                            else
                            {
                                otaCmd.cmd_code = dataBuf[0];
                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                                {
                                    _cmdSerial = 0;
                                }

                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                                {
                                    _cmdSerial = 1;
                                }
                            }

                            otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN];
                            otaCmd.cmd_data_length = (byte)dataBuf.Length;
                            otaCmd.cmd_sn = _cmdSerial;
                            Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                            return ByteStructTransformer.StructToBytes(otaCmd);
                        }
                    }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_OTA, ref rsp, transferType))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!BasicCmd.SendCmd_Template(() =>
                    {
                        if (_vendorCmdManagerImp.GetVendorCmdDataMaxLength() > 41)
                        {
                            Cmd_ota_param_t_long otaCmd = new Cmd_ota_param_t_long();

                            if (isContent)
                            {
                                otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                            }
                            else
                            {
                                otaCmd.cmd_code = dataBuf[0];
                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                                {
                                    _cmdSerial = 0;
                                }

                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                                {
                                    _cmdSerial = 1;
                                }
                            }

                            otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN_LONG];
                            otaCmd.cmd_data_length = (byte)dataBuf.Length;
                            otaCmd.cmd_sn = _cmdSerial;
                            Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                            return ByteStructTransformer.StructToBytes(otaCmd);
                        }
                        else
                        {
                            Cmd_ota_param_t otaCmd = new Cmd_ota_param_t();

                            if (isContent)
                            {
                                otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                            }
                            else
                            {
                                otaCmd.cmd_code = dataBuf[0];
                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_PRECEDING)
                                {
                                    _cmdSerial = 0;
                                }

                                if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                                {
                                    _cmdSerial = 1;
                                }
                            }

                            otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN];
                            otaCmd.cmd_data_length = (byte)dataBuf.Length;
                            otaCmd.cmd_sn = _cmdSerial;
                            Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                            return ByteStructTransformer.StructToBytes(otaCmd);
                        }
                    }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_OTA, ref rsp, transferType))
                    {
                        return false;
                    }
                }

                // Only an ota_rsp_ok reply advances the serial and counts as success; a template
                // failure or any other reply code returns false without advancing it.
                if (rsp.rsp_code == Rsp_ota_code_t.ota_rsp_ok)
                {
                    // _cmdSerial is a byte, so ++ wraps 255 to 0.
                    _cmdSerial++;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Reads always expect a reply; dataBuf must be non-empty unless isContent is true, since
        /// its first byte is the opcode.
        /// </summary>
        public bool Ota_cmd_read(Cmd_target_t target, byte[] dataBuf, bool isContent, ref byte[] readBuf, uint transferType)
        {
            if (_vendorCmdManagerImp.GetVendorCmdDataMaxLength() > 41)
            {
                // otaCmd is declared outside the builder lambda, which captures the variable, so
                // the code set inside is still visible when the reply is checked below.
                Cmd_ota_param_t_long otaCmd = new Cmd_ota_param_t_long();
                // The reply struct is passed by ref for SendCmd_Template to fill.
                var rsp = new Rsp_ota_param_t { rsp_data_buf = new byte[OTA_DATA_MAX_LEN] };

                if (!BasicCmd.SendCmd_Template(() =>
                {
                    if (isContent)
                    {
                        otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                    }
                    else
                    {
                        otaCmd.cmd_code = dataBuf[0];
                        // Unlike Ota_cmd_write, CMD_FW_OTA_INIT_NEW here restarts the serial at 0
                        // rather than 1, and CMD_FW_PRECEDING does not reset it.
                        if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                        {
                            _cmdSerial = 0;
                        }
                    }
                    otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN_LONG];
                    otaCmd.cmd_data_length = (byte)dataBuf.Length;
                    otaCmd.cmd_sn = _cmdSerial;
                    Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                    return ByteStructTransformer.StructToBytes(otaCmd);
                }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_OTA, ref rsp, transferType))
                {
                    return false;
                }

                // Success needs both a completed template exchange and an ota_rsp_ok code.
                if (rsp.rsp_code == Rsp_ota_code_t.ota_rsp_ok)
                {
                    //æˆåŠŸ
                    if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_INIT_NEW_CHECK || otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_GET_INFO || otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_DEVICE_SCAN)
                    {
                        // Reply data is handed back only for CMD_FW_INIT_NEW_CHECK,
                        // CMD_FW_GET_INFO and CMD_FW_DEVICE_SCAN; for other opcodes readBuf keeps
                        // whatever the caller passed. readBuf then refers to the reply's own
                        // buffer, not a copy.
                        readBuf = rsp.rsp_data_buf;
                    }

                    // The serial advances on every ok reply, whether or not data was returned.
                    _cmdSerial++;
                    return true;
                }
                return false;
            }
            else
            {
                // Same sequence as the long branch but with Cmd_ota_param_t and an
                // OTA_DATA_MAX_LEN data array; the layout is chosen once here, before sending.
                Cmd_ota_param_t otaCmd = new Cmd_ota_param_t();
                var rsp = new Rsp_ota_param_t { rsp_data_buf = new byte[OTA_DATA_MAX_LEN] };

                if (!BasicCmd.SendCmd_Template(() =>
                {
                    if (isContent)
                    {
                        otaCmd.cmd_code = (byte)Ota_cmd_opcode_t.CMD_FW_CONTENT;
                    }
                    else
                    {
                        otaCmd.cmd_code = dataBuf[0];
                        if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_OTA_INIT_NEW)
                        {
                            _cmdSerial = 0;
                        }
                    }
                    otaCmd.cmd_data_buf = new byte[OTA_DATA_MAX_LEN];
                    otaCmd.cmd_data_length = (byte)dataBuf.Length;
                    otaCmd.cmd_sn = _cmdSerial;
                    Array.Copy(dataBuf, 0, otaCmd.cmd_data_buf, 0, dataBuf.Length);

                    return ByteStructTransformer.StructToBytes(otaCmd);
                }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_OTA, ref rsp, transferType))
                {
                    return false;
                }

                // As in the long branch, only ok replies succeed and advance the serial, and data
                // is returned only for the three listed opcodes.
                if (rsp.rsp_code == Rsp_ota_code_t.ota_rsp_ok)
                {
                    //æˆåŠŸ
                    if (otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_INIT_NEW_CHECK || otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_GET_INFO || otaCmd.cmd_code == (byte)Ota_cmd_opcode_t.CMD_FW_DEVICE_SCAN)
                    {
                        readBuf = rsp.rsp_data_buf;
                    }

                    _cmdSerial++;
                    return true;
                }
                return false;
            }
        }
    }
}
