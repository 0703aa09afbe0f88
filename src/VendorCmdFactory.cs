/*
 * Builds and owns one HID command stack. It creates a HID wrapper, a USB detector and a started
 * worker thread, then a sender built on the wrapper and thread, then a manager that combines the
 * wrapper, detector and sender. Close shuts the same three parts down.
 */
using CmdToolSet.ToolSet.Basic;

namespace CmdToolSet.ToolSet
{
	public class VendorCmdFactory
	{
		private readonly VendorCmdSender _vendorCmdSender;
		private readonly DetectUSB _detectUsb;
		private readonly HidCmd _hidCmd;
		private readonly VendorCmdImpThread _vendorCmdThread;
		private readonly VendorCmdManagerImp _vendorCmdMgrImp;

		public VendorCmdFactory()
		{
			_detectUsb = new DetectUSB();
			_hidCmd = new HidCmd();
			_vendorCmdThread = new VendorCmdImpThread();
			// The thread is started before the sender is given it, so the sender can use it as
			// soon as it exists.
			_vendorCmdThread.StartThread();
			//創建發送command的object
			_vendorCmdSender = new VendorCmdSender(_hidCmd, _vendorCmdThread);
			_vendorCmdMgrImp = new VendorCmdManagerImp(_hidCmd, _detectUsb, _vendorCmdSender);
		}

		public VendorCmdManagerImp GetVendorCmdManager_Imp()
		{
			return _vendorCmdMgrImp;
		}

		/// <summary>
		/// Closes the HID device and USB detection first, then stops the worker thread.
		/// </summary>
		public void Close()
		{
			_hidCmd.CloaseHid();
			_detectUsb.Close();
			_vendorCmdThread.StopThread();
		}
	}
}
