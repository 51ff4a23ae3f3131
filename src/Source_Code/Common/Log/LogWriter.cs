/*
 * Routes the program's log calls to one NLog logger, which is created the first time any method
 * here is used. Creating it registers the extensionPath renderer if NLog does not already define
 * it. It then loads nLog.config when that file sits in the assembly's directory; a file that fails
 * to load is skipped and the existing configuration stays in use. The exception overloads without
 * a message log the outer message but attach the inner exception when there is one.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using System.IO;
using NLog;
using NLog.Config;

namespace SchLibGenerationTool.Source_Code.Common.Log
{
	public static class LogWriter
	{
		private static readonly Logger Instance = GetCurrentClassLogger();

		private static Logger GetCurrentClassLogger()
		{
			// The renderer is registered before the file is read, so a layout in that file that
			// names extensionPath can resolve.
			if (
				!ConfigurationItemFactory.Default.LayoutRenderers
				                         .TryGetDefinition("extensionPath", out _))
			{
				ConfigurationItemFactory.Default.LayoutRenderers
				.RegisterDefinition("extensionPath", typeof(ExtensionPathLayoutRenderer));
			}

			string nLogFile = Path.Combine(ExtensionHelper.GetExtensionDir(), "nLog.config");
			if (File.Exists(nLogFile)) {
				try {
					LogManager.Configuration = new XmlLoggingConfiguration(nLogFile, true);
				}
				catch (Exception) {
					// ignored
				}
			}

			return LogManager.GetCurrentClassLogger();
		}

		public static void Error(Exception ex)
		{
			Instance.ErrorException(ex.Message, ex.InnerException ?? ex);
		}

		public static void Error(String message, Exception ex)
		{
			Instance.ErrorException(message, ex);
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public static void DebugException(Exception ex)
		{
			Instance.DebugException(ex.Message, ex.InnerException ?? ex);
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public static void DebugException(String message, Exception ex)
		{
			Instance.DebugException(message, ex);
		}

		public static void Warn(String message)
		{
			Instance.Warn(message);
		}

		[SuppressMessage("ReSharper", "InconsistentNaming")]
		public static void Debug(String message)
		{
			Instance.Debug(message);
		}

		public static void Info(String message)
		{
			Instance.Info(message);
		}
	}
}
