/// <summary>
/// Special stages share TutorialStage.LevelNumber and "Passed Stages List" with level numbers, so
/// their values lie past any level number.
/// </summary>
public enum SpecialTutorialStage
{
	TapToActiveLaser = 1000,
	VirusTakeDamage = 1001
}
