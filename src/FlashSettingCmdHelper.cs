/*
 * Reads and updates the access codes stored in the local dongle's flash setting, through the
 * shared VendorCmdManager. Pipes 0 and 1 each keep a code array of
 * FLASH_SETTING_ACCESS_CODE_MAX_SZ bytes, and pipes 2 to 5 keep one byte each. Each write is
 * read-modify-write: it reads the whole setting, then writes all six values back with only the
 * chosen pipe's value replaced. If that read fails, the write is skipped.
 */
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.FlashSettingCmd_def;

namespace CmdToolSet.ToolSet
{
	public class FlashSettingCmdHelper
	{
		/// <summary>
		/// Every read and write goes through this manager and always targets
		/// Cmd_target_t.LOCAL_DEVICE.
		/// </summary>
		private readonly VendorCmdManager _vendorCmdManager;
		public FlashSettingCmdHelper(VendorCmdManager vendorCmdManager)
		{
			_vendorCmdManager = vendorCmdManager;
		}

		/// <summary>
		/// Copies p0P1AccessCode.Length bytes from the stored code, so the caller's array must be
		/// no longer than 5 bytes. Returns false without reading when pipeAccessCode is above 1.
		/// </summary>
		public bool FlashSetting_load_dongle_p0_p1_access_code(byte pipeAccessCode, ref byte[] p0P1AccessCode)
		{
			if (pipeAccessCode > 1)
				return false;

			// The device returns all six values in one read, so buffers for every pipe are needed
			// even though only one code is copied out.
			byte[] p0Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p1Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			// These receive the single-byte codes of pipes 2 to 5, which this method throws away.
			byte p2 = 0,
				p3 = 0,
				p4 = 0,
				p5 = 0;

			bool ret = _vendorCmdManager.Read_Dongle_Flash_Setting(
				Cmd_target_t.LOCAL_DEVICE,
				ref p0Code,
				ref p1Code,
				ref p2,
				ref p3,
				ref p4,
				ref p5);
			if (ret)
			{
				// Pipe 0 copies from the first array and pipe 1 from the second. Nothing is copied
				// when the read fails, so the caller's array is left as it was.
				if (pipeAccessCode == 0)
				{
					System.Array.Copy(p0Code, p0P1AccessCode, p0P1AccessCode.Length);
					return ret;
				}
				if (pipeAccessCode == 1)
					System.Array.Copy(p1Code, p0P1AccessCode, p0P1AccessCode.Length);
			}
			return ret;
		}

		/// <summary>
		/// Gives back the single byte for pipes 2 to 5. A pipe below 2 returns false before the
		/// device is read.
		/// </summary>
		public bool FlashSetting_load_dongle_p2_to_p5_access_code(byte pipeAccessCode, ref byte p2ToP5AccessCode)
		{
			if (pipeAccessCode < 2)
				return false;

			byte[] p0Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p1Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			// Slot k holds pipe k+2, so the four ref arguments fill pipes 2, 3, 4 and 5 in that
			// order.
			byte[] p2_p5Code = new byte[4];

			bool ret = _vendorCmdManager.Read_Dongle_Flash_Setting(
				Cmd_target_t.LOCAL_DEVICE,
				ref p0Code,
				ref p1Code,
				ref p2_p5Code[0],
				ref p2_p5Code[1],
				ref p2_p5Code[2],
				ref p2_p5Code[3]);
			if (ret)
				p2ToP5AccessCode = p2_p5Code[pipeAccessCode - 2];
			return ret;
		}

		/// <summary>
		/// Replaces the code of pipe 0 or 1 with the caller's array and keeps the other five values
		/// as stored.
		/// </summary>
		public bool FlashSetting_write_dongle_p0_p1_access_code(byte pipeAccessCode, byte[] p0P1AccessCode)
		{
			if (pipeAccessCode > 1)
				return false;

			byte[] p0Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p1Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p2_p5Code = new byte[4];

			// The current setting has to be read first, because the write call always sends all
			// six values.
			bool ret = _vendorCmdManager.Read_Dongle_Flash_Setting(
				Cmd_target_t.LOCAL_DEVICE,
				ref p0Code,
				ref p1Code,
				ref p2_p5Code[0],
				ref p2_p5Code[1],
				ref p2_p5Code[2],
				ref p2_p5Code[3]);
			if (!ret)
				return false;
			// For pipe 0, the new array takes the first slot and the stored p1Code is sent back
			// unchanged. The branch for pipe 1 mirrors this.
			if (pipeAccessCode == 0)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0P1AccessCode,
					p1Code,
					p2_p5Code[0],
					p2_p5Code[1],
					p2_p5Code[2],
					p2_p5Code[3]);
			else if (pipeAccessCode == 1)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0Code,
					p0P1AccessCode,
					p2_p5Code[0],
					p2_p5Code[1],
					p2_p5Code[2],
					p2_p5Code[3]);
			return ret;
		}

		/// <summary>
		/// Replaces one single-byte code among pipes 2 to 5 and keeps the other values as stored.
		/// </summary>
		public bool FlashSetting_write_dongle_p2_to_p5_access_code(byte pipeAccessCode, byte p2ToP5AccessCode)
		{
			if (pipeAccessCode < 2)
				return false;

			byte[] p0Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p1Code = new byte[FLASH_SETTING_ACCESS_CODE_MAX_SZ];
			byte[] p2_p5Code = new byte[4];

			bool ret = _vendorCmdManager.Read_Dongle_Flash_Setting(
				Cmd_target_t.LOCAL_DEVICE,
				ref p0Code,
				ref p1Code,
				ref p2_p5Code[0],
				ref p2_p5Code[1],
				ref p2_p5Code[2],
				ref p2_p5Code[3]);
			if (!ret)
				return false;
			// Each branch puts the new byte in the argument slot for its pipe and sends the stored
			// values in all other slots.
			if (pipeAccessCode == 2)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0Code,
					p1Code,
					p2ToP5AccessCode,
					p2_p5Code[1],
					p2_p5Code[2],
					p2_p5Code[3]);
			else if (pipeAccessCode == 3)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0Code,
					p1Code,
					p2_p5Code[0],
					p2ToP5AccessCode,
					p2_p5Code[2],
					p2_p5Code[3]);
			else if (pipeAccessCode == 4)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0Code,
					p1Code,
					p2_p5Code[0],
					p2_p5Code[1],
					p2ToP5AccessCode,
					p2_p5Code[3]);
			else if (pipeAccessCode == 5)
				ret = _vendorCmdManager.Write_Dongle_Flash_Setting(
					Cmd_target_t.LOCAL_DEVICE,
					p0Code,
					p1Code,
					p2_p5Code[0],
					p2_p5Code[1],
					p2_p5Code[2],
					p2ToP5AccessCode);
			return ret;
		}
	}
}
