/*
 * Wraps the three direct-test-mode commands (start transmitter, start receiver, stop) as calls
 * into BasicCmd.SendCmd_No_rsp_Template, so none of them reads back a response body. Where a
 * method has parameters, it builds a struct inside a callback, serializes it with
 * ByteStructTransformer, and hands the callback to the template with the target, command code and
 * transfer type. Each method returns the template's bool. The only state is the vendor command
 * manager supplied at construction, which every call shares.
 */
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.DtmCmd_def;

namespace CmdToolSet.ToolSet.Cmd
{
    internal class DtmCmd
    {
        /// <summary>
        /// Stored once at construction and passed to every template call, so all commands from one
        /// instance go through the same manager.
        /// </summary>
        private readonly VendorCmdManagerImp m_vendorcmdManager_imp;

        public DtmCmd(VendorCmdManagerImp vendorcmdManager_imp)
        {
            m_vendorcmdManager_imp = vendorcmdManager_imp;
        }

        public bool Start_DTM_Transmitter_Mode(BasicCmd_def.Cmd_target_t target,
            DtmCmd_def.Evravio_tx_mode_t _tx_mode, byte rf_channel, byte _len,
            DtmCmd_def.Evravio_tx_payload_t _payload, DtmCmd_def.Evravio_trx_phy_t _phymode, DtmCmd_def.Rf_tx_power_t power,
            uint transfer_type)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // The byte layout follows the field order of this struct, not the order of the
                    // method's parameters; rf_channel lands in channel and power in tx_power.
                    var w = new DtmCmd_def.Cmd_dtm_test_transmitter_mode_param_t
                    {
                        tx_mode = _tx_mode,
                        channel = rf_channel,
                        len = _len,
                        payload = _payload,
                        phy_mode = _phymode,
                        tx_power = power
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_DTM_TRANSMITTER_MODE,
                transferType: transfer_type
            );
        }

        public bool Start_DTM_Receiver_Mode(BasicCmd_def.Cmd_target_t target, byte rf_channel,
            DtmCmd_def.Evravio_trx_phy_t _phy_mode, uint transfer_type)
        {
            return BasicCmd.SendCmd_No_rsp_Template(
                FillBufFunc: () =>
                {
                    // Reception sends only PHY and channel; unlike the transmitter struct, it has
                    // no length, payload pattern or power field.
                    var w = new DtmCmd_def.cmd_dtm_test_receiver_mode_param_t
                    {
                        phy_mode = _phy_mode,
                        channel = rf_channel
                    };
                    return ByteStructTransformer.StructToBytes(w);
                },
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_DTM_RECEIVER_MODE,
                transferType: transfer_type
            );
        }

        public bool Stop_DTM_Mode(BasicCmd_def.Cmd_target_t target, uint transfer_type)
        {
            // No FillBufFunc is passed at all, so the stop command leaves that parameter at the
            // template's default and this class supplies no parameter struct.
            return BasicCmd.SendCmd_No_rsp_Template(
                vendorCmdManagerImp: m_vendorcmdManager_imp,
                target: target,
                usbCmdCode: Usb_cmd_code_t.USB_CMD_DTM_STOP_MODE,
                transferType: transfer_type
            );
        }
    }
}
