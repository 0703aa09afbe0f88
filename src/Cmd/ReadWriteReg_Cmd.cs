/*
 * Reads and writes device registers and AMB memory by packing a small parameter struct and sending
 * it through BasicCmd's templates over a shared VendorCmdManagerImp. Reads use SendCmd_Template
 * and fill the caller's reply struct through ref; writes use SendCmd_No_rsp_Template and expect no
 * reply. transferType is passed through unchanged in every call.
 */
using System;
using CmdToolSet.ToolSet.Basic;
using CmdToolSet.ToolSet.Def;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;
using static CmdToolSet.ToolSet.Def.Read_Write_Cmd_Def;

namespace CmdToolSet.ToolSet.Cmd
{
    public class ReadWriteReg_Cmd
    {
        private readonly VendorCmdManagerImp _vendorCmdManagerImp;

        public ReadWriteReg_Cmd(VendorCmdManagerImp vendorCmdManagerImp)
        {
            // The manager is kept for every call; this class holds no other state, so calls do not
            // depend on each other.
            _vendorCmdManagerImp = vendorCmdManagerImp;
        }

        /// <summary>
        /// è¯»å–å¯„å­˜å™¨
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="readBank">å¯„å­˜å™¨æ‰€åœ¨å—</param>
        /// <param name="readAdd">å¯„å­˜å™¨åœ°å€</param>
        /// <param name="readLen">è¯»å–é•¿åº¦(byte)</param>
        /// <param name="rsp">è¯»å–çš„buf</param>
        /// <returns>trueæˆåŠŸ,falseå¤±è´¥</returns>
        public bool Read_reg(Cmd_target_t target, Cmd_reg_bank_type_t readBank, byte readAdd, byte readLen, ref Rsp_read_reg_param_t rsp, uint transferType)
        {
            // The builder lambda packs bank, address and length; the reply with its data arrives
            // in rsp, and the method's result is the template's result.
            return BasicCmd.SendCmd_Template(() =>
            {
                return ByteStructTransformer.StructToBytes(new Cmd_read_reg_param_t
                {
                    read_bank = readBank,
                    read_addr = readAdd,
                    read_len = readLen
                });
            }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_READ_REG, ref rsp, transferType);
        }

        /// <summary>
        /// è¯»å–amb
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="readAdd">è¯»å–åœ°å€</param>
        /// <param name="readLen">è¯»å–é•¿åº¦(byte)</param>
        /// <param name="rsp">è¯»å–çš„buf</param>
        /// <returns>trueæˆåŠŸ,falseå¤±è´¥</returns>
        public bool Read_amb(Cmd_target_t target, uint readAdd, byte readLen, ref Rsp_read_amb_param_t rsp, uint transferType)
        {
            // AMB addresses are 32-bit, unlike register addresses, which are a byte within a bank;
            // there is no bank field here.
            return BasicCmd.SendCmd_Template(() =>
            {
                return ByteStructTransformer.StructToBytes(new Cmd_read_amb_param_t
                {
                    read_addr = readAdd,
                    read_len = readLen
                });
            }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_READ_AMB, ref rsp, transferType);
        }

        /// <summary>
        /// å†™å¯„å­˜å™¨
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="writeBank">å¯„å­˜å™¨æ‰€åœ¨å—</param>
        /// <param name="writeAdd">å¯„å­˜å™¨åœ°å€</param>
        /// <param name="writeLen">å†™å…¥é•¿åº¦(byte)</param>
        /// <param name="data">å†™å…¥buf</param>
        /// <returns>trueæˆåŠŸ,falseå¤±è´¥</returns>
        public bool Write_reg(Cmd_target_t target, Cmd_reg_bank_type_t writeBank, byte writeAdd, byte writeLen, byte[] data, uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(() =>
            {
                // buf is always allocated at RED_WRITE_REG_MAX_SZ, so the marshalled packet has a
                // fixed size whatever writeLen is.
                var header = new Cmd_write_reg_param_t
                {
                    write_bank = writeBank,
                    write_addr = writeAdd,
                    write_len = writeLen,
                    buf = new byte[RED_WRITE_REG_MAX_SZ]
                };
                // data must not be null and must hold at most RED_WRITE_REG_MAX_SZ bytes, or
                // CopyTo throws when the builder runs; writeLen is sent as given and is not
                // compared with data.Length.
                data.CopyTo(header.buf, 0);
                return ByteStructTransformer.StructToBytes(header);
            }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_WRITE_REG, transferType);
        }

        /// <summary>
        /// å†™AMB
        /// </summary>
        /// <param name="target">æŒ‡ä»¤ç›®æ ‡</param>
        /// <param name="writeAdd">amb åœ°å€</param>
        /// <param name="writeLen">å†™å…¥é•¿åº¦(byte)</param>
        /// <param name="data">å†™å…¥buf</param>
        /// <returns>trueæˆåŠŸ,falseå¤±è´¥</returns>
        public bool Write_amb(Cmd_target_t target, uint writeAdd, byte writeLen, byte[] data, uint transferType)
        {
            return BasicCmd.SendCmd_No_rsp_Template(() =>
            {
                // Same packing as Write_reg, with a 32-bit address and no bank.
                var header = new Cmd_write_amb_param_t
                {
                    write_addr = writeAdd,
                    write_len = writeLen,
                    buf = new byte[RED_WRITE_REG_MAX_SZ]
                };
                // Same limits on data as in Write_reg: non-null and no longer than
                // RED_WRITE_REG_MAX_SZ.
                data.CopyTo(header.buf, 0);
                return ByteStructTransformer.StructToBytes(header);
            }, _vendorCmdManagerImp, target, Usb_cmd_code_t.USB_CMD_WRITE_AMB, transferType);
        }
    }
}
