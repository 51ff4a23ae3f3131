/*
 * Supplies the assembly's directory to NLog layouts under the name extensionPath; each renderer
 * reads the path once and appends it unchanged.
 */
using NLog;
using NLog.LayoutRenderers;

namespace SchLibGenerationTool.Source_Code.Common.Log
{
	[LayoutRenderer("extensionPath")]
	public class ExtensionPathLayoutRenderer : LayoutRenderer
	{
		private readonly string extensionDir;

		public ExtensionPathLayoutRenderer()
		{
			this.extensionDir = ExtensionHelper.GetExtensionDir();
		}

		protected override void Append(System.Text.StringBuilder builder, LogEventInfo logEvent)
		{
			builder.Append(this.extensionDir);
		}
	}
}
