/*
 * Declares byte-sized enums and byte-packed layouts for miscellaneous commands: release and model
 * info, per-pipe pairing control and status, passkeys, GPO output, keyboard info, firmware check
 * id, the recent pipe and GPADC readings. With Pack = 1 on every class, field order and size fix
 * the byte layout exactly.
 */
using System;
using CmdToolSet.ToolSet.Def;
using System.Runtime.InteropServices;

namespace CmdToolSet.ToolSet.Def
{
    public class MiscCmd_def
    {
        /// <summary>
        /// One byte each, values 0 to 3.
        /// </summary>
        public enum Dongle_sc_pair_mode_t : byte
        {
            DONGLE_PAIR_MODE_NONE = 0,
            DONGLE_PAIR_MODE_JUSTWORK = 1,
            DONGLE_PAIR_MODE_PASSKEY = 2,
            DONGLE_PAIR_MODE_TIMEOUT = 3
        }
        public enum Device_type_t : byte
        {
            DEVICE_TYPE_MOUSE = 0,
            DEVICE_TYPE_KEYBOARD = 1,
            DEVICE_TYPE_REMOTE_CTRL = 2,
            /// <summary>
            /// 0xFF marks an unknown device type, apart from the 0 to 2 range.
            /// </summary>
            DEVICE_TYPE_UNKNOW = 0xFF
        }

        public MiscCmd_def() { }
        #region get release info
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_get_release_info_param_t
        {
            public byte ver;
            public byte sub_ver;
            public byte minor_ver;
            public byte build_part;
            public byte yy;
            public byte mm;
            public byte dd;
            /// <summary>
            /// Seven single bytes and then a UInt16 give a 9-byte layout, with chksum at offset 7.
            /// </summary>
            public UInt16 chksum;
        }
        #endregion
        #region set pair mode
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_set_pair_mode_t
        {
            public byte pipe;
            public byte en_pair;
            public byte en_app_gen_passkey;
        }
        #endregion
        #region check pair status
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_chk_pair_st_t
        {
            public byte pipe;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_cmd_chk_pair_st_t
        {
            public byte is_paired;
            public Dongle_sc_pair_mode_t dongle_sc_pair_mode;
            public byte passkey_is_pair_fail;
            public byte passkey_input_cnt;
        }
        #endregion
        #region clr pair pipe data
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_clr_pair_pipe_data_t
        {
            public byte pipe;
        }
        #endregion
        #region gpo operation
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_gpo_operation_t
        {
            public uint pad_num;
            /// <summary>
            /// A Boolean in a marshaled class defaults to a 4-byte Win32 BOOL, so this layout is 4
            /// + 4 = 8 bytes, not 5.
            /// </summary>
            public Boolean gpo_high;
        }

        #endregion
        #region set_kb_info
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_set_kb_info_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] keyboard_paring_key;
            public byte kb_language;
        }
        #endregion
        #region get_kb_info
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_cmd_get_kb_info_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
            public byte[] keyboard_paring_key;
            public byte kb_language;
        }
        #endregion
        #region get_fw_chk_id
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_cmd_get_fw_chk_id_t
        {
            public byte fw_id;
        }
        #endregion
        #region get_recent_pipe
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_cmd_get_recent_pipe_t
        {
            public byte pipe;
        }
        #endregion
        #region Cmd_get_sc_pair_mode_t
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_get_sc_pair_mode_t
        {
            public byte pipe;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_set_pair_passkey_t
        {
            /// <summary>
            /// A single 4-byte unsigned value.
            /// </summary>
            public UInt32 passkey;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_cmd_get_sc_pair_mode_t
        {
            public Dongle_sc_pair_mode_t dongle_sc_pair_mode;
            public Device_type_t dongle_sc_pair_dev_type;
            public UInt32 passkey;
        }
	    #endregion

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Get_model_info_param_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)]
            public byte[] name;
            public byte type;
            public byte target;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ver;
            public UInt16 chksum;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Rsp_get_gpadc_param_t
        {
            public uint gpadc_value;
            public uint full_bat_gpadc_value;
        }
    }
}
