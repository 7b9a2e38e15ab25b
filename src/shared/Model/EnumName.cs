namespace shared
{
    public class EnumName<T>
    {
    }
}
