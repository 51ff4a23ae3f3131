// Stand-in for the CAD host's SDK (not the real host): the pin types of its schematic library.
namespace EDP
{
	public enum TPinElectrical
	{
		Input,
		IO,
		Output,
		OpenCollector,
		Passive,
		HiZ,
		OpenEmitter,
		Power
	}

	/// <summary>
	/// The way a pin points out of its body: Rotation0 to the right, then counter-clockwise.
	/// </summary>
	public enum TRotationBy90
	{
		Rotation0,
		Rotation90,
		Rotation180,
		Rotation270
	}
}
