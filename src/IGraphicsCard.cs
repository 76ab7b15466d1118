using System;

namespace GraphicsCard {
    /// <summary>
    /// The base of a card: identity, the readings a refresh fills, and the overclock range and
    /// settings. Each refresh returns bits that mark the fields it changed.
    /// </summary>
    public abstract class IGraphicsCard {
        public const UInt64 OVERCLOCK_RANGE_FIELD_MEMORY_TEMPERATURE_MAX = 4096UL;
        public const UInt64 OVERCLOCK_RANGE_FIELD_CARD_POWER_DEFAULT = 8192UL;
        public const UInt64 OVERCLOCK_RANGE_FIELD_CARD_POWER_MIN = 16384UL;
        public const UInt64 OVERCLOCK_RANGE_FIELD_CARD_POWER_MAX = 32768UL;
        public const UInt64 OVERCLOCK_RANGE_FIELD_FAN_SPEED_MIN = 65536UL;
        public const UInt64 OVERCLOCK_RANGE_FIELD_FAN_SPEED_MAX = 131072UL;

        public String uuid;
        public String model;
        public Int64 memory_size;

        protected Int64 memory_used;
        protected Int64 core_clock;
        protected Int64 memory_clock;
        protected Int32 core_temperature;
        protected Int32 memory_temperature;
        protected Int32 card_power;
        protected Int32 fan_speed;
        protected Int32 fan_percent;

        public OverclockRange overclock_range;
        public OverclockValue overclock_value;

        protected IGraphicsCard(String uuid) {
            this.uuid = uuid;
        }

        public abstract UInt64 RefreshCardInfo();
        public abstract UInt64 RefreshOverclockRange();
        public abstract UInt64 RefreshOverclockValue();
        protected abstract void Overclock();

        /// <summary>
        /// The readings of the last RefreshCardInfo; the voltages stay 0, since nothing reads them.
        /// </summary>
        public CardInfo GetCardInfo() {
            CardInfo info = new CardInfo();
            info.core_clock = (UInt64)core_clock;
            info.core_temperature = (UInt32)core_temperature;
            info.memory_clock = (UInt64)memory_clock;
            info.memory_temperature = (UInt32)memory_temperature;
            info.card_power = (UInt32)card_power;
            info.fan_speed = (UInt32)fan_speed;
            info.fan_percent = (UInt32)fan_percent;
            info.memory_used = (UInt64)memory_used;
            return info;
        }

        /// <summary>
        /// Stores the value and applies it; each field left at its marker is left unchanged.
        /// </summary>
        public void SetOverclockValue(OverclockValue value) {
            overclock_value = value;
            Overclock();
        }

        /// <summary>
        /// The text before the first zero byte, or the whole buffer when it holds none.
        /// </summary>
        protected static String GetStringFromBuffer(byte[] buffer) {
            int length = Array.IndexOf(buffer, (byte)0);
            return System.Text.Encoding.ASCII.GetString(buffer, 0, length < 0 ? buffer.Length : length);
        }
    }
}
