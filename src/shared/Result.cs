/*
 * Carries an operation's outcome as a code, sub-code, description and raw payload, with Result<T>
 * adding a value; Success and Fail follow from Code and are left out of JSON.
 */
using System.Text.Json.Serialization;

namespace templates
{
    public static class ResultCode
    {
        public const int Success = 0;
    }

    /// <summary>
    /// Outcome of an operation: Code 0 is success, anything else a failure described by Description.
    /// </summary>
    public class Result
    {
        /// <summary>
        /// Ok gives a fresh instance on each read, so changing it affects no other caller.
        /// </summary>
        public static Result Ok => new Result();

        public int Code { get; set; }
        public int SubCode { get; set; }
        public string Description { get; set; }
        public object Raw { get; set; }

        [JsonIgnore]
        public bool Success => Code == ResultCode.Success;
        [JsonIgnore]
        public bool Fail => !Success;

        public Result() { }
        public Result(short code, string description)
        {
            Code = code;
            Description = description;
        }
        public Result(Exception ex)
        {
            // The fixed code -5000 marks a failure built from an exception; a null exception still
            // gives a failure, with a null Description.
            Code = -5000;
            Description = ex?.Message;
        }
        public Result(Result other, string description = null)
        {
            Code = other.Code;
            SubCode = other.SubCode;
            Raw = other.Raw;
            // With description "Save" and other's "timeout" this gives "Save: timeout"; an empty
            // other description gives just "Save", and a null description keeps other's.
            Description = description == null ? other.Description
                : string.IsNullOrEmpty(other.Description) ? description : description + ": " + other.Description;
        }
        public override string ToString() => $"{Code}-{SubCode} {Description}";
    }

    public class Result<T> : Result
    {
        public T Value { get; set; }

        public Result() { }
        public Result(T value) { Value = value; }
        public Result(short code, string description) : base(code, description) { }
        public Result(Exception ex) : base(ex) { }
        public Result(Result other, string description = null) : base(other, description)
        {
            // Value is taken only when other carries the same T; otherwise it stays default.
            if (other is Result<T> typed)
                Value = typed.Value;
        }
    }
}
