/*
 * Checks that SymbolWizardViewModel writes components into the shared GlobalVars.CurrentLibrary,
 * and that it reports to GlobalVars.AnalyticsMonitor. Each test gets its own SchLibrary, set in
 * the constructor and cleared again in Dispose. Pins flattens one part's pins into a string so
 * that whole layouts can be compared at once. The tests cover three things: placing again rewrites
 * the same component, PlacePart adds a second part whose settings a fresh view model reads back,
 * and the monitor receives reports only while it is enabled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DXP;
using EDP;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.ViewModel;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class SchLibManagerTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test starts with an empty library.
		/// </summary>
		private readonly SchLibrary library = new SchLibrary();

		public SchLibManagerTests()
		{
			GlobalVars.CurrentLibrary = library;
		}

		public void Dispose()
		{
			// Both globals are reset so that later tests never see this library or a leftover
			// monitor.
			GlobalVars.CurrentLibrary = null;
			GlobalVars.AnalyticsMonitor = null;
		}

		/// <summary>
		/// Pins are joined in the order the component stores them, so the assertions also check
		/// that order.
		/// </summary>
		private static string Pins(SchComponent component, int partId)
		{
			return string.Join(" ", component.Pins.Where(m => m.OwnerPartId == partId)
			                                 .Select(m => $"{m.Designator}:{m.Location.X},{m.Location.Y}:{m.Orientation}"));
		}

		[Fact]
		public void PlaceLaysPinsCounterClockwiseAndReplacesThem()
		{
			var viewModel = new SymbolWizardViewModel();
			Assert.Equal(4, viewModel.Pins.Count);

			viewModel.Place();

			var component = Assert.Single(library.Components);
			Assert.Equal(new Rectangle(0, 0, 200, 300), Assert.Single(component.Bodies).Bounds);
			// Pins 1 and 2 run down the left side at x = -300 facing 180. Pins 3 and 4 go back up
			// the right side at x = 500, which gives the counter-clockwise order.
			Assert.Equal("1:-300,100:Rotation180 2:-300,200:Rotation180 3:500,200:Rotation0 4:500,100:Rotation0", Pins(component, 1));
			Assert.Equal("DualInLine", component.Parameters["PinLayoutStyle"]);

			viewModel.Pins[1].GroupName = "B";
			viewModel.UseGroups = true;
			viewModel.SelectedPinLayoutStyle = PinLayoutStyles.Quad;
			// Changing the style recalculates Pins in the background, so the test waits before
			// placing again.
			SymbolWizardViewModelTests.WaitIdle(viewModel);
			viewModel.Place();

			// The second Place reuses the existing component and body instead of adding new ones.
			Assert.Single(library.Components);
			Assert.Single(component.Bodies);
			// Quad: one pin a side; Connector would run the right side top down.
			Assert.Equal("1:-300,100:Rotation180 2:100,500:Rotation270 3:500,100:Rotation0 4:100,-300:Rotation90", Pins(component, 1));

			viewModel.SelectedPinLayoutStyle = PinLayoutStyles.Connector;
			SymbolWizardViewModelTests.WaitIdle(viewModel);
			viewModel.Place();
			// With groups pin 2 (group B) stands one pitch further from pin 1.
			Assert.Equal(new Rectangle(0, 0, 200, 400), component.Bodies[0].Bounds);
			Assert.Equal("1:-300,100:Rotation180 2:-300,300:Rotation180 3:500,100:Rotation0 4:500,200:Rotation0", Pins(component, 1));
		}

		[Fact]
		public void PlacePartAddsAPartAndANewViewModelLoadsItBack()
		{
			var viewModel = new SymbolWizardViewModel();
			viewModel.Place();
			viewModel.Pins[0].DisplayName = "VCC";
			viewModel.Pins[0].Electrical = TPinElectrical.Power;
			viewModel.SelectedPinLayoutStyle = PinLayoutStyles.ConnectorZigzag;
			SymbolWizardViewModelTests.WaitIdle(viewModel);

			viewModel.PlacePart();

			var component = library.Components.Single();
			// PlacePart adds part 2 with its own body and four pins, and makes it the current
			// part.
			Assert.Equal(2, component.PartCount);
			Assert.Equal(2, component.CurrentPartId);
			Assert.Equal(2, component.Bodies.Count);
			Assert.Equal(4, component.Pins.Count(m => m.OwnerPartId == 2));

			// A new view model reads the names, electrical types, style and sides back from the
			// library's component.
			var loaded = new SymbolWizardViewModel();
			Assert.Equal("VCC,,,", string.Join(",", loaded.Pins.Select(m => m.DisplayName)));
			Assert.Equal(PinLayoutStyles.ConnectorZigzag, loaded.SelectedPinLayoutStyle);
			Assert.Equal("Power,Input,Input,Input", string.Join(",", loaded.Pins.Select(m => m.Electrical)));
			Assert.Equal("Left,Right,Left,Right", string.Join(",", loaded.Pins.Select(m => m.Side)));
			Assert.Equal(4, loaded.PinNumber);
		}

		[Fact]
		public void AnEnabledMonitorGetsTheReportsAndADisabledOneNone()
		{
			var monitor = new Monitor { Enabled = true };
			GlobalVars.AnalyticsMonitor = monitor;
			new SymbolWizardViewModel().Place();
			Assert.Equal(new[] { "SymbolGeneratorPlace=Component", "SymbolGeneratorStyle=DualInLine", "SymbolGeneratorGroups=False", "SymbolGenerator.Count.Pin=4" }, monitor.Reports);

			monitor.Enabled = false;
			monitor.Reports.Clear();
			// With the monitor disabled nothing is tracked, but the part is still added.
			new SymbolWizardViewModel().PlacePart();
			Assert.Empty(monitor.Reports);
			Assert.Equal(2, library.Components.Single().PartCount);
		}

		/// <summary>
		/// Records each call as text. TrackFeatureBoolean joins feature and name with no separator,
		/// which is why the report reads "SymbolGeneratorGroups=False".
		/// </summary>
		private class Monitor : IAnalyticsMonitor
		{
			public bool Enabled;
			public readonly List<string> Reports = new List<string>();

			public bool GetEnabled() => Enabled;
			public void TrackFeature(string feature, string value) => Reports.Add($"{feature}={value}");
			public void TrackFeatureBoolean(string feature, string name, bool value) => Reports.Add($"{feature}{name}={value}");
			public void TrackFeatureValue(string feature, string name, int value) => Reports.Add($"{feature}.{name}={value}");
		}
	}
}
