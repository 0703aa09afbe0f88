/*
 * Front end for the HID layer. It opens a device either by VID/PID with report IDs or usage pages,
 * or by scanning device indices for one that a caller's check accepts. It forwards vendor commands
 * to VendorCmdSender, passing the retry count from the last OpenHid call. USB insert and remove
 * callbacks are registered with DetectUSB.
 */
using CmdToolSet.ToolSet.Basic;
using System;
using System.Management;

namespace CmdToolSet.ToolSet
{
	public class VendorCmdManagerImp
	{
		/// <summary>
		/// The scan tries device indices 0 to 19.
		/// </summary>
		private const byte HID_MAX_DEVICE = 20;
		private readonly HidCmd _hidCmd;
		private readonly VendorCmdSender _vendorCmdSender;
		private readonly DetectUSB _detectUsb;
		/// <summary>
		/// Only the OpenHid overloads set this value. After a detect-only open it stays at its
		/// default of 0.
		/// </summary>
		private UInt32 _retryCnt;

		public VendorCmdManagerImp(HidCmd hidCmd, DetectUSB detectUsb, VendorCmdSender vendorCmdSender)
		{
			_hidCmd = hidCmd;
			_detectUsb = detectUsb;
			_vendorCmdSender = vendorCmdSender;
		}

		public bool OpenHid(UInt32 vid, UInt32 pid, byte inputReportId, byte outputReportId, byte featureReportId, UInt32 retryCnt)
		{
			_retryCnt = retryCnt;
			return _hidCmd.OpenHid(vid, pid, inputReportId, outputReportId, featureReportId);
		}

		public bool OpenHid(UInt32 vid,
			UInt32 pid,
			ushort usagePageIn,
			ushort usageIn,
			ushort usagePageOut,
			ushort usageOut,
			ushort usagePageFeature,
			ushort usageFeature,
			UInt32 retryCnt)
		{
			_retryCnt = retryCnt;
			return _hidCmd.OpenHid(vid, pid, usagePageIn, usageIn, usagePageOut, usageOut, usagePageFeature, usageFeature);
		}

		public void CloseHid()
		{
			_hidCmd.CloaseHid();
		}

		public void SetAddUSB_CB(EventArrivedEventHandler usbInsertHandler)
		{
			_detectUsb.AddInsetUSBHandler(usbInsertHandler);
		}

		public void SetRemoveUSB_CB(EventArrivedEventHandler usbRemovedHandler)
		{
			_detectUsb.AddRemoveUSBHandler(usbRemovedHandler);
		}

		/// <summary>
		/// Returns the first index whose feature handle can be set up and that chkFunc accepts, and
		/// leaves that device open. chkFunc runs while the candidate is open, so it can send
		/// commands to it. A rejected candidate is closed before the next index is tried. 0xFF
		/// means no device matched.
		/// </summary>
		public unsafe byte DetectDongle(Func<bool> chkFunc)
		{
			byte hidDev = 0;
			void* hidIn;

			do
			{
				if (_hidCmd.OpenHid(hidDev, &hidIn))
				{
					if (_hidCmd.SetupFeatureHandle(hidIn) && chkFunc.Invoke())
					{
						return hidDev;
					}
					_hidCmd.CloaseHid();
				}
				hidDev++;
			}
			while (hidDev < HID_MAX_DEVICE);

			// Closes again after a failed scan, so no handle is left open.
			_hidCmd.CloaseHid();
			return 0xFF;
		}

		/// <summary>
		/// Tries only the given index. On success the device is left open for later commands; a
		/// rejected device is closed.
		/// </summary>
		public unsafe bool DetectSpecificDongle(byte idx, Func<bool> chkFunc)
		{
			void* hidIn;
			if (_hidCmd.OpenHid(idx, &hidIn))
			{
				if (_hidCmd.SetupFeatureHandle(hidIn) && chkFunc.Invoke())
				{
					return true;
				}
				_hidCmd.CloaseHid();
			}
			return false;
		}

		public bool SendVendorCmd(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, ref byte[] readBuf, byte readSz)
		{
			return _vendorCmdSender.SendVendorCmd(target, cmdCode, writeBuf, writeSz, ref readBuf, readSz, _retryCnt);
		}

		public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode, byte[] writeBuf, byte writeSz, ref byte[] readBuf, byte readSz)
		{
			return _vendorCmdSender.SendVendorCmd_IN_OUT(target, cmdCode, writeBuf, writeSz, ref readBuf, readSz, _retryCnt);
		}

		public bool SendVendorCmd(byte target, byte cmdCode, byte[] writeBuf, byte writeSz)
		{
			return _vendorCmdSender.SendVendorCmd(target, cmdCode, writeBuf, writeSz, _retryCnt);
		}

		public bool SendVendorCmd_IN_OUT(byte target, byte cmdCode, byte[] writeBuf, byte writeSz)
		{
			return _vendorCmdSender.SendVendorCmd_IN_OUT(target, cmdCode, writeBuf, writeSz, _retryCnt);
		}

		/// <summary>
		/// Returns 0 when the HID wrapper is null.
		/// </summary>
		public byte GetVendorCmdDataMaxLength()
		{
			return _hidCmd?.HIDGetFeatrueBufSize() ?? 0;
		}
	}
}
