/*
 * Six states, numbered 0 to 5 in declared order.
 */
namespace HaltControls
{
    public enum HaltStatus
    {
        ResolvingSites,
        Starting,
        Stoping,
        NotWorking,
        Working,
        ConnectingToTimeServer
    }
}
