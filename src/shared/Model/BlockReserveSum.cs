namespace shared
{
    /// <summary>
    /// Answer of blocking a task's sum in the reserve; the page reads only the answer's code
    /// (0 blocked, -2 not blocked).
    /// </summary>
    public class BlockReserveSum
    {
    }
}
