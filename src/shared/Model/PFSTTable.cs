namespace shared.PFST
{
    public class PFSTTable<T>
    {
    }
}
