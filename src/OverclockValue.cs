using System;

namespace GraphicsCard {
    /// <summary>
    /// The settings in force, in the units Overclock applies: clock offsets in Hz, temperature
    /// limit in degrees, power limit in per cent, fan speed in per cent with 0 for automatic.
    /// </summary>
    public struct OverclockValue {
        public Int64 core_clock;
        public Int32 core_voltage;
        public Int64 memory_clock;
        public Int32 memory_voltage;
        public Int32 core_temperature;
        public Int32 card_power;
        public Int32 fan_speed;
    }
}
