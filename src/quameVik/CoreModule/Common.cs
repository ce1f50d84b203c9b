using System;
namespace quameVik.CoreModule
{
    /// <summary>
    /// Common.
    /// </summary>
    public class Common
    {
        
        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="strText">String text.</param>
		public static void LogException(string strText)
        {
        }

        /// <summary>
        /// Overload that also takes the caller's name; the catch blocks in this program pass it as
        /// "Class.Method".
        /// </summary>
        public static void LogException(string strText, string funcTitle)
        {
        }
    }
}
