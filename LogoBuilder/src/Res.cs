/*
 * Fixed file names that the program reads and writes.
 */
namespace LogoBuilder
{
    static class Res
    {
        public const string FLASHBIN = "logo.bin";
        public const string BOOTLOGOFILE = "boot_logo";
        public const string LOGOFILENAME = "boot_logo.png";
    }
}
