using System;
using System.Linq;
using DXP;
using SchLibGenerationTool.Model;
using SchLibGenerationTool.Source_Code.Model;

namespace SchLibGenerationTool.Source_Code.SchLib
{
	/// <summary>
	/// Places symbols in, and reads pins from, the library open in the host. Without an open
	/// library placing does nothing and reading gives null.
	/// </summary>
	public class SchLibManager
	{
		public const string PinLayoutStyleParameter = "PinLayoutStyle";
		private const string NewComponentName = "Component_1";

		/// <summary>
		/// Replaces the body and pins of the current part, adding a component when there is none.
		/// </summary>
		public void PlaceInCurrentOrNewPart(PinsInfo pinsInfo)
		{
			var component = GetOrAddComponent();
			if (component == null)
				return;

			Place(component, pinsInfo);
		}

		/// <summary>
		/// Adds a part to the current component, adding a component when there is none, and places
		/// the symbol there.
		/// </summary>
		public void PlaceInEmptyPart(PinsInfo pinsInfo)
		{
			var library = GlobalVars.CurrentLibrary;
			if (library == null)
				return;

			var component = library.CurrentComponent;
			if (component == null)
			{
				component = library.AddComponent(NewComponentName);
			}
			else
			{
				component.PartCount++;
				component.CurrentPartId = component.PartCount;
			}
			Place(component, pinsInfo);
		}

		/// <summary>
		/// The current part's pins in their order, with the stored layout style (Manual when none
		/// is stored). Null without an open library or when the part has no pin.
		/// </summary>
		public PinsInfo GetPinsOfExistsComponent()
		{
			var component = GlobalVars.CurrentLibrary?.CurrentComponent;
			if (component == null)
				return null;

			var pins = component.Pins.Where(m => m.OwnerPartId == component.CurrentPartId).ToList();
			if (pins.Count == 0)
				return null;

			string styleText;
			PinLayoutStyles style;
			if (!component.Parameters.TryGetValue(PinLayoutStyleParameter, out styleText)
			    || !Enum.TryParse(styleText, out style))
			{
				style = PinLayoutStyles.Manual;
			}

			return new PinsInfo
			{
				PinLayoutStyle = style,
				Pins = pins.Select((m, index) => new Pin
				{
					Position = index + 1,
					Designator = m.Designator,
					DisplayName = m.Name,
					Description = m.Description,
					Electrical = m.Electrical,
					Side = SymbolLayout.GetSide(m.Orientation)
				}).ToList()
			};
		}

		private static SchComponent GetOrAddComponent()
		{
			var library = GlobalVars.CurrentLibrary;
			if (library == null)
				return null;

			return library.CurrentComponent ?? library.AddComponent(NewComponentName);
		}

		private static void Place(SchComponent component, PinsInfo pinsInfo)
		{
			var partId = component.CurrentPartId;
			var layout = new SymbolLayout(pinsInfo);

			component.Bodies.RemoveAll(m => m.OwnerPartId == partId);
			component.Pins.RemoveAll(m => m.OwnerPartId == partId);
			component.Bodies.Add(new SchBody { Bounds = layout.Body, OwnerPartId = partId });
			component.Pins.AddRange(layout.Pins.Select(m => new SchPin
			{
				Designator = m.Pin.Designator,
				Name = m.Pin.DisplayName,
				Description = m.Pin.Description,
				Electrical = m.Pin.Electrical,
				Location = m.Location,
				Orientation = m.Orientation,
				OwnerPartId = partId
			}));
			component.Parameters[PinLayoutStyleParameter] = pinsInfo.PinLayoutStyle.ToString();
		}
	}
}
