/*
 * Result codes backed by int: OK is 0, the rest 1 to 6.
 */
namespace HaltControls
{
    public enum ErrorCodes : int
    {
        OK,
        USER_EXISTS,
        USER_DOES_NOT_EXIST,
        UNKNOWN_ERROR,
        WRONG_PASSWORD,
        NO_EMAIL,
        NO_SAVED_FILE
    }
}
