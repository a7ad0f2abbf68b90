/*
 * Two contact kinds: CurrentUser is 0 and Commoner follows as 1.
 */
namespace Communicator.Views
{
    public enum EnumContactType
    {
        CurrentUser = 0,
        Commoner
    }
}
