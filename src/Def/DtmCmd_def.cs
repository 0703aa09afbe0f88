/*
 * Defines the byte codes and packed parameter layouts for Direct Test Mode radio tests. A
 * transmitter test is set by mode, channel, length, payload pattern, PHY and power, and a receiver
 * test by channel and PHY. Pack = 1 with only byte-sized fields makes the transmitter block six
 * bytes and the receiver block two, laid out in declaration order.
 */
using System.Runtime.InteropServices;

namespace CmdToolSet.ToolSet.Def
{
    public class DtmCmd_def
    {
        /// <summary>
        /// Numbered 0 to 2, separately from the USB opcodes 0x20 to 0x22 that BasicCmd_def uses for
        /// the same three actions.
        /// </summary>
        public enum Cmd_dtm_test_mode_t : byte
        {
            DTM_TEST_TRANSMITTER_MODE = 0x00,
            DTM_TEST_RECEIVER_MODE = 0x01,
            DTM_TEST_STOP = 0x02,
        }

        public enum Evravio_tx_mode_t : byte
        {
            /// <summary>
            /// This enum starts at 1, not 0. VendorCmdManager.DTM_Transmitter_Mode adds 1 to the
            /// caller's byte, so 0 selects MODULATION_MODE and 1 selects CARRIER_MODE.
            /// </summary>
            MODULATION_MODE = 0x01,
            CARRIER_MODE = 0x02
        };

        public enum Evravio_tx_payload_t : byte
        {
            PSEUDO_RANDOM_BIT_SEQUENCE_9 = 0x00,
            ALTERNATING_BITS_11110000 = 0x01,
            ALTERNATING_BITS_10101010 = 0x02,
            PSEUDO_RANDOM_BIT_SEQUENCE_15 = 0x03,
            ALL_1_BITS = 0x04,
            ALL_0_BITS = 0x05,
            ALTERNATING_BITS_00001111 = 0x06,
            ALTERNATING_BITS_0101 = 0x07,
        }

        public enum Evravio_trx_phy_t : byte //for limiting Tx on air baudrate
        {
            PHY_1M = 0x00,
            PHY_2M = 0x01,
        }

        /// <summary>
        /// The values are sequential codes, not dB amounts. VendorCmdManager casts the caller's
        /// byte straight into this type with no range check.
        /// </summary>
        public enum Rf_tx_power_t : byte
        {
            RF_TX_POWER_0_PLUS_DBM = 0x00,
            RF_TX_POWER_4_PLUS_DBM = 0x01,
            RF_TX_POWER_6_PLUS_DBM = 0x02,
            RF_TX_POWER_5_MINU_DBM = 0x03,
            RF_TX_POWER_10_MINU_DBM = 0x04,
            RF_TX_POWER_15_MINU_DBM = 0x05,
            RF_TX_POWER_20_MINU_DBM = 0x06,
            RF_TX_POWER_25_MINU_DBM = 0x07,
            RF_TX_POWER_30_MINU_DBM = 0x08,
        }

        /// <summary>
        /// Field order is the wire order: mode, channel, length, payload, PHY, power, one byte
        /// each.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class Cmd_dtm_test_transmitter_mode_param_t
        {
            public Evravio_tx_mode_t tx_mode;
            public byte channel; // (N-2402)/2
            public byte len; // bytes
            public Evravio_tx_payload_t payload; //for Evravio_tx_mode_t::MODULATION_MODE
            public Evravio_trx_phy_t phy_mode; //for limiting Tx baudrate  
            public Rf_tx_power_t tx_power;
        }

        /// <summary>
        /// Two bytes in total: channel first, then PHY.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public class cmd_dtm_test_receiver_mode_param_t
        {
            public byte channel; // (N-2402)/2
            public Evravio_trx_phy_t phy_mode; //for limiting Rx on air baudrate     
        }
    }
}
