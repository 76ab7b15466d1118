using System;

namespace GraphicsCard {
    /// <summary>
    /// The limits a card accepts: clock offsets in Hz, temperatures in degrees, power in per cent
    /// and fan levels in per cent.
    /// </summary>
    public struct OverclockRange {
        public Int64 core_clock_min;
        public Int64 core_clock_max;
        public UInt32 core_temperature_default;
        public UInt32 core_temperature_min;
        public UInt32 core_temperature_max;
        public Int64 memory_clock_min;
        public Int64 memory_clock_max;
        public UInt32 memory_temperature_default;
        public UInt32 memory_temperature_min;
        public UInt32 memory_temperature_max;
        public UInt32 card_power_default;
        public UInt32 card_power_min;
        public UInt32 card_power_max;
        public UInt32 fan_speed_min;
        public UInt32 fan_speed_max;
    }
}
