/*
 * Plain per-channel record of an index, two AD/pre-voltage pairs and four-slot arrays of voltage
 * and current readings.
 */
namespace ModuleCali {
    public class ChannelInfo6414 {
        public int Index = 0;
        public ushort ADPreVoltage1 = 0;
        public ushort PreVoltage1 = 0;
        public ushort ADPreVoltage2 = 0;
        public ushort PreVoltage2 = 0;
        /// <summary>
        /// Each array is fixed at four entries.
        /// </summary>
        public ushort[] ADVoltage = new ushort[4] { 0, 0, 0, 0};
        public ushort[] _2ndVoltage = new ushort[4] { 0, 0, 0, 0 };

        public ushort[] ADCurrent = new ushort[4] { 0, 0, 0, 0 };
        public ushort[] Current = new ushort[4] { 0, 0, 0, 0 };
    }
}
