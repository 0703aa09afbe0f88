// Stand-in for the WMI event classes of the System.Management package, which throws
// PlatformNotSupportedException off Windows; compiled only there (see Stubs.csproj). It holds only
// what src/Basic/DetectUSB.cs uses: a started watcher hears SimulatedDongle plugs and unplugs
// instead of USB controller devices. On Windows the real package is used.
using System;
using HIDCtrl;

namespace System.Management
{
    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path)
        {
        }

        public ConnectionOptions Options { get; } = new ConnectionOptions();
    }

    public class WqlEventQuery
    {
        public string EventClassName { get; set; }
        public TimeSpan WithinInterval { get; set; }
        public string Condition { get; set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Raises EventArrived at once, on the plugging thread, for each dongle plugged
    /// (__InstanceCreationEvent) or unplugged (__InstanceDeletionEvent) between Start and Stop.
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery _query;

        public event EventArrivedEventHandler EventArrived;

        public ManagementEventWatcher(ManagementScope scope, WqlEventQuery query)
        {
            _query = query;
        }

        public void Start()
        {
            Stop();
            if (_query.EventClassName == "__InstanceCreationEvent")
            {
                SimulatedDongle.Plugged += OnDongle;
            }
            else if (_query.EventClassName == "__InstanceDeletionEvent")
            {
                SimulatedDongle.Unplugged += OnDongle;
            }
        }

        public void Stop()
        {
            SimulatedDongle.Plugged -= OnDongle;
            SimulatedDongle.Unplugged -= OnDongle;
        }

        private void OnDongle(object sender, EventArgs e)
        {
            EventArrived?.Invoke(this, new EventArrivedEventArgs());
        }
    }
}
