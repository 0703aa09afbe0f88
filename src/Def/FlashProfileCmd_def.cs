/*
 * Declares byte-packed layouts for reading and writing a flash profile region by offset and
 * length, with data in fixed FLASH_PROFILE_MAX_SZ-byte arrays.
 */
using System.Runtime.InteropServices;
using CmdToolSet.ToolSet.Cmd;

namespace CmdToolSet.ToolSet.Def
{
    public class FlashProfileCmd_def
    {
        public const int FLASH_PROFILE_MAX_SZ = 16;
        public const int FLASH_PROFLEI_MAX_REMOTE_WRITE_SZ = 8;
        public FlashProfileCmd_def() { 
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Flash_profile_read_param_t
        {
            public uint offset;
            public uint len;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Flash_profile_write_param_t
        {
            public uint offset;
            public uint len;
            /// <summary>
            /// buf always marshals as 16 bytes whatever len holds, making the write param 4 + 4 +
            /// 16 = 24 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_PROFILE_MAX_SZ)]
            public byte[] buf;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Flash_profile_read_rsp_param_t
        {
            /// <summary>
            /// The data comes before its length byte here, giving 16 + 1 = 17 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = FLASH_PROFILE_MAX_SZ)]
            public byte[] buf;
            public byte len;
        }
    }
}
