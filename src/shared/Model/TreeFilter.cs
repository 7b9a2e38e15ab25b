namespace QueryDesignerCore
{
    public class TreeFilter
    {
    }
}
