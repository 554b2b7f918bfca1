/// <summary>
/// Plain data structs holding a level name, plus star and completed-task counts for the completion
/// events.
/// </summary>
public struct LevelStartEvent {
	public string levelName;
}

//第一次通关
public struct LevelFirstSuccessEvent {
	public string levelName;
	public int levelStar;
	public int taskCompleteNumber;
}

//通关事件
public struct LevelSuccessEvent {
	public string levelName;
	public int levelStar;
}
