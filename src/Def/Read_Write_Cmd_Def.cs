/*
 * Declares register bank identifiers and layouts for reading and writing registers. A register is
 * addressed either by a bank and an 8-bit address or by a 32-bit address, and data travels in
 * RED_WRITE_REG_MAX_SZ-byte (5-byte) arrays. No class sets Pack, so default alignment applies:
 * byte-only classes have no padding, but the classes with a UInt32 are padded.
 */
using System;
using System.Runtime.InteropServices;
using CmdToolSet.ToolSet.Basic;

namespace CmdToolSet.ToolSet.Def
{
    public class Read_Write_Cmd_Def
    {
        public const int RED_WRITE_REG_MAX_SZ = 5;
        /// <summary>
        /// Banks are numbered implicitly from 0 (USB_BANK) to 50 (SC_7816_CTRL_BANK) and are sent
        /// as one byte, so inserting a member renumbers every member after it.
        /// </summary>
        public  enum Cmd_reg_bank_type_t : byte
        {
            USB_BANK,
            USB_CTRL_BANK,
            GPIO_CTRL_BANK,
            GPIO32_CTRL_BANK,
            SYS_CTRL_BANK,
            SW_INT_CTRL_BANK,
            PAD_CTRL_BANK,
            PMU_CTRL_BANK,
            PAD_MUX_CTRL_BANK,
            CACHE_CTRL_BANK,
            FLASH_CTRL_BANK,
            RFSPI_CTRL_BANK,
            RTC_CTRL_BANK,
            WDT_CTRL_BANK,
            TIMER0_CTRL_BANK,
            TIMER1_CTRL_BANK,
            TIMER2_CTRL_BANK,
            TIMER3_CTRL_BANK,
            TIMER4_CTRL_BANK,
            PWM_LED0_CTRL_BANK,
            PWM_LED1_CTRL_BANK,
            PWM_LED2_CTRL_BANK,
            PWM_LED3_CTRL_BANK,
            PWM_LED4_CTRL_BANK,
            PWM_LED5_CTRL_BANK,
            PWM_LED_ALL_RUN_BANK,
            MAC_CTRL_BANK,
            LLC_CTRL_BANK,
            PAC_CTRL_BANK,
            NAC_CTRL_BANK,
            MODEM_CTRL_BANK,
            TRNG_CTRL_BANK,
            GPADC_CTRL_BANK,
            CAPDET_CTRL_BANK,
            ARBITER_CTRL_BANK,
            ECDH_CTRL_BANK,
            CMAC_CTRL_BANK,
            AAR_CTRL_BANK,
            M2M_CTRL_BANK,
            SERIAL_IF_CTRL_BANK,
            SPI_SLAVE_CTRL_BANK,
            SPI_MASTER_CTRL_BANK,
            I2C_SLAVE_CTRL_BANK,
            I2C_MASTER0_CTRL_BANK,
            UART0_CTRL_BANK,
            UART1_CTRL_BANK,
            UART0_BAUD_CTRL_BANK,
            UART1_BAUD_CTRL_BANK,
            HID_CTRL_BANK,
            IR_CTRL_BANK,
            SC_7816_CTRL_BANK,
        };

        #region cmd read_reg param

        [StructLayout(LayoutKind.Sequential)]
        public class Cmd_read_reg_param_t
        {
            public Cmd_reg_bank_type_t read_bank;
            public byte read_addr;
            public byte read_len;
        };

        [StructLayout(LayoutKind.Sequential)]
        public class Cmd_read_amb_param_t
        {
            public UInt32 read_addr;
            public byte read_len;
        };

        #endregion
        #region rsp read_reg param

        [StructLayout(LayoutKind.Sequential)]
        public class Rsp_read_reg_param_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RED_WRITE_REG_MAX_SZ)]
            public byte[] buf;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class Rsp_read_amb_param_t
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RED_WRITE_REG_MAX_SZ)]
            public byte[] buf;
        }

        #endregion 
        #region write reg
        [StructLayout(LayoutKind.Sequential)]
        public class Cmd_write_reg_param_t
        {
            public Cmd_reg_bank_type_t write_bank;
            public byte write_addr;
            public byte write_len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RED_WRITE_REG_MAX_SZ)]
            public byte[] buf;
        };

        [StructLayout(LayoutKind.Sequential)]
        public class Cmd_write_amb_param_t
        {
            public UInt32 write_addr;
            public byte write_len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RED_WRITE_REG_MAX_SZ)]
            public byte[] buf;
        };
        #endregion
    }
}
