namespace shared
{
    /// <summary>
    /// One scheduled shift: which shift of which group, its operator and its time.
    /// </summary>
    public class WorkShiftShedule
    {
        public int WorkShiftGroupID { get; set; }
        public WorkShift WorkShift { get; set; }
        public Client Client { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }
}
