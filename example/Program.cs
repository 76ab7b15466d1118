/*
 * Reads five optional arguments into one OverclockValue, applies it to each NVIDIA card when
 * arguments were given, then refreshes and prints each card's readings, range and settings. The
 * exit code is 2 for bad arguments, 1 when the card list comes back null, and 0 otherwise,
 * including when the list is empty.
 */
using System;
using System.Collections.Generic;
using GraphicsCard;

namespace Example
{
    /// <summary>
    /// Prints every NVIDIA card with its readings, overclock range and settings. Given five
    /// arguments, core offset MHz, memory offset MHz, power limit per cent, temperature limit in
    /// degrees and fan per cent (0 for automatic), each a number or - to leave it unchanged, it
    /// first applies them to every card.
    /// </summary>
    static class Program
    {
        static int Main(String[] args)
        {
            OverclockValue value = new OverclockValue();
            // With no arguments the program only prints. Parse runs only when some arguments were
            // given, so the usage line means a wrong count or a value that is neither a number nor
            // -.
            if (args.Length != 0 && !Parse(args, ref value))
            {
                Console.Error.WriteLine("usage: Example [core_offset_mhz memory_offset_mhz power_percent temperature_limit fan_percent], each a number or -");
                return 2;
            }
            List<NvidiaCard> cards = NvidiaCard.CreateNvidiaCardList();
            // A null list, not an empty one, means the driver failed to load. An empty list just
            // prints nothing.
            if (cards == null)
            {
                Console.Error.WriteLine("The NVIDIA driver could not be loaded.");
                return 1;
            }
            foreach (NvidiaCard card in cards)
            {
                if (args.Length != 0)
                {
                    card.SetOverclockValue(value);
                    // The readings are refreshed after applying, so the now line reflects the new
                    // offsets and fan level.
                    card.RefreshCardInfo();
                }
                // Reads back the settings in force, so fields given as - print the card's actual
                // values instead of the marker numbers.
                card.RefreshOverclockValue();
                Print(card);
            }
            return 0;
        }

        /// <summary>
        /// A "-" gives the marker with which Overclock leaves that setting unchanged.
        /// </summary>
        static Boolean Parse(String[] args, ref OverclockValue value)
        {
            Int32[] numbers = new Int32[5];
            if (args.Length != numbers.Length)
            {
                return false;
            }
            for (int i = 0; i < numbers.Length; ++i)
            {
                // A - skips parsing and leaves numbers[i] at 0, and the lines below replace it
                // with a marker.
                if (args[i] != "-" && !Int32.TryParse(args[i], out numbers[i]))
                {
                    return false;
                }
            }
            // Offsets are given in MHz and stored in Hz; the 1000000L makes the product Int64, so
            // 4000 gives 4000000000 without Int32 overflow. The markers differ per field, so a
            // typed 0 for power or temperature also leaves that setting unchanged, while a typed 0
            // for fan means automatic.
            value.core_clock = args[0] == "-" ? Int64.MinValue : numbers[0] * 1000000L;
            value.memory_clock = args[1] == "-" ? Int64.MaxValue : numbers[1] * 1000000L;
            value.card_power = args[2] == "-" ? 0 : numbers[2];
            value.core_temperature = args[3] == "-" ? 0 : numbers[3];
            value.fan_speed = args[4] == "-" ? -1 : numbers[4];
            return true;
        }

        static void Print(NvidiaCard card)
        {
            CardInfo info = card.GetCardInfo();
            OverclockRange range = card.overclock_range;
            OverclockValue value = card.overclock_value;
            // Integer division truncates: bytes over 1048576 give whole MiB, and Hz over 1000000
            // give whole MHz.
            Console.WriteLine($"{card.uuid}  {card.model}  {card.memory_size / 1048576} MiB");
            Console.WriteLine($"  now:      core {info.core_clock / 1000000} MHz {info.core_temperature} C, memory {info.memory_clock / 1000000} MHz {info.memory_temperature} C"
                + $", {info.memory_used / 1048576} MiB used, power {info.card_power} mW, fan {info.fan_speed} RPM {info.fan_percent} %");
            Console.WriteLine($"  range:    core offset {range.core_clock_min / 1000000}..{range.core_clock_max / 1000000} MHz"
                + $", memory offset {range.memory_clock_min / 1000000}..{range.memory_clock_max / 1000000} MHz"
                + $", temperature limit {range.core_temperature_min}..{range.core_temperature_max} C (default {range.core_temperature_default})"
                + $", memory {range.memory_temperature_min}..{range.memory_temperature_max} C (default {range.memory_temperature_default})"
                + $", power limit {range.card_power_min}..{range.card_power_max} % (default {range.card_power_default})"
                + $", fan {range.fan_speed_min}..{range.fan_speed_max} %");
            Console.WriteLine($"  settings: core offset {value.core_clock / 1000000} MHz, memory offset {value.memory_clock / 1000000} MHz"
                + $", temperature limit {value.core_temperature} C, power limit {value.card_power} %"
                + $", fan {(value.fan_speed == 0 ? "automatic" : value.fan_speed + " %")}");
        }
    }
}
