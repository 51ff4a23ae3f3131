/*
 * Checks which side each pin is put on by several layout styles: Sides builds a rater for a style
 * and pin count and joins the first letter of each pin's side, pins 1 to count, so five dual
 * in-line pins read "LLLRR".
 */
using System.Linq;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Raters;
using Xunit;

namespace SchLibGenerationTool.Tests
{
	public class RaterTests
	{
		private static string Sides(PinLayoutStyles style, int count)
		{
			var rater = PinRaterFactory.Create(style, count);
			return string.Concat(Enumerable.Range(1, count).Select(p => rater.GetPinSide(p).ToString()[0]));
		}

		[Fact]
		public void DualInLineAndConnectorPutTheFirstHalfRoundedUpLeft()
		{
			Assert.Equal("LLLRR", Sides(PinLayoutStyles.DualInLine, 5));
			Assert.Equal("LLRR", Sides(PinLayoutStyles.Connector, 4));
		}

		[Fact]
		public void ZigzagAlternatesStartingLeft()
		{
			Assert.Equal("LRLRL", Sides(PinLayoutStyles.ConnectorZigzag, 5));
		}

		[Fact]
		public void QuadRunsCounterClockwiseEarlierSidesTakeTheRemainder()
		{
			// Ten pins split 3, 3, 2, 2 over left, bottom, right and top.
			Assert.Equal("LLLBBBRRTT", Sides(PinLayoutStyles.Quad, 10));
		}
	}
}
