namespace GraphicsCard {
    /// <summary>
    /// Selects which kind of frequency the clock query returns.
    /// </summary>
    enum NV_GPU_CLOCK_FREQUENCIES_CLOCK_TYPE : uint
    {
        CURRENT_FREQ = 0, // Returns actual frequencies. May change even with no client activity
        BASE_CLOCK = 1, // Returns clocks as defined by the VBIOS (i.e. ignores manual OC)
        BOOST_CLOCK = 2, // Returns clocks that take boosting into account
        CLOCK_TYPE_NUM = 3
    }
}
