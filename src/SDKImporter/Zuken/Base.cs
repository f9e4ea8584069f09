/*
 * Condition.Check throws a ZukenException carrying the given message when its condition is false;
 * ZukenException derives from ImporterException.
 */
using SDKImporter.Common;

namespace SDKImporter.Zuken
{
	static class Condition
	{
		public static void Check(bool condition, string errorMessage)
		{
			if (!condition)
				throw new ZukenException(errorMessage);
		}
	}

	class ZukenException : ImporterException
	{
		public ZukenException(string message)
			: base(message)
		{
		}
	}
}
