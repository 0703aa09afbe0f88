/*
 * Declares the byte-sized codes and marshalable layouts for vendor commands carried in HID
 * reports: the command opcodes, where a command came from, which device it targets, and the
 * response status. The header classes use sequential layout with only byte-sized fields, so a
 * command header and a response header are each four bytes. The command header starts with its
 * checksum, while the response header has no checksum and carries the status in its second byte
 * instead. Hid_cmd_t puts the header first, then the target byte, then the parameter block.
 */
using System.Runtime.InteropServices;

namespace CmdToolSet.ToolSet.Def
{
    public class BasicCmd_def
    {
        /// <summary>
        /// Size of the marshaled parameter block in Hid_cmd_t. VendorCmdManager also derives its
        /// dev-conn flash write chunk sizes from it: a quarter (16 bytes) for the local device and
        /// an eighth (8 bytes) for a peer.
        /// </summary>
        public const int MAX_BUF_SIZE = 64;

        /// <summary>
        /// These byte values go into cmd_code of both header classes. The codes come in groups with
        /// unassigned gaps between them, and casting a byte that is not listed to this type does
        /// not throw.
        /// </summary>
        public enum Usb_cmd_code_t : byte
        {
            USB_CMD_UNKNOW = 0x00,
            USB_CMD_READ_REG = 0x01,
            USB_CMD_WRITE_REG = 0x02,
            USB_CMD_READ_AMB = 0x03,
            USB_CMD_WRITE_AMB = 0x04,
            USB_CMD_FLASH_PROFILE_READ = 0x05,
            USB_CMD_FLASH_PROFILE_WRITE = 0x06,
            USB_CMD_FLASH_SETTING_READ = 0x07,
            USB_CMD_FLASH_SETTING_WRITE = 0x08,
            
            USB_CMD_FLASH_DEV_CONN_PROFILE_READ = 0x09,
            USB_CMD_FLASH_DEV_CONN_PROFILE_WRITE = 0x0A,
            USB_CMD_FLASH_DEV_CONN_ADDR_READ = 0x0B,
            
            USB_CMD_NOTIFY_REMOTE_DEV_CMD_SEND = 0x1A,
            USB_CMD_NOTIFY_REMOTE_DEV_CMD_END = 0x1B,
            
            USB_CMD_DTM_TRANSMITTER_MODE = 0x20,
            USB_CMD_DTM_RECEIVER_MODE = 0x21,
            USB_CMD_DTM_STOP_MODE = 0x22,

            USB_CMD_GET_RELEASE_INFO = 0x30,
            USB_CMD_SET_PAIR_MODE = 0x31,
            USB_CMD_CHK_PAIR_ST = 0x32,
            USB_CMD_GET_FW_CHK_ID = 0x33,

            USB_CMD_GET_FW_RECENT_PIPE = 0x34,
            USB_CMD_CLR_PAIR_PIPE = 0x35,
            USB_CMD_GPO_OPERATION = 0x36,
            USB_CMD_GET_GPADC = 0x37,
            USB_CMD_GET_SC_PAIR_MODE = 0x38,
            USB_CMD_SET_SC_PAIR_PASSKEY = 0x39,

            USB_CMD_SET_BOOT_MODE = 0x50,
            USB_CMD_SET_SYS_RESET = 0x51,

            USB_CMD_RSSI = 0x61,
            USB_CMD_AES_KEY_UPDATE = 0x62,
            USB_CMD_AES_KEY_RESET = 0x63,
            USB_CMD_AES_KEY_PAIRNG = 0x64,

            USB_CMD_OTA = 0x65,
            USB_CMD_SEND_OTA = 0x66,
            USB_CMD_SYNC_MODEL_INFO = 0x67,
            USB_CMD_KB_LED_ST_UPDATE = 0x68,
            USB_CMD_GET_KB_INFO = 0x69, // 2.4G dongle get kb info
            USB_CMD_SET_KB_INFO = 0x6a, // 2.4G dongle set kb info
            USB_CMD_MOUSE_USB_PROTO_UPDATE = 0x6b,  //update mouse device USB protocol status
        }

        /// <summary>
        /// Each value is a single distinct bit. The source values sit in the upper nibble and the
        /// two peer values in the low bits, so no two of them overlap.
        /// </summary>
        public enum Cmd_type_t : byte
        {
            CMD_FROM_UART = 0x10,
            CMD_FROM_USB = 0x20,
            CMD_FROM_RF = 0x40,
            CMD_RSP_FROM_RF = 0x80,
            CMD_PEER_DEVICE0 = 0x01,
            CMD_PEER_DEVICE1 = 0x02,
        }
        
        public enum Cmd_target_t : byte
        {
            /// <summary>
            /// Zero marks the local device. VendorCmdManager treats every other value as a peer and
            /// notifies it before flash profile access.
            /// </summary>
            LOCAL_DEVICE = 0x00,
            PEER_DEVICE_0 = 0x01,
            PEER_DEVICE_1 = 0x02,
            PEER_DEVICE_2 = 0x03,
            PEER_DEVICE_3 = 0x04,
            PEER_DEVICE_4 = 0x05,
        }
        
        public enum Cmd_rsp_status_t : byte
        {
            CMD_RSP_SUCCESS = 0,
            CMD_RSP_FAIL = 1,
            CMD_RSP_WAIT = 2,
        }

        [StructLayout(LayoutKind.Sequential)]
        public class Hid_cmd_header_t
        {
            public byte checksum; // header + content
            public Usb_cmd_code_t cmd_code;
            public byte param_len;
            public byte hid_cmd_sn; // hid command sequence number
        }

        [StructLayout(LayoutKind.Sequential)]
        public class Hid_cmd_t
        {
            public Hid_cmd_header_t hid_cmd_header;
            public Cmd_target_t target; // local device, peer device 1, peer device 2
            /// <summary>
            /// ByValArray makes hid_cmd_param a fixed 64-byte inline block when marshaled, whatever
            /// param_len says.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_BUF_SIZE)]
            public byte[] hid_cmd_param;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class Hid_cmd_rsp_header_t
        {
            public Usb_cmd_code_t cmd_code;
            public Cmd_rsp_status_t rsp_status; // please reference BasicCmd_def.Cmd_rsp_status_t
            public byte param_len;
            public byte hid_cmd_sn; // hid command sequence number
        }
    }
}
