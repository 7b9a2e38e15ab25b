using shared.csharp;

namespace shared
{
    /// <summary>
    /// An exchange as its manage page gets it: the answer code of the last action, the exchange
    /// and the states it may be moved to next.
    /// </summary>
    public class ExchangeManage : RepositoryResult
    {
        public Exchange Exchange { get; set; }
        public List<ExchangeStates> NextActions { get; set; }
    }

    /// <summary>
    /// Answer code of an exchange action; zero is success, which the files spell three ways.
    /// </summary>
    public enum ExchangeCreateCodes
    {
        Success = 0,
        OK = Success,
        None = Success
    }
}

namespace shared.csharp
{
    /// <summary>Answer of an exchange action: its code and a description of a failure.</summary>
    public class RepositoryResult
    {
        public ExchangeCreateCodes Code { get; set; }
        public string Description { get; set; }
    }
}
