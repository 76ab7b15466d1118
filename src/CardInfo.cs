/*
 * Plain public record of one graphics card's readings: core and memory clock, temperature and
 * voltage, card power, fan speed and percent, and memory used.
 */
using System;

namespace GraphicsCard {
    public struct CardInfo {
        public UInt64 core_clock;
        public UInt32 core_temperature;
        public UInt32 core_voltage;
        public UInt64 memory_clock;
        public UInt32 memory_temperature;
        public UInt32 memory_voltage;
        public UInt32 card_power;
        public UInt32 fan_speed;
        public UInt32 fan_percent;
        public UInt64 memory_used;
    }
}
