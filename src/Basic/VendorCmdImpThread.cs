

/*
 * Runs HID vendor commands on a dedicated background thread, while each caller blocks until its
 * command finishes. A caller stores a delegate and a parameter struct in shared fields, signals a
 * request event and waits for a finished event. The loop thread polls for stop and request
 * signals, runs whichever delegate is set, writes the result into the shared struct and signals
 * completion. VendorCmdSender fills that struct, passes a delegate bound to a VendorCmdImp method,
 * and copies the result and read buffer back. StartThread has to run before commands are sent,
 * because ProcessFunc waits without a timeout for the loop to answer.
 */
namespace CmdToolSet.ToolSet.Basic
{
    /// <summary>
    /// 提供用於線程處理 Embedded控制器 Vendor 指令的邏輯。
    /// 主要針對於 Hid 類形的指令
    /// </summary>
    public class VendorCmdImpThread
    {
        /// <summary>
        /// Each of these auto-reset events releases one successful WaitOne and then clears itself.
        /// They carry the stop request, the stop acknowledgement, new work and finished work
        /// between the caller and the loop thread.
        /// </summary>
        private System.Threading.AutoResetEvent StopThreadEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent IsStoppedThreadEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent RequestEvent = new System.Threading.AutoResetEvent(false);
        private System.Threading.AutoResetEvent FinishedRequestEvent = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// This is volatile so that StartThread, on another thread, sees the value the loop writes.
        /// It starts as Stopped (0) because that is the enum default.
        /// </summary>
        public volatile VendorCmdThreadStatus ThreadStatus;
        private System.Threading.Thread VendorCmdThread;

        /// <summary>
        /// Only the delegate set by the latest ProcessFunc call is expected to be non-null, because
        /// ProcessRequest clears each delegate after calling it.
        /// </summary>
        private FuncWorker vendorCmdFuncWorker;
        private FuncWorker2 vendorCmdFuncWorker2;
        private FuncWorkerParam vendorCmdWorkerParam;


        /// <summary>
        /// The struct is copied by value into the shared field and back out again. ReadBuf is the
        /// one input a worker can replace through ref, so read data comes back through it.
        /// </summary>
        public struct FuncWorkerParam
        {
            public byte Target;
            public byte CmdCode;
            public byte[] WriteBuf;
            public byte WriteSz;
            public byte[] ReadBuf;
            public byte ReadSz;

            /// <summary>
            /// ProcessRequest overwrites this with the delegate's return value. If no delegate ran,
            /// it keeps whatever value the caller supplied.
            /// </summary>
            public bool Result;

            public uint RetryCnt;
        }

        /// <summary>
        /// FuncWorker takes the read buffer by ref so the callee can hand back a new array.
        /// FuncWorker2 only writes.
        /// </summary>
        public delegate bool FuncWorker(byte Target, byte CmdCode, byte[] WriteBuf, byte WriteSz, ref byte[] ReadBuf, byte ReadSz, uint Retry);
        public delegate bool FuncWorker2(byte Target, byte CmdCode, byte[] WriteBuf, byte WriteSz, uint Retry);

        public enum VendorCmdThreadStatus
        {
            ///< 停止的線程
            Stopped = 0,
            ///< 運行的線程
            Runing = 1,
            ///< 暫停的線程
            Pausing = 2
        }

        public void StartThread()
        {
            // The early returns mean that a call made while the loop is alive does not start a
            // second thread.
            if (ThreadStatus == VendorCmdThreadStatus.Runing)
            {
                return;
            }
            if (VendorCmdThread != null)
            {
                if (VendorCmdThread.IsAlive == true)
                {
                    return;
                }
            }
            // A finished signal left by a stopped loop would release the next caller early.
            FinishedRequestEvent.Reset();
            VendorCmdThread = new System.Threading.Thread(VendorCmdLoopThread);
            VendorCmdThread.Name = "VendorCmdThread";
            VendorCmdThread.Priority = System.Threading.ThreadPriority.AboveNormal;
            // As a background thread, the loop does not keep the process alive on exit.
            VendorCmdThread.IsBackground = true;
            VendorCmdThread.Start();
        }

        public void StopThread()
        {
            StopThreadEvent.Set();

            // The loop checks for a stop about every 2 ms, but it only does so after any command
            // it is running has returned. The 500 ms wait has to cover that command.
            if (!IsStoppedThreadEvent.WaitOne(500))
            {
                if (VendorCmdThread != null)
                {
                    if (VendorCmdThread.IsAlive == true)
                        VendorCmdThread.Abort();
                }
            }
            // Dropping the reference lets the next StartThread create a fresh thread.
            VendorCmdThread = null;
        }

        /// <summary>
        /// 執行單個工作項目。
        /// </summary>
        /// <param name="worker">工作項目。</param>
        public void ProcessFunc(FuncWorker worker, ref FuncWorkerParam param)
        {
            vendorCmdFuncWorker = worker;
            vendorCmdWorkerParam = param;
            // The fields are set before the signal so that the loop thread sees this request's
            // data when it wakes.
            RequestEvent.Set();
            FinishedRequestEvent.WaitOne();
            // The copy back happens only after completion, so the caller receives Result and any
            // replaced ReadBuf.
            param = vendorCmdWorkerParam;
        }

        /// <summary>
        /// 執行單個工作項目。
        /// </summary>
        /// <param name="worker">工作項目。</param>
        public void ProcessFunc(FuncWorker2 worker, ref FuncWorkerParam param)
        {
            vendorCmdFuncWorker2 = worker;
            vendorCmdWorkerParam = param;

            RequestEvent.Set();
            FinishedRequestEvent.WaitOne();
            param = vendorCmdWorkerParam;
        }

        /// <summary>
        /// Vendor Command Thread 線程主要處理工作
        /// </summary>
        private void VendorCmdLoopThread()
        {
            // Both checks use 1 ms waits, so an idle loop spins about every 2 ms. A successful
            // wait here consumes the stop signal.
            while (StopThreadEvent.WaitOne(1) == false)
            {
                // request變成false，就會停住
                if (RequestEvent.WaitOne(1) == false)
                {
                    // 表示沒有工作給這條線程處理
                    ThreadStatus = VendorCmdThreadStatus.Pausing ;

                    continue;
                }

                ThreadStatus = VendorCmdThreadStatus.Runing;
                // request變成true 呼叫工作項目去執行。
                ProcessRequest();

                // 表示已完成工作項目
                FinishedRequestEvent.Set();
            }

            ThreadStatus = VendorCmdThreadStatus.Stopped;

            // A caller blocked in ProcessFunc is released when the loop exits. Its param then
            // returns with no newly computed Result.
            FinishedRequestEvent.Set();
            IsStoppedThreadEvent.Set();
        }

        /// <summary>
        /// 呼叫工作項目去實作, 實作後清除該工作項目。
        /// </summary>
        private void ProcessRequest()
        {
            // Both delegates are checked in turn. If both were set, both would run and the second
            // result would win.
            if (vendorCmdFuncWorker != null)
            {
                // Passing the struct field by ref makes any array the worker assigns land in the
                // shared struct.
                vendorCmdWorkerParam.Result = vendorCmdFuncWorker(
                    vendorCmdWorkerParam.Target,
                    vendorCmdWorkerParam.CmdCode, 
                    vendorCmdWorkerParam.WriteBuf,
                    vendorCmdWorkerParam.WriteSz,
                    ref vendorCmdWorkerParam.ReadBuf,
                    vendorCmdWorkerParam.ReadSz,
                    vendorCmdWorkerParam.RetryCnt);
                    // Clearing the delegate keeps it from running again on the next request.
                    vendorCmdFuncWorker = null;
            }

            if (vendorCmdFuncWorker2 != null)
            {
                vendorCmdWorkerParam.Result = vendorCmdFuncWorker2(
                    vendorCmdWorkerParam.Target,
                    vendorCmdWorkerParam.CmdCode,
                    vendorCmdWorkerParam.WriteBuf,
                    vendorCmdWorkerParam.WriteSz,
                    vendorCmdWorkerParam.RetryCnt);
                vendorCmdFuncWorker2 = null;
            }
        }

    }


    /// <summary>
    /// A static lock serialises calls across every VendorCmdSender instance, so only one sender
    /// method body runs at a time even when senders share a thread.
    /// </summary>
    public class VendorCmdSender
    {
        private static readonly object m_lockObject = new object();
        private VendorCmdImpThread VenderCmdThread;
        private VendorCmdImp Imp;
        /// <summary>
        /// This one struct is reused by every call. Fields a call does not set, such as ReadSz in
        /// the write-only overloads, keep their previous values.
        /// </summary>
        private VendorCmdImpThread.FuncWorkerParam FuncWorkerParam;
        protected HidCmd HIDCmd;


        /// <summary>
        /// The constructor only stores the thread object and does not start it.
        /// </summary>
        public VendorCmdSender(HidCmd hidCmd, VendorCmdImpThread venderCmdThread)
        {
            
            HIDCmd = hidCmd;
            Imp = new VendorCmdImp(hidCmd);
            VenderCmdThread = venderCmdThread;
        }

        /// <summary>
        /// 用於發送廠商命令。
        /// </summary>
        public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, uint retryCnt)
        {
            lock (m_lockObject)
            {
                FuncWorkerParam.Target = target;
                FuncWorkerParam.CmdCode = cmdCode;
                FuncWorkerParam.WriteBuf = writeBuf;
                FuncWorkerParam.WriteSz = writeSz;
                // Write-only commands pass no read buffer, so the worker receives null here.
                FuncWorkerParam.ReadBuf = null;
                FuncWorkerParam.RetryCnt = retryCnt;
                // The method group binds to the VendorCmdImp overload whose signature matches
                // FuncWorker2.
                VenderCmdThread.ProcessFunc(new VendorCmdImpThread.FuncWorker2(Imp.SendVendorCmd_IN_OUT), ref FuncWorkerParam);

                return FuncWorkerParam.Result;
            }
        }

        /// <summary>
        /// 用於發送廠商命令。
        /// </summary>
        public bool SendVendorCmd(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, uint retryCnt)
        {
            lock (m_lockObject)
            {
                FuncWorkerParam.Target = target;
                FuncWorkerParam.CmdCode = cmdCode;
                FuncWorkerParam.WriteBuf = writeBuf;
                FuncWorkerParam.WriteSz = writeSz;
                FuncWorkerParam.ReadBuf = null;
                FuncWorkerParam.RetryCnt = retryCnt;
                VenderCmdThread.ProcessFunc(new VendorCmdImpThread.FuncWorker2(Imp.SendVendorCmd), ref FuncWorkerParam);

                return FuncWorkerParam.Result;
            }
        }

        /// <summary>
        /// 用於發送廠商命令。
        /// </summary>
        public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, ref byte[] readBuf, byte readSz, uint retryCnt)
        {
            lock (m_lockObject)
            {
                FuncWorkerParam.Target = target;
                FuncWorkerParam.CmdCode = cmdCode;
                FuncWorkerParam.WriteBuf = writeBuf;
                FuncWorkerParam.WriteSz = writeSz;
                FuncWorkerParam.ReadBuf = readBuf;
                FuncWorkerParam.ReadSz = readSz;
                FuncWorkerParam.RetryCnt = retryCnt;
                VenderCmdThread.ProcessFunc(new VendorCmdImpThread.FuncWorker(Imp.SendVendorCmd_IN_OUT), ref FuncWorkerParam);
                // The worker may have replaced the array, so the caller's reference is updated
                // from the returned struct.
                readBuf = FuncWorkerParam.ReadBuf;

                return FuncWorkerParam.Result;
            }
        }

        /// <summary>
        /// 用於發送廠商命令。
        /// </summary>
        public bool SendVendorCmd(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, ref byte[] readBuf, byte readSz, uint retryCnt)
        {
            lock (m_lockObject)
            {
                FuncWorkerParam.Target = target;
                FuncWorkerParam.CmdCode = cmdCode;
                FuncWorkerParam.WriteBuf = writeBuf;
                FuncWorkerParam.WriteSz = writeSz;
                FuncWorkerParam.ReadBuf = readBuf;
                FuncWorkerParam.ReadSz = readSz;
                FuncWorkerParam.RetryCnt = retryCnt;
                VenderCmdThread.ProcessFunc(new VendorCmdImpThread.FuncWorker(Imp.SendVendorCmd), ref FuncWorkerParam);
                // This copies the returned array to the caller, as the IN_OUT overload does.
                readBuf = FuncWorkerParam.ReadBuf;

                return FuncWorkerParam.Result;
            }
        }
    }
    
}
