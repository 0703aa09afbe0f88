/*
 * Declares byte-packed layouts for 2.4G protocol flash settings: a device access-code section, a
 * dongle section with per-pipe access codes, and a common section with channels plus USB and
 * keyboard settings. One class nests all three sections together. Write-command and read-response
 * classes each put a one-byte setting type before a single section. Read-response classes have the
 * same layout as the matching write classes, so one section layout serves both directions.
 */
using System;
using System.Runtime.InteropServices;

namespace CmdToolSet.ToolSet.Def
{
    public class FlashSettingCmd_def
    {
        public const int FLASH_SETTING_ACCESS_CODE_MAX_SZ = 5;
        public const int FLASH_SETTING_CHANNEL_MAX_SZ = 12;
        /// <summary>
        /// Values are implicit 0, 1 and 2 and take one byte on the wire.
        /// </summary>
        public enum _2_4g_flash_protocol_setting_type_t : byte
        {
            _2_4G_MOUSE_PROTOCOL_FLASH_SETTING,
            DONGLE_PROTOCOL_FLASH_SETTING,
            COMMON_PROTOCOL_FLASH_SETTING
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_device_flash_protocol_setting_t
        {
            /// <summary>
            /// Always marshals as FLASH_SETTING_ACCESS_CODE_MAX_SZ (5) bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_SETTING_ACCESS_CODE_MAX_SZ)]
            public byte[] device_acc_code;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_dongle_flash_protocol_setting_t
        {
            /// <summary>
            /// Pipes 0 and 1 carry full 5-byte codes while pipes 2 to 5 carry one byte each, giving
            /// 5 + 5 + 4 = 14 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_SETTING_ACCESS_CODE_MAX_SZ)]
            public byte[] nac_dongle_p0_acc_code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_SETTING_ACCESS_CODE_MAX_SZ)]
            public byte[] nac_dongle_p1_acc_code;
            public byte nac_dongle_p2_acc_code;
            public byte nac_dongle_p3_acc_code;
            public byte nac_dongle_p4_acc_code;
            public byte nac_dongle_p5_acc_code;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _Usb_related_setting_t
        {
            //common setting
            public UInt16 vid;
            /// <summary>
            /// Four UInt16 fields with no padding under Pack = 1, 8 bytes in all.
            /// </summary>
            public UInt16 pid;
            public UInt16 wakeup_time;
            public UInt16 suspend_time;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _Kb_related_setting_t
        {
            //common setting
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] keyboard_paring_key;
            public byte keybaord_language_setting;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_common_flash_protocol_setting_t
        {
            //common setting
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_SETTING_CHANNEL_MAX_SZ)]
            public byte[] channel;
            public _Usb_related_setting_t usb_setting;
            public _Kb_related_setting_t kb_setting;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_4k_flash_protocol_setting_t
        {
            /// <summary>
            /// Sections follow in the order device, dongle, common, so reordering these fields
            /// changes the byte layout.
            /// </summary>
            public _2_4g_device_flash_protocol_setting_t dev_flash_protocol_setting;
            public _2_4g_dongle_flash_protocol_setting_t dongle_flash_protocol_setting;
            public _2_4g_common_flash_protocol_setting_t common_flash_protocol_setting;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_protocol_dev_flash_setting_write_cmd_param_t
        {
            /// <summary>
            /// The one-byte type comes first, directly followed by the section bytes.
            /// </summary>
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_device_flash_protocol_setting_t dev_flash_protocol_setting;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_protocol_dongle_flash_setting_write_cmd_param_t
        {
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_dongle_flash_protocol_setting_t dongle_flash_protocol_setting;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class _2_4g_protocol_common_flash_setting_write_cmd_param_t
        {
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_common_flash_protocol_setting_t common_flash_protocol_setting;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_2_4g_protocol_dev_flash_setting_read_cmd_param_t
        {
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_device_flash_protocol_setting_t dev_flash_protocol_setting;
        };
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_2_4g_protocol_dongle_flash_setting_read_cmd_param_t
        {
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_dongle_flash_protocol_setting_t dongle_flash_protocol_setting;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_2_4g_protocol_common_flash_setting_read_cmd_param_t
        {
            public _2_4g_flash_protocol_setting_type_t flash_protocol_setting_type;
            public _2_4g_common_flash_protocol_setting_t common_flash_protocol_setting;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_2_4g_device_flash_conn_addr_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public byte[] addr;
        }
    }
}
