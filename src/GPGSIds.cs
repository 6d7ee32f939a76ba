/// <summary>
/// Holds seventeen string constants, one per achievement, so callers refer to an achievement id by
/// a descriptive name instead of repeating the literal. Because the fields are const, their values
/// are compiled into each calling assembly, so changing one means rebuilding those callers. The
/// class is static and has no state or behavior beyond these fields.
/// </summary>
public static class GPGSIds
{
	public const string achievement_resume_a_game_20_times = "YOUR_ACHIEVEMENT_ID_01";
	public const string achievement_achieve_speed_5 = "YOUR_ACHIEVEMENT_ID_02";
	public const string achievement_play_3_consecutive_days = "YOUR_ACHIEVEMENT_ID_03";
	public const string achievement_jump_2000_tiles = "YOUR_ACHIEVEMENT_ID_04";
	public const string achievement_succeed_50_perfect_in_a_game = "YOUR_ACHIEVEMENT_ID_05";
	public const string achievement_score_500_points_in_a_game = "YOUR_ACHIEVEMENT_ID_06";
	public const string achievement_play_with_all_balls = "YOUR_ACHIEVEMENT_ID_07";
	public const string achievement_play_15_games = "YOUR_ACHIEVEMENT_ID_08";
	public const string achievement_score_50_points_in_a_game = "YOUR_ACHIEVEMENT_ID_09";
	public const string achievement_achieve_speed_10 = "YOUR_ACHIEVEMENT_ID_10";
	public const string achievement_buy_no_ads = "YOUR_ACHIEVEMENT_ID_11";
	public const string achievement_play_7_consecutive_days = "YOUR_ACHIEVEMENT_ID_12";
	public const string achievement_play_with_5_different_balls = "YOUR_ACHIEVEMENT_ID_13";
	public const string achievement_resume_a_game_5_times = "YOUR_ACHIEVEMENT_ID_14";
	public const string achievement_come_back_tomorrow = "YOUR_ACHIEVEMENT_ID_15";
	public const string achievement_score_200_points_in_a_game = "YOUR_ACHIEVEMENT_ID_16";
	public const string achievement_succeed_2000_perfect = "YOUR_ACHIEVEMENT_ID_17";
}
