/*
 * Wraps a native HID controller object so callers can open a device, send command packets and read
 * back replies over two paths: feature reports through HIDWrite and HIDRead, and output and input
 * reports through HIDWriteFile and HIDReadFile. Each write builds a Hid_cmd_t with header, target
 * and a byte checksum, marshals it to bytes and passes a pinned pointer plus a computed length to
 * the controller. Each read fetches one raw report of the controller's transfer size and hands it
 * to BasicCmd.Paser_rsp_buf with the expected command code and sn. IsHidOpened is set by the
 * OpenHid overloads and cleared by CloaseHid, and VendorCmdImp checks it before sending.
 */
using System;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Basic.ByteStructTransformer;
using CmdToolSet.ToolSet.Cmd;

namespace CmdToolSet.ToolSet.Basic
{
    public class HidCmd
    {
        private HIDCtrl.CHIDCtrl m_HidCtrl;
        /// <summary>
        /// Public flag mirroring the result of the last OpenHid call; it is not queried from the
        /// device.
        /// </summary>
        public bool IsHidOpened = false;
        private readonly BasicCmd _basicCmd = new BasicCmd();
        public HidCmd()
        {
            m_HidCtrl = new HIDCtrl.CHIDCtrl();
        }

        /// <summary>
        /// æ‰“å¼€HID
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="usagePage_IN"></param>
        /// <param name="usage_IN"></param>
        /// <param name="usagePage_OUT"></param>
        /// <param name="usage_OUT"></param>
        /// <param name="usagePage_FEATURE"></param>
        /// <param name="usage_FEATURE"></param>
        /// <returns></returns>
        public bool OpenHid(uint vid, uint pid, UInt16 usagePage_IN, UInt16 usage_IN, UInt16 usagePage_OUT,
            UInt16 usage_OUT, UInt16 usagePage_FEATURE, UInt16 usage_FEATURE)
        {
            // The assignment inside return stores the open result in IsHidOpened and returns it,
            // so a failed open also clears the flag.
            return (IsHidOpened = m_HidCtrl.HIDOpen(vid, pid, usagePage_IN, usage_IN, usagePage_OUT, usage_OUT,
                usagePage_FEATURE, usage_FEATURE));
        }

        unsafe public bool OpenHid(int devIndex, void** ppDevHandle)
        {
            // Opens by device index and passes the native pointer-to-pointer handle straight
            // through to the controller.
            return (IsHidOpened = m_HidCtrl.HIDOpen(devIndex, ppDevHandle));
        }

        public bool OpenHid(uint vid, uint pid, byte input_reprotID, byte output_reprotID, byte feature_reportID)
        {
            return (IsHidOpened = m_HidCtrl.HIDOpen(vid, pid, input_reprotID, output_reprotID, feature_reportID));
        }

        unsafe public bool SetupFeatureHandle(void* hDevice)
        {
            return m_HidCtrl.HIDSetupFeatureHandle(hDevice);
        }

        unsafe public bool SetupInputHandle(void* hDevice)
        {
            return m_HidCtrl.HIDSetupInputHandle(hDevice);
        }

        unsafe public bool SetupOutputHandle(void* hDevice)
        {
            return m_HidCtrl.HIDSetupOutputHandle(hDevice);
        }

        /// <summary>
        /// HIDè·å–vid pidè®¾å¤‡ä¿¡æ¯.
        /// </summary>
        public void GetHidVidPid(ref uint vid, ref uint pid)
        {
            m_HidCtrl.HIDGetVidPid(ref vid, ref pid);
        }

        /// <summary>
        /// å…³é—­HID.
        /// </summary>
        /// <returns></returns>
        public bool CloaseHid()
        {
            if (!IsHidOpened)
            {
                // Closing when not open returns false without touching the controller.
                return IsHidOpened;
            }

            // The flag is cleared before HIDClose runs, so it reads false even when the native
            // close fails.
            IsHidOpened = false;

            return m_HidCtrl.HIDClose();
        }

        /// <summary>
        /// HIDliteå†™å…¥
        /// </summary>
        /// <param name="target">ç›®æ ‡(CPU2ä¸2)</param>
        /// <param name="cmdRaw">æŒ‡ä»¤å€¼</param>
        /// <param name="writeBuf">å†™å…¥buff</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        unsafe public bool HIDWrite(byte target, byte cmdRaw, byte sn, byte[] writeBuf, byte writeSz)
        {
            // Compound += on a byte truncates each sum back to a byte, so the checksum wraps
            // instead of growing.
            byte checksum = 0;
            Hid_cmd_t hidCmd = new Hid_cmd_t()
            {
                hid_cmd_header = new Hid_cmd_header_t(),
                hid_cmd_param = new byte[MAX_BUF_SIZE],
                target = (Cmd_target_t)target
            };
            hidCmd.hid_cmd_header.cmd_code = (Usb_cmd_code_t)cmdRaw;
            hidCmd.hid_cmd_header.param_len = writeSz;
            hidCmd.hid_cmd_header.hid_cmd_sn = sn;

            // The checksum is the byte sum of cmdRaw, writeSz, sn, target and the payload bytes,
            // modulo 256; e.g. cmdRaw 0x10, writeSz 2, sn 1, target 0 give 0x13, then payload 0xF0
            // makes 0x103, kept as 0x03, and payload 0x20 makes 0x23.
            checksum += cmdRaw;
            checksum += writeSz;
            checksum += sn;
            checksum += target;

            // With a null writeBuf the checksum covers only the four header values and the
            // parameter bytes stay zero, whatever writeSz says.
            if (writeBuf == null)
            {
                hidCmd.hid_cmd_header.checksum = checksum;
            }
            else
            {
                // A non-null writeBuf must hold at least writeSz bytes, or the indexing here
                // throws.
                for (byte i = 0; i < writeSz; i++)
                {
                    checksum += writeBuf[i];
                }
                hidCmd.hid_cmd_header.checksum = checksum;
                Array.Copy(writeBuf, hidCmd.hid_cmd_param, writeSz);
            }

            // The sent length counts only the header, the target field and writeSz payload bytes,
            // not the whole MAX_BUF_SIZE parameter array; the sum is cast to byte, so it must stay
            // at or below 255.
            byte targetEnumLen = (byte)System.Runtime.InteropServices.Marshal.SizeOf(
                Enum.GetUnderlyingType(typeof(Cmd_target_t)));
            byte hidHeaderLen = (byte)System.Runtime.InteropServices.Marshal.SizeOf(
                typeof(Hid_cmd_header_t));

            // fixed pins the temporary array returned by StructToBytes for the duration of the
            // native write.
            fixed (byte* pPrt = &StructToBytes(hidCmd)[0])
            {
                return m_HidCtrl.HIDWrite(pPrt, (byte)(writeSz + targetEnumLen + hidHeaderLen));
            }
        }

        /// <summary>
        /// HIDRead
        /// </summary>
        /// <param name="cmdRaw">æŒ‡ä»¤å€¼</param>
        /// <param name="readBuf">è¯»å–çš„buff(æ‰§è¡Œæ¥å—è¯»å–å‡½æ•°å‰,å…ˆåˆ›å»ºè¿™ä¸ªæ•°ç»„æŒ‡å®å¤§å°)</param>
        /// <param name="readSz">è¯»å–å¤§å°(ä¼ å…¥éœ€è¦è¯»å–çš„é•¿åº¦,å·¦å³è¯¥å€¼ä¸ºå®é™…è¯»å¯„å­˜å™¨é•¿åº¦)</param>
        unsafe public bool HIDRead(byte cmdRaw, byte sn, ref byte[] readBuf, ref byte readSz)
        {
            // Reads always fetch a whole feature report of the controller's transfer size; readSz
            // is only capped to that size before parsing.
            byte rLen = m_HidCtrl.HIDGetFeatrueTransSize();
            if (readSz > rLen)
            {
                readSz = rLen;
            }

            byte[] feature_buf = new byte[rLen];
            fixed (byte* pFeatureBuf = &feature_buf[0])
            {
                if (!m_HidCtrl.HIDRead(pFeatureBuf, rLen))
                {
                    return false;
                }
            }

            // The parser gets the expected command code and sn along with the raw report and fills
            // readBuf and readSz; its false is passed on as a failed read.
            if (!BasicCmd.Paser_rsp_buf((Usb_cmd_code_t)cmdRaw, sn, feature_buf, ref readBuf, ref readSz))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// HIDliteå†™å…¥å±æ€§æ–‡ä»¶
        /// </summary>
        /// <param name="target">ç›®æ ‡(CPU2ä¸2)</param>
        /// <param name="cmdRaw">æŒ‡ä»¤å€¼</param>
        /// <param name="writeBuf">å†™å…¥buff</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        unsafe public bool HIDWriteFile(byte target, byte cmdRaw, byte sn, byte[] writeBuf, byte writeSz)
        {
            byte checksum = 0;
            Hid_cmd_t hidCmd = new Hid_cmd_t()
            {
                hid_cmd_header = new Hid_cmd_header_t(),
                hid_cmd_param = new byte[MAX_BUF_SIZE],
                target = (Cmd_target_t)target
            };
            hidCmd.hid_cmd_header.cmd_code = (Usb_cmd_code_t)cmdRaw;
            hidCmd.hid_cmd_header.param_len = writeSz;
            hidCmd.hid_cmd_header.hid_cmd_sn = sn;

            checksum += cmdRaw;
            checksum += writeSz;
            checksum += sn;
            checksum += target;

            if (writeBuf == null)
            {
                hidCmd.hid_cmd_header.checksum = checksum;
            }
            else
            {
                for (byte i = 0; i < writeSz; i++)
                {
                    checksum += writeBuf[i];
                }
                hidCmd.hid_cmd_header.checksum = checksum;
                Array.Copy(writeBuf, hidCmd.hid_cmd_param, writeSz);
            }

            byte targetEnumLen = (byte)System.Runtime.InteropServices.Marshal.SizeOf(
                Enum.GetUnderlyingType(typeof(Cmd_target_t)));
            byte hidHeaderLen = (byte)System.Runtime.InteropServices.Marshal.SizeOf(
                typeof(Hid_cmd_header_t));

            fixed (byte* pPrt = &StructToBytes(hidCmd)[0])
            {
                // Same packet, checksum and length as HIDWrite; only the controller call differs.
                return m_HidCtrl.HIDWriteFile(pPrt, (byte)(writeSz + targetEnumLen + hidHeaderLen));
            }
        }

        /// <summary>
        /// HIDReadFile
        /// </summary>
        /// <param name="cmdRaw">æŒ‡ä»¤å€¼</param>
        /// <param name="readBuf">è¯»å–çš„buff(æ‰§è¡Œæ¥å—è¯»å–å‡½æ•°å‰,å…ˆåˆ›å»ºè¿™ä¸ªæ•°ç»„æŒ‡å®å¤§å°)</param>
        /// <param name="readSz">è¯»å–å¤§å°(ä¼ å…¥éœ€è¦è¯»å–çš„é•¿åº¦,å·¦å³è¯¥å€¼ä¸ºå®é™…è¯»å¯„å­˜å™¨é•¿åº¦)</param>
        unsafe public bool HIDReadFile(byte cmdRaw, byte Sn, ref byte[] readBuf, ref byte readSz)
        {
            // Uses the input transfer size rather than the feature size and reads through
            // HIDReadFile; parsing is the same as in HIDRead.
            byte rLen = m_HidCtrl.HIDGetInputTransSize();
            if (readSz > rLen)
            {
                readSz = rLen;
            }

            byte[] feature_buf = new byte[rLen];
            fixed (byte* pInputBuf = &feature_buf[0])
            {
                if (!m_HidCtrl.HIDReadFile(pInputBuf, rLen))
                {
                    return false;
                }
            }

            if (!BasicCmd.Paser_rsp_buf((Usb_cmd_code_t)cmdRaw, Sn, feature_buf, ref readBuf, ref readSz))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// è·å–è¾“å…¥ä¼ è¾“ç¼“å†²åŒºçš„å¤§å°
        /// </summary>
        /// <returns>è¾“å…¥ç¼“å†²åŒºçš„å¤§å°</returns>
        public byte HIDGetInputBufSize()
        {
            // These size getters pass straight through; VendorCmdImp uses them to bound write and
            // read lengths before sending.
            return m_HidCtrl.HIDGetInputTransSize();
        }

        /// <summary>
        /// è·å–è¾“å‡ºä¼ è¾“ç¼“å†²åŒºçš„å¤§å°
        /// </summary>
        /// <returns>è¾“å‡ºç¼“å†²åŒºçš„å¤§å°</returns>
        public byte HIDGetOutputBufSize()
        {
            return m_HidCtrl.HIDGetOutputTransSize();
        }

        /// <summary>
        /// è·å–ç‰¹å¾ä¼ è¾“ç¼“å†²åŒºçš„å¤§å°
        /// </summary>
        /// <returns>ç‰¹å¾ä¼ è¾“ç¼“å†²åŒºçš„å¤§å°</returns>
        public byte HIDGetFeatrueBufSize()
        {
            return m_HidCtrl.HIDGetFeatrueTransSize();
        }
    }
}
