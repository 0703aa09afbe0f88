/*
 * Sends vendor commands to a device through a VendorCmdManagerImp and turns raw reply bytes into
 * marshaled response objects. The send templates take an optional function that builds the
 * parameter bytes. They route to SendVendorCmd_IN_OUT or SendVendorCmd depending on the target and
 * transferType, and any failed send or thrown exception comes back as false. Paser_rsp_buf
 * separately checks a reply header and extracts the parameter bytes that follow it. All members
 * are static and share no state.
 */
using System;
using CmdToolSet.ToolSet.Def;
using CmdToolSet.ToolSet.Basic;
using System.Runtime.InteropServices;
namespace CmdToolSet.ToolSet.Cmd
{
    public class BasicCmd
    {
        /// <summary>
        /// Decodes a header from the front of src_buf and returns false if its sequence number,
        /// command code or status differ from what is expected. It checks sn first, then cmdCode,
        /// then success status. On success, param_len is taken from the header, and that many bytes
        /// following the header are copied into param_buf. When the header reports zero parameters,
        /// param_buf is replaced by null and param_len set to 0. Nothing here catches exceptions,
        /// so a param_buf that is null or too short makes Array.Copy throw to the caller.
        /// </summary>
        public static bool Paser_rsp_buf(BasicCmd_def.Usb_cmd_code_t cmdCode, byte sn, byte[] src_buf, ref byte[] param_buf, ref byte param_len)
        {
            var stu_param = (BasicCmd_def.Hid_cmd_rsp_header_t)ByteStructTransformer.BytesToStruct(src_buf, typeof(BasicCmd_def.Hid_cmd_rsp_header_t));
            if (stu_param.hid_cmd_sn != sn)
            {
                return false;
            }
            if (stu_param.cmd_code != cmdCode)
            {
                return false;
            }
            if (stu_param.rsp_status != BasicCmd_def.Cmd_rsp_status_t.CMD_RSP_SUCCESS)
            {
                return false;
            }
            if (stu_param.param_len != 0)
            {
                param_len = stu_param.param_len;
                // Parameters start right after the header, at offset Marshal.SizeOf of the header
                // type. For example, with an N-byte header and param_len 4, src_buf[N..N+3] lands
                // in param_buf[0..3].
                System.Array.Copy(src_buf, Marshal.SizeOf(typeof(BasicCmd_def.Hid_cmd_rsp_header_t)), param_buf, 0, stu_param.param_len);
            }
            else
            {
                // The caller's array reference is overwritten here, so the caller loses the buffer
                // it passed in.
                param_buf = null;
                param_len = 0;
            }
            return true;
        }


        /// <summary>
        /// rsp must already hold an instance, because its runtime type sets both the reply size and
        /// the decode type. A null rsp makes GetType throw, which the catch turns into false.
        /// </summary>
        public static bool SendCmd_Template<T>(Func<byte[]> FillBufFunc, VendorCmdManagerImp vendorCmdManagerImp, BasicCmd_def.Cmd_target_t target, BasicCmd_def.Usb_cmd_code_t usbCmdCode, ref T rsp, UInt32 transferType)
        {
            try
            {
                byte[] param_buf = null;

                if (FillBufFunc != null)
                {
                    param_buf = FillBufFunc();
                }

                // Both this size and cmd_dat_len are carried as byte, so the response type and the
                // parameter buffer each have to fit in 255 bytes.
                byte rsp_sz = (byte)Marshal.SizeOf(rsp.GetType());
                byte[] rsp_buf = new byte[rsp_sz];
                // With no builder, the command goes out with a null buffer and length 0.
                byte cmd_dat_len = (byte)((param_buf != null) ? param_buf.Length : 0);

                // Only target 0 can use the IN/OUT transfer, chosen when transferType is 1.
                if (target == BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
                {
                    // transferType 1 selects the IN/OUT path and any other value selects the plain
                    // path. Non-local targets ignore transferType.
                    if (transferType == 1u)
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd_IN_OUT((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len, ref rsp_buf, rsp_sz))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len, ref rsp_buf, rsp_sz))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len, ref rsp_buf, rsp_sz))
                    {
                        return false;
                    }
                }


                // rsp is replaced by a newly decoded object rather than filled in place.
                rsp = (T)ByteStructTransformer.BytesToStruct(rsp_buf, rsp.GetType());



                return true;
            }
            catch (Exception)
            {
                // Exceptions from the builder, the send or the decode all end up here and give the
                // same false as a failed send.
                return false;
            }

        }

        /// <summary>
        /// Follows the same routing as SendCmd_Template but calls the send overloads that take no
        /// response buffer, so nothing is read back.
        /// </summary>
        public static bool SendCmd_No_rsp_Template(Func<byte[]> FillBufFunc, VendorCmdManagerImp vendorCmdManagerImp, BasicCmd_def.Cmd_target_t target, BasicCmd_def.Usb_cmd_code_t usbCmdCode, UInt32 transferType)
        {
            try
            {
                byte[] param_buf = null;

                if (FillBufFunc != null)
                {
                    param_buf = FillBufFunc();
                }


                byte cmd_dat_len = (byte)((param_buf != null) ? param_buf.Length : 0);

                if (target == BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
                {
                    if (transferType == 1u)
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd_IN_OUT((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Sends a command with no parameters. For local targets it uses the same no-response
        /// overloads as the builder version. Other targets get the overload with a null response
        /// buffer and size 0.
        /// </summary>
        public static bool SendCmd_No_rsp_Template(VendorCmdManagerImp vendorCmdManagerImp, BasicCmd_def.Cmd_target_t target, BasicCmd_def.Usb_cmd_code_t usbCmdCode, UInt32 transferType)
        {
            try
            {
                byte[] param_buf = null;
                byte[] rsp_buf = null;


                // param_buf is always null here, so this is always 0.
                byte cmd_dat_len = (byte)((param_buf != null) ? param_buf.Length : 0);

                if (target == BasicCmd_def.Cmd_target_t.LOCAL_DEVICE)
                {
                    if (transferType == 1u)
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd_IN_OUT((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (!vendorCmdManagerImp.SendVendorCmd((byte)target, (byte)usbCmdCode, param_buf, cmd_dat_len, ref rsp_buf, 0))
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }
    }

}
