/*
 * The four sides of a symbol body a pin can sit on.
 */
namespace SchLibGenerationTool.Source_Code.Model
{
	public enum Sides
	{
		Left,
		Right,
		Top,
		Bottom
	}
}
