/*
 * Puts nulls after other values; two non-null values give result 0 and return only whether they
 * are equal.
 */
namespace SchLibGenerationTool.Common
{
	public static class CompareHelper
	{
		public static bool TryCompare(this object x, object y, out int result)
		{
			if (y == null)
			{
				result = x == null ? 0 : -1;
				return true;
			}

			if (x == null)
			{
				result = 1;
				return true;
			}

			result = 0;
			return x.Equals(y);
		}
	}
}
