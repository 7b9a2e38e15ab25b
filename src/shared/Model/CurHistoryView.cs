/*
 * Declares CurHistoryView, a class with no members of its own.
 */
namespace shared
{
    public class CurHistoryView
    {
    }
}
