/*
 * Receive-parser states: waiting for a start byte, inside a frame, or just after an escape.
 */
namespace BusProtocol.ValueTypes
{
    public enum RxStates
    {
        Idle = 0,
        Reading = 1,
        ReadingEscaped = 2,
    }

}
