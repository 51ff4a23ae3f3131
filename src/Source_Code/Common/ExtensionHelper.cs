/*
 * Gives the directory that holds this assembly, computed once when the class is first used.
 */
using System.IO;

namespace SchLibGenerationTool.Source_Code.Common
{
	class ExtensionHelper
	{
		private static readonly string ExtensionDir = Path.GetDirectoryName(typeof(ExtensionHelper).Assembly.Location);

		public static string GetExtensionDir()
		{
			return ExtensionDir;
		}
	}
}
