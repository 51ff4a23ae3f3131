// Stand-in for the CAD host's SDK (not the real host): the open schematic library. It stores what
// it is handed and computes nothing; all geometry comes from the extension.
using System.Collections.Generic;
using System.Drawing;
using EDP;

namespace DXP
{
	public class SchLibrary
	{
		public List<SchComponent> Components { get; } = new List<SchComponent>();

		public SchComponent CurrentComponent { get; set; }

		public SchComponent AddComponent(string name)
		{
			var component = new SchComponent { Name = name };
			Components.Add(component);
			CurrentComponent = component;
			return component;
		}
	}

	/// <summary>
	/// Parts are numbered from 1. Bodies and pins of all parts are kept together, each naming its
	/// owner part.
	/// </summary>
	public class SchComponent
	{
		public string Name { get; set; }

		public Dictionary<string, string> Parameters { get; } = new Dictionary<string, string>();

		public int PartCount { get; set; } = 1;

		public int CurrentPartId { get; set; } = 1;

		public List<SchBody> Bodies { get; } = new List<SchBody>();

		public List<SchPin> Pins { get; } = new List<SchPin>();
	}

	public class SchBody
	{
		public Rectangle Bounds { get; set; }

		public int OwnerPartId { get; set; }
	}

	public class SchPin
	{
		public string Designator { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }

		public TPinElectrical Electrical { get; set; }

		/// <summary>
		/// The pin's outer end, where wires connect.
		/// </summary>
		public Point Location { get; set; }

		public TRotationBy90 Orientation { get; set; }

		public int OwnerPartId { get; set; }
	}
}
