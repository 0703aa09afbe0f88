// The host's part: a SimulatedDongle (stubs/) stands in for the plugged 2.4G dongle.
using System;
using CmdToolSet.ToolSet;
using CmdToolSet.ToolSet.Def;
using HIDCtrl;
using static CmdToolSet.ToolSet.Def.BasicCmd_def;

// Runs one host session against a simulated dongle. It hooks the plug and unplug callbacks, plugs
// the dongle, and opens it by vid, pid and usages. It then writes and reads back a register, a
// flash profile and pipe 1's access code, printing each result, and shuts down.
var manager = new VendorCmdManager();
manager.SetAddUSB_CB((sender, e) => Console.WriteLine("USB device plugged"));
manager.SetRemoveUSB_CB((sender, e) => Console.WriteLine("USB device unplugged"));

var dongle = new SimulatedDongle(0x1234, 0x5678)
{
    ReleaseInfo = new byte[] { 1, 2, 3, 4, 26, 12, 14, 0, 0 },
    FwCheckId = 7
};
// Plugging must come before OpenHid, because the HID layer only looks among plugged dongles; it
// also fires the add callback.
dongle.Plug();

if (!manager.OpenHid(0x1234, 0x5678, 0xFF00, 1, 0xFF00, 1, 0xFF00, 1, 3))
{
    Console.WriteLine("no dongle");
    return 1;
}
Console.WriteLine($"max data length: {manager.GetVendorCmdDataMaxLength()}");

var info = new MiscCmd_def.Rsp_get_release_info_param_t();
manager.GetReleaseInfo(Cmd_target_t.LOCAL_DEVICE, ref info, 0);
Console.WriteLine($"release: {info.ver}.{info.sub_ver}.{info.minor_ver}.{info.build_part} 20{info.yy}-{info.mm}-{info.dd}");

manager.WriteReg(Cmd_target_t.LOCAL_DEVICE, Read_Write_Cmd_Def.Cmd_reg_bank_type_t.GPIO_CTRL_BANK, 0x10, 3, new byte[] { 0xA1, 0xB2, 0xC3 }, 0);
byte[] reg = new byte[3];
manager.ReadReg(Cmd_target_t.LOCAL_DEVICE, Read_Write_Cmd_Def.Cmd_reg_bank_type_t.GPIO_CTRL_BANK, 0x10, 3, ref reg, 0);
Console.WriteLine($"register: {BitConverter.ToString(reg)}");

manager.Write_Flash_Profile(Cmd_target_t.LOCAL_DEVICE, 0x20, 4, new byte[] { 0xDE, 0xAD, 0xBE, 0xEF }, 0);
byte[] profile = new byte[4];
manager.Read_Flash_Profile(Cmd_target_t.LOCAL_DEVICE, 0x20, 4, ref profile, 0);
Console.WriteLine($"flash profile: {BitConverter.ToString(profile)}");

var helper = new FlashSettingCmdHelper(manager);
helper.FlashSetting_write_dongle_p0_p1_access_code(1, new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 });
byte[] code = new byte[5];
helper.FlashSetting_load_dongle_p0_p1_access_code(1, ref code);
Console.WriteLine($"pipe 1 access code: {BitConverter.ToString(code)}");

manager.CloseHid();
// Unplug runs before Close so the remove callback still prints; J3_UsbPlugAndUnplug shows that no
// callback fires after Close.
dongle.Unplug();
manager.Close();
return 0;
