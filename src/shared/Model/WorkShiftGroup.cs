namespace shared
{
    /// <summary>
    /// A group of shifts that repeat as a cycle. Begin and End bound the period the schedule is
    /// filled for.
    /// </summary>
    public class WorkShiftGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Salary is accrued for work in these shifts.
        /// </summary>
        public bool CalcSalary { get; set; }
        public List<WorkShift> Shifts { get; set; } = new List<WorkShift>();
        /// <summary>
        /// Clients who may be put on the shifts.
        /// </summary>
        public List<Client> Operators { get; set; }
        public DateTime Begin { get; set; }
        public DateTime End { get; set; }
    }
}
