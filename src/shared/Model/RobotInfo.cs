namespace shared
{
    public class RobotInfo
    {
    }
}
