/*
 * Log message: text paired with an info, warning or error severity.
 */
namespace InControl
{
	public enum LogMessageType
	{
		Info,
		Warning,
		Error
	}
	
	
	public struct LogMessage
	{
		public string text;
		public LogMessageType type;
	}
}
