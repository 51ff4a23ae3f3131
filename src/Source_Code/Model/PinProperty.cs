namespace SchLibGenerationTool.Source_Code.Model
{
	/// <summary>
	/// One value per pin grid column, in column order.
	/// </summary>
	public enum PinProperty
	{
		Position,
		GroupName,
		DisplayName,
		Designator,
		Electrical,
		Description,
		Side
	}
}
