namespace shared
{
    /// <summary>
    /// Exchange statistics for the chart: per time point the exchanges' cost, profit and count
    /// (the lists run in step with stamps), and the maxima for the axes.
    /// </summary>
    public class ExchangeStatsView
    {
        public List<DateTime> stamps { get; set; }
        public List<int> costs { get; set; }
        public List<int> profits { get; set; }
        public List<int> counts { get; set; }
        public decimal maxCost { get; set; }
        public int maxCount { get; set; }
    }
}
