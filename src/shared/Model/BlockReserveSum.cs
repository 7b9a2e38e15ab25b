namespace shared
{
    public class BlockReserveSum
    {
    }
}
