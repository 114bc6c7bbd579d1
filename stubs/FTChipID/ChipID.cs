// Stand-in for the maker's FTChipID library, a managed wrapper over its chip-ID driver, which is
// not served by NuGet and needs the device. The attached devices are the lines of the text file
// named by the environment variable FTCHIPID_DEVICES, one chip ID a line as a signed 32-bit
// decimal number. The file is read afresh on each call, so editing it plays plugging and
// unplugging; with the variable unset no device is attached. A missing file or a line that is not
// a number throws, as the real library throws when a device fails.
using System;
using System.Globalization;
using System.IO;

namespace FTChipID
{
    public static class ChipID
    {
        public static void GetNumDevices(ref int devNumber)
        {
            devNumber = ReadDevices().Length;
        }

        public static void GetDeviceChipID(int devIndex, ref int chipIdBuffer)
        {
            chipIdBuffer = int.Parse(ReadDevices()[devIndex], CultureInfo.InvariantCulture);
        }

        private static string[] ReadDevices()
        {
            string path = Environment.GetEnvironmentVariable("FTCHIPID_DEVICES");
            return path == null ? new string[0] : File.ReadAllLines(path);
        }
    }
}
