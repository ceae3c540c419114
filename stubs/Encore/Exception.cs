// Stand-in for Encore Pro's exception types (Encore.Exception), which can't be had here.
namespace Encore.Exception
{
	public class DataAccessException : System.Exception
	{
		public DataAccessException(string message, System.Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
