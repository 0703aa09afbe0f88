// Stand-in for CHIDCtrl, the maker's HID access library, which no registry serves. It holds only
// the members that src/Basic/HIDCmd.cs calls and works on the SimulatedDongle devices that are
// plugged in; on a real PC the maker's library takes its place.
using System;

namespace HIDCtrl
{
    public unsafe class CHIDCtrl
    {
        private SimulatedDongle _input;
        private SimulatedDongle _output;
        private SimulatedDongle _feature;

        public bool HIDOpen(uint vid, uint pid, ushort usagePageIn, ushort usageIn, ushort usagePageOut,
            ushort usageOut, ushort usagePageFeature, ushort usageFeature)
        {
            return Open(vid, pid, d => d.UsagePage == usagePageIn && d.Usage == usageIn &&
                                       d.UsagePage == usagePageOut && d.Usage == usageOut &&
                                       d.UsagePage == usagePageFeature && d.Usage == usageFeature);
        }

        public bool HIDOpen(uint vid, uint pid, byte inputReportId, byte outputReportId, byte featureReportId)
        {
            return Open(vid, pid, d => d.ReportId == inputReportId && d.ReportId == outputReportId &&
                                       d.ReportId == featureReportId);
        }

        /// <summary>
        /// The handle is the dongle's id; no report handle is set until a Setup call names it.
        /// </summary>
        public bool HIDOpen(int devIndex, void** ppDevHandle)
        {
            SimulatedDongle dongle = SimulatedDongle.PluggedAt(devIndex);
            if (dongle == null)
            {
                return false;
            }
            *ppDevHandle = (void*)dongle.Id;
            return true;
        }

        public bool HIDSetupFeatureHandle(void* hDevice)
        {
            return (_feature = SimulatedDongle.PluggedWithId((int)hDevice)) != null;
        }

        public bool HIDSetupInputHandle(void* hDevice)
        {
            return (_input = SimulatedDongle.PluggedWithId((int)hDevice)) != null;
        }

        public bool HIDSetupOutputHandle(void* hDevice)
        {
            return (_output = SimulatedDongle.PluggedWithId((int)hDevice)) != null;
        }

        public byte HIDGetFeatrueTransSize()
        {
            return _feature?.ReportSize ?? 0;
        }

        public byte HIDGetInputTransSize()
        {
            return _input?.ReportSize ?? 0;
        }

        public byte HIDGetOutputTransSize()
        {
            return _output?.ReportSize ?? 0;
        }

        public bool HIDWrite(byte* buf, byte len)
        {
            return Send(_feature, buf, len);
        }

        public bool HIDWriteFile(byte* buf, byte len)
        {
            return Send(_output, buf, len);
        }

        public bool HIDRead(byte* buf, byte len)
        {
            return Fetch(_feature, buf, len);
        }

        public bool HIDReadFile(byte* buf, byte len)
        {
            return Fetch(_input, buf, len);
        }

        public bool HIDClose()
        {
            _input = _output = _feature = null;
            return true;
        }

        public void HIDGetVidPid(ref uint vid, ref uint pid)
        {
            SimulatedDongle dongle = _feature ?? _input ?? _output;
            if (dongle != null)
            {
                vid = dongle.Vid;
                pid = dongle.Pid;
            }
        }

        private bool Open(uint vid, uint pid, Func<SimulatedDongle, bool> fits)
        {
            SimulatedDongle dongle = SimulatedDongle.FirstPlugged(d => d.Vid == vid && d.Pid == pid && fits(d));
            _input = _output = _feature = dongle;
            return dongle != null;
        }

        private static bool Send(SimulatedDongle dongle, byte* buf, byte len)
        {
            if (dongle == null || !dongle.IsPlugged || len > dongle.ReportSize)
            {
                return false;
            }
            dongle.Receive(new ReadOnlySpan<byte>(buf, len).ToArray());
            return true;
        }

        private static bool Fetch(SimulatedDongle dongle, byte* buf, byte len)
        {
            if (dongle == null || !dongle.IsPlugged)
            {
                return false;
            }
            byte[] reply = dongle.Reply;
            for (int i = 0; i < len; i++)
            {
                buf[i] = i < reply.Length ? reply[i] : (byte)0;
            }
            return true;
        }
    }
}
