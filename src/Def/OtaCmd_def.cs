/*
 * Declares opcodes, result and response codes, and marshaled layouts for the OTA firmware
 * exchange. The generic command frame carries a code, sequence number, data length and data bytes,
 * and the response frame carries a response code and data bytes. Both come in OTA_DATA_MAX_LEN and
 * OTA_DATA_MAX_LEN_LONG data sizes. Packed payload classes give the byte layout for single
 * opcodes. One static field holds a spec check result that every user of the class shares.
 */
using System;
using System.Runtime.InteropServices;
using CmdToolSet.ToolSet.Cmd;

namespace CmdToolSet.ToolSet.Def
{


    public class OtaCmd_def
    {
        public const int OTA_DATA_MAX_LEN = 25;
        public const int OTA_DATA_MAX_LEN_LONG = 55;
        /// <summary>
        /// Values are explicit and not contiguous: 0x10 and 0x11, then 0x16 through 0x2B, then 0x40
        /// through 0x44.
        /// </summary>
        public enum Ota_cmd_opcode_t : byte
        {
            CMD_FW_OTA_INIT = 0x10,
            CMD_FW_SET_ADDRESS = 0x11,
            CMD_FW_ERASE = 0x16,
            CMD_FW_WRITE = 0x17,
            CMD_FW_UPGRADE = 0x18,
            CMD_FW_SECTOR_ERASE = 0x19,
            CMD_FW_FAST_WRITE_SET = 0x20,
            CMD_FW_UPDATE_CONN_PARAM = 0x21,
            CMD_FW_MCU_RESET = 0x22,
            CMD_FW_GET_INFO = 0x23,
            CMD_FW_GET_ATT_MTU = 0x24,
            CMD_FW_OBJECT_CREATE = 0x25,
            CMD_FW_EXECUTE = 0x26,
            CMD_FW_OTA_INIT_NEW = 0x27,
            CMD_FW_RETRANSMIT = 0x28,
            CMD_FW_OTA_DISCONNECT = 0x29,
            CMD_FW_OTA_GET_NUM_OF_MODEL = 0x2A,
            CMD_FW_OTA_GET_MODEL = 0x2B,
            CMD_FW_CONTENT = 0x40,
            CMD_FW_CRC_CHECK = 0x41,
            CMD_FW_INIT_NEW_CHECK = 0x42,
            CMD_FW_DEVICE_SCAN = 0x43,
            CMD_FW_PRECEDING = 0x44,
        }

        public enum Ota_cmd_result : byte
        {
            SUCCESS = 0x00,
            FAIL = 0x01,
            RETRANSMIT = 0x02,
        }

        public enum Ota_process_setting : byte
        {
            OTA_MAIN_FW = 0,
            OTA_HELPER_FW = 1,
            OTA_EXTERNAL_RESOURCE = 2,
            OTA_4K_SETTING = 3,
            OTA_PROFILE = 4,
        }
        public enum Rsp_ota_code_t : byte
        {
            ota_rsp_ok = 0,
            ota_rsp_finish = 1,
            ota_rsp_fail = 2,
            ota_rsp_code_error = 3,
            ota_rsp_write_pkg_len_error = 4,
            ota_rsp_write_pkg_total_size_error = 5,
            ota_rsp_read_pkg_len_error = 6,
        }

        /// <summary>
        /// No Pack is set, but every field is byte-aligned, so this is still 1 + 25 = 26 bytes with
        /// no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class Rsp_ota_param_t
        {
            public Rsp_ota_code_t rsp_code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OTA_DATA_MAX_LEN)]
            public byte[] rsp_data_buf;
        };
        /// <summary>
        /// A struct without StructLayout defaults to sequential layout in C#. All fields are bytes,
        /// so it marshals as 3 + 25 = 28 bytes.
        /// </summary>
        public struct Cmd_ota_param_t
        {
            public byte cmd_code;
            public byte cmd_sn;
            public byte cmd_data_length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OTA_DATA_MAX_LEN)]
            public byte[] cmd_data_buf;
        };

        [StructLayout(LayoutKind.Sequential)]
        public class Rsp_ota_param_t_long
        {
            public Rsp_ota_code_t rsp_code;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OTA_DATA_MAX_LEN_LONG)]
            public byte[] rsp_data_buf;
        };
        public struct Cmd_ota_param_t_long
        {
            public byte cmd_code;
            public byte cmd_sn;
            public byte cmd_data_length;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = OTA_DATA_MAX_LEN_LONG)]
            public byte[] cmd_data_buf;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Ota_cmd_init_new_t
        {
            public Ota_cmd_opcode_t opcode;
            public UInt32 fw_length;
            public Ota_process_setting ota_setting;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Ota_cmd_obj_create_t
        {
            public Ota_cmd_opcode_t opcode;
            public UInt32 fw_addr;
            public UInt32 object_size;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Ota_cmd_crc_check_t
        {
            public Ota_cmd_opcode_t opcode;
            public UInt16 crc;
        };
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Ota_cmd_only_opcode_t
        {
            public Ota_cmd_opcode_t opcode;
            public byte dummy;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Ota_cmd_fw_upgrade_t
        {
            public Ota_cmd_opcode_t opcode;
            public UInt32 fw_length;
            public UInt16 checksum;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ver;
        };

        /// <summary>
        /// Named values run from 1 to 6, and OTA_SPEC_CHECK_MAX_NUM takes the implicit value 7.
        /// </summary>
        public enum Ota_spec_check_result : byte
        {
            OTA_SPEC_CHECK_OK = 1,
            OTA_FW_OUT_OF_BOUNDS = 2,
            OTA_PROCESS_ILLEGAL = 3,
            OTA_RECONNECT = 4,
            OTA_FW_IMG_VERSION_ERROR = 5,
            OTA_DEVICE_LOW_BATTERY = 6,

            OTA_SPEC_CHECK_MAX_NUM,
        };
        /// <summary>
        /// This is static, so every user reads and writes the same value. Until it is assigned it
        /// holds 0, which matches no named member of the enum.
        /// </summary>
        public static Ota_spec_check_result spec_check_result;
    }
}
