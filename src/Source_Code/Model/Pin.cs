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
	}
}
