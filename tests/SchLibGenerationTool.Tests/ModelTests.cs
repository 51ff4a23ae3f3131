/*
 * Tests the model helpers: pin sorting with and without a group column, setting pin values from
 * text, localized enum names, splitting text into lines and writing the log file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EDP;
using NLog;
using SchLibGenerationTool.Common;
using SchLibGenerationTool.Controls.Grids;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Common;
using SchLibGenerationTool.Source_Code.Common.Log;
using SchLibGenerationTool.Source_Code.Model;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class ModelTests
	{
		private static string Order(List<Pin> pins)
		{
			return string.Join(",", pins.Select(m => m.Designator));
		}

		[Fact]
		public void SortingPutsNumbersBeforeTextTheGroupFirstAndHonoursDescending()
		{
			var pins = new List<Pin>
			{
				new Pin { Position = 1, Designator = "b", GroupName = "G2" },
				new Pin { Position = 2, Designator = "10", GroupName = "G1" },
				new Pin { Position = 3, Designator = "A1", GroupName = "G1" },
				new Pin { Position = 4, Designator = "2", GroupName = "G2" }
			};
			var provider = new PinSortingProvider();
			var byDesignator = new List<SortInfo> { new SortInfo("Designator") };

			// Numeric designators come first in numeric order, 2 before 10, then text designators.
			provider.SetSortConfig(byDesignator, null);
			pins.Sort(provider.Compare);
			Assert.Equal("2,10,A1,b", Order(pins));

			// With GroupName as the group column, G1 pins (10, A1) come before G2 pins (2, b),
			// each group sorted by designator; Assert.Single checks the caller's sort list gained
			// no group entry.
			provider.SetSortConfig(byDesignator, "GroupName");
			pins.Sort(provider.Compare);
			Assert.Equal("10,A1,2,b", Order(pins));
			Assert.Single(byDesignator);

			// Descending reverses the designator order inside each group while the groups stay G1
			// then G2.
			byDesignator[0].Order = SortOrder.Descending;
			pins.Sort(provider.Compare);
			Assert.Equal("A1,10,b,2", Order(pins));

			// b, 10, A1, 2 is Position order 1 to 4.
			pins.Sort(new PinComparer());
			Assert.Equal("b,10,A1,2", Order(pins));
		}

		[Fact]
		public void SetPinValueParsesGoodValuesKeepsOnEmptyAndRefusesBadOnes()
		{
			var pin = new Pin { Position = 5, Electrical = TPinElectrical.Power, Side = Sides.Top };

			// Lowercase text such as "i/o" and "bottom" is accepted for enum properties.
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.Position, "7"));
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.Electrical, "i/o"));
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.Side, "bottom"));
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.DisplayName, "CLK"));
			Assert.Equal(7, pin.Position);
			Assert.Equal(TPinElectrical.IO, pin.Electrical);
			Assert.Equal(Sides.Bottom, pin.Side);
			Assert.Equal("CLK", pin.DisplayName);

			// Empty text returns true and leaves the current value in place.
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.Position, ""));
			Assert.True(PinFillHelper.SetPinValue(pin, PinProperty.Electrical, ""));
			Assert.Equal(7, pin.Position);
			Assert.Equal(TPinElectrical.IO, pin.Electrical);

			// Text that does not parse, and a value that is not a PinProperty, return false and
			// leave the pin unchanged.
			Assert.False(PinFillHelper.SetPinValue(pin, PinProperty.Position, "1.5"));
			Assert.False(PinFillHelper.SetPinValue(pin, PinProperty.Side, "Middle"));
			Assert.False(PinFillHelper.SetPinValue(pin, (PinProperty)99, "x"));
			Assert.Equal(7, pin.Position);
			Assert.Equal(Sides.Bottom, pin.Side);
		}

		[Fact]
		public void LocalizedNamesComeFromResourcesOrFallBackToTheValueName()
		{
			// "Dual in-line" comes from the resources, while "Quad" is the same as the value's own
			// name.
			Assert.Equal("Dual in-line", PinLayoutStyles.DualInLine.GetLocalizedEnumName());
			Assert.Equal("Quad", PinLayoutStyles.Quad.GetLocalizedEnumName());
			var items = new[] { TPinElectrical.IO, TPinElectrical.Input }.GetLocalizedComboBoxItemByEnumNames();
			Assert.Equal(new[] { "I/O", "Input" }, items.Select(m => m.DisplayName));
			Assert.Equal(TPinElectrical.IO, items[0].Value);
		}

		[Fact]
		public void SplitToLinesDropsEmptyLines()
		{
			// "\r\n" and "\n\r" each end one line, and the trailing break yields no empty line.
			Assert.Equal(new[] { "a", "b", "c" }, SplitHelper.SplitToLines("a\r\nb\n\rc\r\n"));
		}

		[Fact]
		public void LogWriterWritesIntoTheFileNamedByNLogConfig()
		{
			var logFile = Path.Combine(ExtensionHelper.GetExtensionDir(), "SchLibGenerationTool.log");
			// Deleting first means the assertions only see lines written by this test.
			File.Delete(logFile);

			LogWriter.Debug("debug line");
			LogWriter.Error("failed", new IOException("disk"));
			// Flushed so buffered log writes reach the file before it is read.
			LogManager.Flush();

			var text = File.ReadAllText(logFile);
			Assert.Contains("DEBUG debug line", text);
			Assert.Contains("ERROR failed", text);
			// The exception's message is written along with the error line.
			Assert.Contains("disk", text);
		}
	}
}
