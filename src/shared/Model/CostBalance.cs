using System.Text.Json.Serialization;

namespace shared
{
    /// <summary>
    /// One movement of an owner's cost balance, made by an operation (profit calculation, payout,
    /// ...).
    /// </summary>
    public class CostBalance : ILinkedObject
    {
        public DateTime Stamp { get; set; }
        public ObjectLinkTypes OperationType { get; set; }
        public int OperationId { get; set; }
        public int? OwnerID { get; set; }
        public Client Owner { get; set; }
        public decimal ChangeValue { get; set; }
        /// <summary>
        /// Balance after the movement.
        /// </summary>
        public decimal BalanceValue { get; set; }
        public Currency Currency { get; set; }
        public List<TagObject> Tags { get; set; }

        /// <summary>
        /// Link to the operation that made the movement.
        /// </summary>
        [JsonIgnore]
        public ObjectLink Link => new ObjectLink(OperationType, OperationId.ToString());
        /// <summary>
        /// A movement is known by its operation (a table row is selected by it).
        /// </summary>
        [JsonIgnore]
        public string StringID => (int)OperationType + ":" + OperationId;
        [JsonIgnore]
        public ObjectLinkTypes TypeId => OperationType;
    }
}
