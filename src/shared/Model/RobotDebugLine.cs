namespace shared
{
    public class RobotDebugLine
    {
    }
}
