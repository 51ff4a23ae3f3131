using System;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Raters
{
	public interface IPinRater
	{
		/// <summary>
		/// Positions count from 1.
		/// </summary>
		Sides GetPinSide(int position);
	}

	public static class PinRaterFactory
	{
		public static IPinRater Create(PinLayoutStyles style, int pinCount)
		{
			switch (style)
			{
				case PinLayoutStyles.DualInLine:
					return new DualInLinePinRater(pinCount);
				case PinLayoutStyles.Quad:
					return new QuadPinRater(pinCount);
				case PinLayoutStyles.Connector:
					return new ConnectorPinRater(pinCount);
				case PinLayoutStyles.ConnectorZigzag:
					return new ConnectorZigzagPinRater();
				default:
					throw new ArgumentOutOfRangeException(nameof(style), style, "The style has no rater.");
			}
		}
	}

	/// <summary>
	/// The first half, rounded up, goes left and the rest right.
	/// </summary>
	public class DualInLinePinRater : IPinRater
	{
		private readonly int leftCount;

		public DualInLinePinRater(int pinCount)
		{
			leftCount = (pinCount + 1) / 2;
		}

		public Sides GetPinSide(int position)
		{
			return position <= leftCount ? Sides.Left : Sides.Right;
		}
	}

	/// <summary>
	/// Splits like a dual in-line package; the symbol layout runs its right side top to bottom.
	/// </summary>
	public class ConnectorPinRater : DualInLinePinRater
	{
		public ConnectorPinRater(int pinCount) : base(pinCount)
		{
		}
	}

	/// <summary>
	/// Odd positions go left and even ones right.
	/// </summary>
	public class ConnectorZigzagPinRater : IPinRater
	{
		public Sides GetPinSide(int position)
		{
			return position % 2 == 1 ? Sides.Left : Sides.Right;
		}
	}

	/// <summary>
	/// Four runs counter-clockwise: Left, Bottom, Right, Top. The earlier sides take the
	/// remainder, so 10 pins give 3, 3, 2, 2.
	/// </summary>
	public class QuadPinRater : IPinRater
	{
		private static readonly Sides[] Order = { Sides.Left, Sides.Bottom, Sides.Right, Sides.Top };
		private readonly int[] ends = new int[Order.Length];

		public QuadPinRater(int pinCount)
		{
			var end = 0;
			for (var i = 0; i < Order.Length; i++)
			{
				end += pinCount / Order.Length + (i < pinCount % Order.Length ? 1 : 0);
				ends[i] = end;
			}
		}

		public Sides GetPinSide(int position)
		{
			for (var i = 0; i < Order.Length; i++)
			{
				if (position <= ends[i])
				{
					return Order[i];
				}
			}
			return Order[Order.Length - 1];
		}
	}
}
