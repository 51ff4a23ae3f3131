using System;
using EDP;
using SchLibGenerationTool.Controls.Grids;

namespace SchLibGenerationTool.Source_Code.Model
{
	public class Pin : DataSourceItem
	{
		public Pin()
		{
			Id = Guid.NewGuid();
		}

		public int Position { get; set; }

		public string GroupName { get; set; }

		public string DisplayName { get; set; }

		public string Designator { get; set; }

		public TPinElectrical Electrical { get; set; }

		public string Description { get; set; }

		public Sides Side { get; set; }

		/// <summary>
		/// A copy with the same Id, so a paste can fill copies and change nothing when it fails.
		/// </summary>
		public Pin Clone()
		{
			return (Pin)MemberwiseClone();
		}
	}
}
