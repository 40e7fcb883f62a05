/*
 * Carries the chosen mission as navigation arguments.
 */
namespace SpacecraftAR
{
	public class MissionSelection : NavigationArguments
	{
		public readonly MissionAsset Mission;

		public MissionSelection(MissionAsset mission)
		{
			this.Mission = mission;
		}
	}
}
