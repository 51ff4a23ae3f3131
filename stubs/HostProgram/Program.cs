// Stand-in for the CAD host's library editor (not the real host): it opens an empty library, runs
// the extension's start command and lists what the library then holds.
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DXP;

namespace HostProgram
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			GlobalVars.CurrentLibrary = new SchLibrary();
			GlobalVars.AnalyticsMonitor = new ConsoleAnalyticsMonitor();
			Application.EnableVisualStyles();
			Application.Run(new LibraryEditorForm());
		}
	}

	/// <summary>
	/// The library editor's window: one command and a read-only listing of the library.
	/// </summary>
	public class LibraryEditorForm : Form
	{
		private readonly TextBox listing = new TextBox
			{
				Dock = DockStyle.Fill,
				Multiline = true,
				ReadOnly = true,
				ScrollBars = ScrollBars.Both,
				WordWrap = false,
				Font = new Font(FontFamily.GenericMonospace, 9)
			};

		public LibraryEditorForm()
		{
			Text = "Library editor (host stand-in)";
			Size = new Size(700, 500);
			var run = new Button { Text = "Symbol Wizard...", Dock = DockStyle.Top, Height = 32 };
			run.Click += (s, e) =>
			{
				SchLibGenerationTool.Commands.RunSymbolWizard();
				ShowLibrary();
			};
			Controls.Add(listing);
			Controls.Add(run);
			ActiveControl = run;
			ShowLibrary();
		}

		private void ShowLibrary()
		{
			var text = new StringBuilder();
			var library = GlobalVars.CurrentLibrary;
			text.AppendLine($"Library: {library.Components.Count} component(s)");
			foreach (var component in library.Components)
			{
				var parameters = string.Join(", ", component.Parameters.Select(m => $"{m.Key}={m.Value}"));
				text.AppendLine($"Component {component.Name}: {component.PartCount} part(s), current part {component.CurrentPartId}, {parameters}");
				for (var part = 1; part <= component.PartCount; part++)
				{
					text.AppendLine($"  Part {part}");
					foreach (var body in component.Bodies.Where(m => m.OwnerPartId == part))
						text.AppendLine($"    Body {body.Bounds}");
					foreach (var pin in component.Pins.Where(m => m.OwnerPartId == part))
						text.AppendLine($"    Pin {pin.Designator} '{pin.Name}' {pin.Electrical} at {pin.Location} {pin.Orientation} '{pin.Description}'");
				}
			}
			listing.Text = text.ToString().Replace(Environment.NewLine, "\r\n");
			Console.Write(text);
		}
	}

	/// <summary>
	/// The host's analytics monitor, always enabled, printing each tracked feature.
	/// </summary>
	public class ConsoleAnalyticsMonitor : IAnalyticsMonitor
	{
		public bool GetEnabled()
		{
			return true;
		}

		public void TrackFeature(string feature, string value)
		{
			Console.WriteLine($"Analytics: {feature} = {value}");
		}

		public void TrackFeatureBoolean(string feature, string name, bool value)
		{
			Console.WriteLine($"Analytics: {feature} {name}".TrimEnd() + $" = {value}");
		}

		public void TrackFeatureValue(string feature, string name, int value)
		{
			Console.WriteLine($"Analytics: {feature} {name}".TrimEnd() + $" = {value}");
		}
	}
}
