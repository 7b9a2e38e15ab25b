namespace shared.PFST
{
    public class PFSTSettings
    {
    }
}
