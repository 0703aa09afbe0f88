/*
 * Adds retry, locking, length checks and sequence numbering on top of HidCmd. Each SendVendorCmd
 * overload uses the feature-report path and each SendVendorCmd_IN_OUT overload uses the output and
 * input path; within each pair one overload only writes and the other writes then polls for a
 * reply. All four refuse to run while HidCmd reports the device closed and serialize their HID
 * traffic on a shared lock. Reply-expecting calls stamp the packet with the instance's sn and
 * advance it only after a reply is parsed, while write-only calls always send sn 0.
 */
using System;

namespace CmdToolSet.ToolSet.Basic
{
    public class VendorCmdImp
    {
        /// <summary>
        /// Sequence number for reply-expecting commands; it runs 0 to 255 and wraps back to 0.
        /// </summary>
        private byte sn = 0;
        /// <summary>
        /// Static, so instances share it for locking; every constructor call assigns it a fresh
        /// object.
        /// </summary>
        private static object m_lockObject;
        private HidCmd HIDCmd;

        public VendorCmdImp(HidCmd hidCmd)
        {
            HIDCmd = hidCmd;
            m_lockObject = new object();
        }

        /// <summary>
        /// å‘é€æŒ‡ä»¤æ‰§è¡Œæ“ä½œ(æ— å›å¤,å¸¦å†™å…¥)
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="cmdCode">ç”¨æˆ·æŒ‡ä»¤(cmd-0x80)</param>
        /// <param name="writeBuf">å†™å…¥çš„å€¼</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        /// <param name="retryCnt">é‡è¯•æ¬¡æ•°</param>
        /// <returns></returns>
        public bool SendVendorCmd(byte target, byte cmdCode,
            byte[] writeBuf, byte writeSz, uint retryCnt)
        {
            if (!HIDCmd.IsHidOpened)//é©±åŠ¨æœªåŠ è½½
            {
                return false;
            }
            // The payload must fit in one feature report; the check uses the controller's current
            // feature transfer size.
            if (writeSz > HIDCmd.HIDGetFeatrueBufSize())//å†™å…¥é•¿åº¦è¶…é•¿è¿”å›false
            {
                return false;
            }
            lock (m_lockObject)
            {
                try
                {
                    bool ret = false;
                    int retry = 0;
                    // Attempts run until one succeeds or retry exceeds retryCnt, giving at most
                    // retryCnt + 2 writes; e.g. retryCnt 1 writes with retry 0, 1 and 2 and stops
                    // after the third failure.
                    while (true)
                    {
                        ret = writeBuf == null
                            ? HIDCmd.HIDWrite(target, cmdCode, 0, null, 0)
                            : HIDCmd.HIDWrite(target, cmdCode, 0, writeBuf, writeSz);
                        if (ret || retry > retryCnt)//å‘é€æˆåŠŸ,é€€å‡º
                        {
                            break;
                        }
                        retry++;
                    }
                    return ret;
                }
                catch (Exception)
                {
                    // Any exception from packing or the native write ends the call with false.
                    return false;
                }
            }
        }

        /// <summary>
        /// å‘é€æŒ‡ä»¤æ‰§è¡Œæ“ä½œ(æœ‰å›å¤,å¸¦å†™å…¥)
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="cmdCode">ç”¨æˆ·æŒ‡ä»¤(cmd-0x80)</param>
        /// <param name="writeBuf">å†™å…¥çš„å€¼</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        /// <param name="readBuf">è¯»å–çš„å±æ€§(æ‰§è¡Œæ¥å—è¯»å–å‡½æ•°å‰,å…ˆåˆ›å»ºè¿™ä¸ªæ•°ç»„æŒ‡å®å¤§å°)</param>
        /// <param name="readSz">è¯»å–å¤§å°(ä¼ å…¥éœ€è¦è¯»å–çš„é•¿åº¦,å·¦å³è¯¥å€¼ä¸ºå®é™…è¯»å¯„å­˜å™¨é•¿åº¦)</param>
        /// <param name="retryCnt">é‡è¯•æ¬¡æ•°</param>
        /// <returns></returns>
        public bool SendVendorCmd(byte target, byte cmdCode,
            byte[] writeBuf, byte writeSz,
            ref byte[] readBuf, byte readSz, uint retryCnt)
        {
            if (!HIDCmd.IsHidOpened)//é©±åŠ¨æœªåŠ è½½
            {
                return false;
            }
            if (writeSz > HIDCmd.HIDGetFeatrueBufSize())//å†™å…¥é•¿åº¦è¶…é•¿è¿”å›false
            {
                return false;
            }
            if (readSz > HIDCmd.HIDGetFeatrueBufSize())//è¯»å–é•¿åº¦è¶…é•¿è¿”å›false
            {
                return false;
            }
            lock (m_lockObject)
            {
                try
                {
                    uint maxRetryCnt = retryCnt;
                    bool ret = false;

                    if (writeBuf == null)
                    {
                        ret = HIDCmd.HIDWrite(target, cmdCode, sn, null, 0);
                    }
                    else
                    {
                        ret = HIDCmd.HIDWrite(target, cmdCode, sn, writeBuf, writeSz);
                    }
                    // The write is not retried here; only the read loop below uses retryCnt.
                    if (!ret)
                    {
                        return false;
                    }

                    // Short pause to give the device time to prepare its reply before the first
                    // read.
                    System.Threading.Thread.Sleep(1);

                    // len starts at 0 and goes in as HIDRead's readSz, so the cap there has no
                    // effect and the parser sets the actual length; this method's readSz argument
                    // is used only for the bound check above.
                    byte len = 0;
                    // readBuf is replaced with a fresh array sized to one feature report, so any
                    // array the caller passed in is dropped.
                    readBuf = new byte[HIDCmd.HIDGetFeatrueBufSize()];
                    while (true)
                    {
                        ret = HIDCmd.HIDRead(cmdCode, sn, ref readBuf, ref len);

                        if (ret)
                        {
                            break;
                        }
                        else
                        {
                            // Reads give up after retryCnt attempts: retryCnt 3 allows reads with
                            // the counter going 2, 1, 0 and returns false at 0. A retryCnt of 0
                            // decrements the uint to uint.MaxValue, so the loop keeps reading
                            // until a read succeeds or that count runs out.
                            if (--maxRetryCnt == 0x00)
                            {
                                return false;
                            }
                        }
                        System.Threading.Thread.Sleep(1);
                    }

                    // sn advances only after a successful reply, so a failed exchange reuses the
                    // same sn on the next call; 255 wraps to 0.
                    sn = (byte)(sn < 255 ? sn + 1 : 0);

                    return ret;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// å‘é€æŒ‡ä»¤æ‰§è¡Œæ“ä½œ(æ— å›å¤,å¸¦å†™å…¥)(è¾“å…¥è¾“å‡ºæ¨¡å¼,ç”¨äºŽä¼ è¾“æŸ¥æ‰¾, å±žæ€§å¤¹è¾ƒå¤§çš„æ–‡ä»¶)
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="cmdCode">ç”¨æˆ·æŒ‡ä»¤(cmd-0x80)</param>
        /// <param name="writeBuf">å†™å…¥çš„å€¼</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        /// <param name="retryCnt">é‡è¯•æ¬¡æ•°</param>
        /// <returns></returns>
        public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode,
            byte[] writeBuf, byte writeSz, uint retryCnt)
        {
            if (!HIDCmd.IsHidOpened)//é©±åŠ¨æœªåŠ è½½
            {
                return false;
            }
            // Bounded by the output report size, matching the HIDWriteFile path.
            if (writeSz > HIDCmd.HIDGetOutputBufSize())//å†™å…¥é•¿åº¦è¶…é•¿è¿”å›false
            {
                return false;
            }
            lock (m_lockObject)
            {
                try
                {
                    bool ret = false;
                    int retry = 0;
                    while (true)
                    {
                        ret = writeBuf == null
                            ? HIDCmd.HIDWriteFile(target, cmdCode, 0, null, 0)
                            : HIDCmd.HIDWriteFile(target, cmdCode, 0, writeBuf, writeSz);
                        if (ret || retry > retryCnt)//å‘é€æˆåŠŸ,é€€å‡º
                        {
                            break;
                        }
                        retry++;
                    }
                    return ret;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// å‘é€æŒ‡ä»¤æ‰§è¡Œæ“ä½œ(æœ‰å›å¤,å¸¦å†™å…¥)(è¾“å…¥è¾“å‡ºæ¨¡å¼,ç”¨äºŽä¼ è¾“æŸ¥æ‰¾, å±žæ€§å¤¹è¾ƒå¤§çš„æ–‡ä»¶)
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="cmdCode">ç”¨æˆ·æŒ‡ä»¤(cmd-0x80)</param>
        /// <param name="writeBuf">å†™å…¥çš„å€¼</param>
        /// <param name="writeSz">å†™å…¥é•¿åº¦</param>
        /// <param name="readBuf">è¯»å–çš„å±æ€§(æ‰§è¡Œæ¥å—è¯»å–å‡½æ•°å‰,å…ˆåˆ›å»ºè¿™ä¸ªæ•°ç»„æŒ‡å®å¤§å°)</param>
        /// <param name="readSz">è¯»å–å¤§å°(ä¼ å…¥éœ€è¦è¯»å–çš„é•¿åº¦,å·¦å³è¯¥å€¼ä¸ºå®é™…è¯»å¯„å­˜å™¨é•¿åº¦)</param>
        /// <param name="retryCnt">é‡è¯•æ¬¡æ•°</param>
        /// <returns></returns>
        public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode,
            byte[] writeBuf, byte writeSz,
            ref byte[] readBuf, byte readSz, uint retryCnt)
        {
            if (!HIDCmd.IsHidOpened)//é©±åŠ¨æœªåŠ è½½
            {
                return false;
            }
            // Only readSz is bounded here, against the input report size.
            if (readSz > HIDCmd.HIDGetInputBufSize())//è¯»å–é•¿åº¦è¶…é•¿è¿”å›false
            {
                return false;
            }

            lock (m_lockObject)
            {
                try
                {
                    uint maxRetryCnt = retryCnt;
                    bool ret = false;

                    if (writeBuf == null)
                    {
                        ret = HIDCmd.HIDWriteFile(target, cmdCode, sn, null, 0);
                    }
                    else
                    {
                        ret = HIDCmd.HIDWriteFile(target, cmdCode, sn, writeBuf, writeSz);
                    }
                    if (!ret)
                    {
                        return false;
                    }

                    // Waits 10 ms before the first read instead of 1 ms, and the retry loop below
                    // has no pause between reads.
                    System.Threading.Thread.Sleep(10);

                    byte len = 0;

                    // As in SendVendorCmd, readBuf becomes a new array of one input report and len
                    // starts at 0.
                    readBuf = new byte[HIDCmd.HIDGetInputBufSize()];

                    while (true)
                    {
                        ret = HIDCmd.HIDReadFile(cmdCode, sn, ref readBuf, ref len);

                        if (ret)
                        {
                            break;
                        }
                        else
                        {
                            // Same countdown rule as SendVendorCmd: retryCnt reads at most, and a
                            // retryCnt of 0 wraps to uint.MaxValue.
                            if (--maxRetryCnt == 0x00)
                            {
                                return false;
                            }
                        }
                    }

                    sn = (byte)(sn < 255 ? sn + 1 : 0);

                    return ret;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
