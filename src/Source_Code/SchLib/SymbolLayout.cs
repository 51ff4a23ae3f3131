using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using EDP;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Source_Code.SchLib
{
	/// <summary>
	/// Where a symbol's body and pins go, in grid units with y growing downwards and the body's
	/// top left corner at (0, 0). Each side's pins are one pitch apart in Position order,
	/// counter-clockwise: left side top to bottom, bottom side left to right, right side bottom to
	/// top (top to bottom for connectors), top side right to left. With groups, neighbouring pins
	/// of different groups are one more pitch apart.
	/// </summary>
	public class SymbolLayout
	{
		public const int Pitch = 100;
		public const int PinLength = 300;

		public SymbolLayout(PinsInfo pinsInfo)
		{
			var pins = pinsInfo.Pins ?? new List<Pin>();
			var slots = new Dictionary<Sides, List<KeyValuePair<Pin, int>>>();
			foreach (Sides side in Enum.GetValues(typeof(Sides)))
			{
				slots[side] = GetSlots(pins.Where(m => m.Side == side).OrderBy(m => m.Position).ToList(), pinsInfo.UseGroups);
			}

			var width = (GetSlotCount(slots[Sides.Top], slots[Sides.Bottom]) + 1) * Pitch;
			var height = (GetSlotCount(slots[Sides.Left], slots[Sides.Right]) + 1) * Pitch;
			Body = new Rectangle(0, 0, width, height);

			var rightTopDown = pinsInfo.PinLayoutStyle == PinLayoutStyles.Connector
			                   || pinsInfo.PinLayoutStyle == PinLayoutStyles.ConnectorZigzag;
			Pins = new List<PinPlace>();
			foreach (var slot in slots[Sides.Left])
				Add(slot.Key, new Point(0, slot.Value), TRotationBy90.Rotation180);
			foreach (var slot in slots[Sides.Bottom])
				Add(slot.Key, new Point(slot.Value, height), TRotationBy90.Rotation270);
			foreach (var slot in slots[Sides.Right])
				Add(slot.Key, new Point(width, rightTopDown ? slot.Value : height - slot.Value), TRotationBy90.Rotation0);
			foreach (var slot in slots[Sides.Top])
				Add(slot.Key, new Point(width - slot.Value, 0), TRotationBy90.Rotation90);
			Pins.Sort((x, y) => x.Pin.Position.CompareTo(y.Pin.Position));
		}

		public Rectangle Body { get; private set; }

		/// <summary>
		/// In Position order.
		/// </summary>
		public List<PinPlace> Pins { get; private set; }

		/// <summary>
		/// The rectangle holding the body and every pin.
		/// </summary>
		public Rectangle Bounds
		{
			get
			{
				var bounds = Body;
				bounds.Inflate(PinLength, PinLength);
				return bounds;
			}
		}

		public static Sides GetSide(TRotationBy90 orientation)
		{
			switch (orientation)
			{
				case TRotationBy90.Rotation0:
					return Sides.Right;
				case TRotationBy90.Rotation90:
					return Sides.Top;
				case TRotationBy90.Rotation270:
					return Sides.Bottom;
				default:
					return Sides.Left;
			}
		}

		private void Add(Pin pin, Point bodyPoint, TRotationBy90 orientation)
		{
			var end = bodyPoint;
			switch (orientation)
			{
				case TRotationBy90.Rotation0:
					end.X += PinLength;
					break;
				case TRotationBy90.Rotation90:
					end.Y -= PinLength;
					break;
				case TRotationBy90.Rotation180:
					end.X -= PinLength;
					break;
				default:
					end.Y += PinLength;
					break;
			}
			Pins.Add(new PinPlace { Pin = pin, BodyPoint = bodyPoint, Location = end, Orientation = orientation });
		}

		/// <summary>
		/// Each pin's distance from the side's start, one pitch per slot.
		/// </summary>
		private static List<KeyValuePair<Pin, int>> GetSlots(List<Pin> pins, bool useGroups)
		{
			var result = new List<KeyValuePair<Pin, int>>();
			var slot = 0;
			Pin previous = null;
			foreach (var pin in pins)
			{
				slot++;
				if (useGroups && previous != null && (previous.GroupName ?? "") != (pin.GroupName ?? ""))
					slot++;
				result.Add(new KeyValuePair<Pin, int>(pin, slot * Pitch));
				previous = pin;
			}
			return result;
		}

		private static int GetSlotCount(List<KeyValuePair<Pin, int>> x, List<KeyValuePair<Pin, int>> y)
		{
			var last = x.Concat(y).Select(m => m.Value / Pitch).DefaultIfEmpty(0).Max();
			return Math.Max(last, 1);
		}

		public class PinPlace
		{
			public Pin Pin { get; set; }

			/// <summary>
			/// Where the pin meets the body.
			/// </summary>
			public Point BodyPoint { get; set; }

			/// <summary>
			/// The pin's outer end.
			/// </summary>
			public Point Location { get; set; }

			public TRotationBy90 Orientation { get; set; }
		}
	}
}
