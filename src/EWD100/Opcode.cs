/*
 * Command codes sent to the device, cast to a byte when sent.
 */
namespace EWD100
{
    public enum Opcode : int
    {
        Resistance = 0x10,
        Pt100 = 0x20,
        Pt500 = 0x21,
        Pt1000 = 0x22,
        NTC10K = 0x30,
        NTC100K = 0x31,
        FirmwareVersion = 0xF0,
    }
}
