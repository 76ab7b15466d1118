/*
 * Cooler control kinds, from NONE at zero to TOGGLE and VARIABLE.
 */
namespace GraphicsCard {
    enum NV_GPU_COOLER_CONTROL
    {
        NONE = 0,
        TOGGLE,
        VARIABLE
    }
}
