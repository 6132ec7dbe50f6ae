/// <summary>
/// Why a round ended; None is 0, so an unset value gives no reason.
/// </summary>
public enum RoundEndReason
{
	None,
	TimeLimitReached,
	FragLimitReached,
	EnemiesEliminated,
	ObjectiveCompleted
}
