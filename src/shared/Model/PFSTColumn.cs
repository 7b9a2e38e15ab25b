namespace shared.PFST
{
    public class PFSTColumn
    {
    }
}
