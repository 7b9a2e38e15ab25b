/*
 * Declares the CredTypes enum, whose single member Лозунг has the value zero.
 */
namespace shared
{
    public enum CredTypes
    {
        Лозунг = 0
    }
}
