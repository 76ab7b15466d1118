/*
 * Checks card listing, readings, overclock range and settings against the GPUs described in
 * gpus.txt, and each test builds a fresh card list. Settings persist from test to test, so tests
 * that change clocks, power or temperature restore the defaults in a finally block. Each expected
 * OverclockValue is compared only after AssertValue has refreshed it from the card.
 */
using System;
using System.Collections.Generic;
using GraphicsCard;
using Xunit;

// The stand-in driver keeps its settings for the life of the process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GraphicsCard.Tests
{
    /// <summary>
    /// Runs the library against the stand-in in stubs/, with the GPUs of gpus.txt beside this file
    /// named by NVSTUB_GPUS. A test that changes a setting puts the file's defaults back.
    /// </summary>
    public class NvidiaCardTests
    {
        /// <summary>
        /// Clocks and offsets are in Hz throughout, so 100 * MHz is 100000000.
        /// </summary>
        const Int64 MHz = 1000000;

        /// <summary>
        /// The index follows listing order, with 0 for Card One and 1 for Card Two. A null list
        /// fails the test at NotNull instead of throwing on the index.
        /// </summary>
        static NvidiaCard Card(int index)
        {
            List<NvidiaCard> cards = NvidiaCard.CreateNvidiaCardList();
            Assert.NotNull(cards);
            return cards[index];
        }

        /// <summary>
        /// The voltages stay 0. Assert.Equal compares every field of the struct, so the read-back
        /// voltages must also be 0 for a match.
        /// </summary>
        static OverclockValue Value(Int64 core_clock, Int64 memory_clock, Int32 card_power, Int32 core_temperature, Int32 fan_speed)
        {
            return new OverclockValue { core_clock = core_clock, memory_clock = memory_clock, card_power = card_power, core_temperature = core_temperature, fan_speed = fan_speed };
        }

        static void AssertValue(OverclockValue expected, NvidiaCard card)
        {
            // SetOverclockValue stores the value as given, markers included, so without this
            // refresh the comparison would only echo the input.
            card.RefreshOverclockValue();
            Assert.Equal(expected, card.overclock_value);
        }

        static void RestoreDefaults(NvidiaCard card)
        {
            // Sets offsets to 0, the power and temperature limits to the card's own range
            // defaults, and the fan to 0 for automatic. For Card(0) that is 100 % and 80 degrees.
            card.SetOverclockValue(Value(0, 0, (Int32)card.overclock_range.card_power_default, (Int32)card.overclock_range.core_temperature_default, 0));
        }

        [Fact]
        public void ListingPairsEachGpuWithTheNvmlDeviceOnItsBusAndLeavesOutOneNvmlDoesNotSee()
        {
            List<NvidiaCard> cards = NvidiaCard.CreateNvidiaCardList();
            // Only these two models appear, in this order.
            Assert.Equal(new[] { "Card One", "Card Two" }, cards.ConvertAll(card => card.model));
            Assert.EndsWith("-000000000001", cards[0].uuid);
            Assert.EndsWith("-000000000002", cards[1].uuid);
        }

        [Fact]
        public void CardInfoGivesTheFileReadingsInHzBytesAndMilliwatts()
        {
            NvidiaCard card = Card(0);
            CardInfo info = card.GetCardInfo();
            // This is 8192 MiB given in bytes.
            Assert.Equal(8192L * 1048576, card.memory_size);
            // No refresh is made first, so these are the readings taken when the list was built.
            // The voltages are left out because GetCardInfo leaves them at 0.
            Assert.Equal(new CardInfo
            {
                core_clock = 1500 * MHz, memory_clock = 7000 * MHz, core_temperature = 50, memory_temperature = 60,
                card_power = 150000, fan_speed = 1200, fan_percent = 40, memory_used = 1024UL * 1048576
            }, info);
        }

        [Fact]
        public void OverclockRangeGivesOffsetsInHzLimitsInDegreesAndPerCentAndFanLevels()
        {
            Assert.Equal(new OverclockRange
            {
                core_clock_min = -200 * MHz, core_clock_max = 800 * MHz, memory_clock_min = -500 * MHz, memory_clock_max = 1000 * MHz,
                core_temperature_min = 60, core_temperature_default = 80, core_temperature_max = 90,
                memory_temperature_min = 60, memory_temperature_default = 80, memory_temperature_max = 90,
                card_power_min = 50, card_power_default = 100, card_power_max = 110, fan_speed_min = 30, fan_speed_max = 100
            }, Card(0).overclock_range);
        }

        [Fact]
        public void OverclockValueGivesTheSettingsInForceInTheUnitsSetOverclockValueTakes()
        {
            AssertValue(Value(0, 0, 100, 80, 0), Card(0));
        }

        [Fact]
        public void AppliedOverclockIsReadBack()
        {
            NvidiaCard card = Card(0);
            try
            {
                card.SetOverclockValue(Value(100 * MHz, 200 * MHz, 110, 85, 70));
                AssertValue(Value(100 * MHz, 200 * MHz, 110, 85, 70), card);
                card.RefreshCardInfo();
                // A 100 MHz core offset lifts the 1500 MHz reading to 1600, and a 200 MHz memory
                // offset lifts 7000 to 7200.
                Assert.Equal(1600UL * MHz, card.GetCardInfo().core_clock);
                Assert.Equal(7200UL * MHz, card.GetCardInfo().memory_clock);
                Assert.Equal(70U, card.GetCardInfo().fan_percent);
            }
            finally
            {
                // Runs even when an assertion fails, so later tests start from the defaults.
                RestoreDefaults(card);
            }
        }

        [Fact]
        public void SettingsAtTheirMarkersAreLeftAlone()
        {
            NvidiaCard card = Card(0);
            try
            {
                card.SetOverclockValue(Value(100 * MHz, 200 * MHz, 110, 85, 70));
                // Every field is at its marker, so the read-back must still match the settings of
                // the previous call.
                card.SetOverclockValue(Value(Int64.MinValue, Int64.MaxValue, 0, 0, -1));
                AssertValue(Value(100 * MHz, 200 * MHz, 110, 85, 70), card);
            }
            finally
            {
                RestoreDefaults(card);
            }
        }

        [Fact]
        public void FanZeroGivesTheFanBackToTheDriver()
        {
            NvidiaCard card = Card(0);
            card.SetOverclockValue(Value(Int64.MinValue, Int64.MaxValue, 0, 0, 70));
            // Fan 0 hands control back to the driver. The other fields never left their defaults,
            // so this test needs no restore.
            card.SetOverclockValue(Value(Int64.MinValue, Int64.MaxValue, 0, 0, 0));
            AssertValue(Value(0, 0, 100, 80, 0), card);
            card.RefreshCardInfo();
            // Under automatic control the reading returns to 40 %, the same as before any change.
            Assert.Equal(40U, card.GetCardInfo().fan_percent);
        }

        [Fact]
        public void FanCoolersOnlyCardTakesTheFanCoolersPath()
        {
            NvidiaCard card = Card(1);
            try
            {
                // This card reports a fan range of 0..100, where Card(0) reports 30..100. Its
                // defaults are also its own: 82 degrees and 35 % fan.
                Assert.Equal((0U, 100U), (card.overclock_range.fan_speed_min, card.overclock_range.fan_speed_max));
                AssertValue(Value(0, 0, 100, 82, 35), card);
                card.SetOverclockValue(Value(Int64.MinValue, Int64.MaxValue, 0, 0, 60));
                AssertValue(Value(0, 0, 100, 82, 60), card);
                card.RefreshCardInfo();
                Assert.Equal(60U, card.GetCardInfo().fan_percent);
            }
            finally
            {
                RestoreDefaults(card);
            }
        }

        [Fact]
        public void SecondRefreshWithNothingChangedReturnsNoFlags()
        {
            NvidiaCard card = Card(0);
            // The first value refresh after listing reports changed fields, and a repeat with
            // nothing changed sets no bits. The range and info refreshes already return 0 here,
            // because the listing filled them.
            Assert.NotEqual(0UL, card.RefreshOverclockValue());
            Assert.Equal(0UL, card.RefreshOverclockValue());
            Assert.Equal(0UL, card.RefreshOverclockRange());
            Assert.Equal(0UL, card.RefreshCardInfo());
        }
    }
}
