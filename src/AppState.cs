/// <summary>
/// Top-level application phases: startup, splash screen, start screen, then level.
/// </summary>
enum AppState {
	Startup,
	Splashscreen,
	Startscreen,
	Level	 
}
