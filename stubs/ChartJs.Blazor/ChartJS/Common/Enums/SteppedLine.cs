// Stand-in for ChartJs.Blazor 1.x: whether a line dataset is drawn as steps.
namespace ChartJs.Blazor.ChartJS.Common.Enums
{
    public enum SteppedLine
    {
        False
    }
}
