/*
 * Both enums put UNDEFINED at 0, so a default or zeroed value reads as UNDEFINED.
 */
namespace SmartFrame.Basic
{
    public enum TriState
    {
        UNDEFINED = 0,
        TRUE = 1,
        FALSE = 2,
    }

    public enum RelayStates
    {
        UNDEFINED = 0,
        OPEN = 1,
        CLOSED = 2
    }
}
