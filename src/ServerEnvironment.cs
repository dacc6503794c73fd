/// <summary>
/// Which backend server to use: live or debug.
/// </summary>
internal enum ServerEnvironment {
  Live,
  Debug,
}
