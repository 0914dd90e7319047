/// <summary>
/// Game-wide tuning values: most are compile-time constants, while the two break thresholds are
/// RandomRange values held in readonly statics because a class instance cannot be const.
/// </summary>
public static class GameConst {
	public const int PhoenixStationID = 457;

	public const float SpeedMultiplier = 0.1f;

	public const float BattlePlayerEndingDuration = 0f;
	public const float BattleEnemyAttackInterval = 1.0f;

	public static readonly RandomRange LossesTillBattleEquipmentBreaks = new RandomRange(3f, 6f);
	
	public const int ComboLength = 3;

	public const float AutoGatherMiningInterval = 0.5f;
	
	public static readonly RandomRange MiningMissesTillDrillBreaks = new RandomRange(3f, 5f);

	public const float AutoGatherFreeSpaceInterval = 1f;
	public const float AutoGatherFreeSpaceDistance = 120f;
}
