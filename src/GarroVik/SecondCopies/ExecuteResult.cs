namespace GarroVik
{
	/// <summary>
	/// Execute result.
	/// </summary>
	public class ExecuteResult
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GarroVik.ExecuteResult"/> class.
		/// </summary>
		/// <param name="code">Code.</param>
		/// <param name="message">Message.</param>
		public ExecuteResult(int code, string message)
		{
			this.Code = code;
			this.Message = message;
			this.Value = null;
		}

		public ExecuteResult()
		{
			this.Code = 0;
			this.Message = "";
			this.Value = null;
		}

		/// <summary>
		/// Gets the empty.
		/// </summary>
		/// <value>The empty.</value>
		public static ExecuteResult Empty
		{
			get { return new ExecuteResult();}
		}

		/// <summary>
		/// Toasts the string.
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			if (this.Value == null)
				return "";
			else
				return this.Value.ToString();
		}

		public void Dispose()
		{
			this.Value = null;
		}

		/// <summary>
		/// 操作验证码
		/// </summary>
		/// <value>The code.</value>
		public int Code
		{
			get;set;
		}

		/// <summary>
		/// 操作相关消息
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			get;set;
		}

		/// <summary>
		/// 操作结果
		/// </summary>
		/// <value>The value.</value>
		public object Value
		{
			get;set;
		}

		/// <summary>
		/// 验证码
		/// </summary>
		/// <value>The indentify.</value>
		public int Indentify
		{
			get;set;
		}

		public bool IsOk
		{
			// Success needs Code 1 and no ErrorCode; any ErrorCode, even 0, makes it fail.
			get { return !ErrorCode.HasValue && Code == 1; }
		}

		public bool NoError
		{
			get { return !ErrorCode.HasValue; }
		}

		public int ReturnCode
		{
			// ErrorCode wins over Code when both are set.
			get { 
				if(ErrorCode.HasValue)
					return ErrorCode.Value;
				else
					return Code;}
		}

		public int? ErrorCode
		{
			get { return _ErrorCode; }
			set { _ErrorCode = value; }
		}
		private int? _ErrorCode;

		/// <summary>
		/// Gets a value indicating whether this instance is empty.
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty
		{
			get { return (Value == null);}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is not empty.
		/// </summary>
		/// <value><c>true</c> if this instance is not empty; otherwise, <c>false</c>.</value>
		public bool IsNotEmpty
		{
			get { return (Value != null);}
		}
	}
}
