using System;
using CmdToolSet.ToolSet;
using HIDCtrl;
using Xunit;

// The list of plugged dongles is shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CmdToolSet.Tests
{
    /// <summary>
    /// The host's part: one dongle plugged and opened through the library; Dispose closes,
    /// unplugs and closes the manager.
    /// </summary>
    public sealed class Session : IDisposable
    {
        public const ushort Vid = 0x1234;
        public const ushort Pid = 0x5678;

        public readonly SimulatedDongle Dongle;
        public readonly VendorCmdManager Manager = new VendorCmdManager();

        public Session(byte reportSize = 64, bool open = true)
        {
            Dongle = new SimulatedDongle(Vid, Pid, reportSize);
            Dongle.Plug();
            if (open)
            {
                Assert.True(Manager.OpenHid(Vid, Pid, 0xFF00, 1, 0xFF00, 1, 0xFF00, 1, 3));
            }
        }

        public void Dispose()
        {
            Manager.CloseHid();
            Dongle.Unplug();
            Manager.Close();
        }
    }
}
