/*
 * Fan cooler mode, AUTO at 0 and MANUAL at 1, chosen by SetFanSpeed.
 */
namespace GraphicsCard {
    enum NV_GPU_FAN_COOLER_CONTROL_MODE
    {
        AUTO = 0,
        MANUAL
    }
}
