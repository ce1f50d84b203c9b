/*
 * Carries the outcome of an operation: a status code and message, an optional payload in Value,
 * and an ErrorCode that, when set, overrides Code.
 */
namespace GarroVik
{
    public class ExecuteResult
    {
        public int Code { get; set; }

        public string Message { get; set; }

        public object Value { get; set; }

        public int Step { get; set; }

        public JsonObject JsonObject { get; set; }

        public string PushKey { get; set; }

        /// <summary>
        /// Success needs both no ErrorCode and Code equal to 1; for example Code 1 with ErrorCode 5
        /// gives false here and 5 for ReturnCode.
        /// </summary>
        public bool IsOk => !ErrorCode.HasValue && Code == 1;
        
        public bool NoError => !ErrorCode.HasValue;

        public int ReturnCode => ErrorCode ?? Code;

        public int? ErrorCode { get; set; }

        public ExecuteResult(int code, string message)
        {
            Code = code;
            Message = message;
            Value = null;
        }

        public ExecuteResult()
        {
            Code = 0;
            Message = "";
            Value = null;
        }

        /// <summary>
        /// Builds a new instance on every access.
        /// </summary>
        public static ExecuteResult Empty => new ExecuteResult();

        public override string ToString()
        {
            if (Value == null)
            {
                return "";
            }
            return Value.ToString();
        }

        public void Dispose()
        {
            Value = null;
        }

        public bool IsEmpty => Value == null;

        public bool IsNotEmpty => Value != null;
    }
}
