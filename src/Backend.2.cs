/// <summary>
/// Callback signatures for backend requests (coupons, highscores, connection state, registration,
/// score and name), plus the three kinds of highscore list.
/// </summary>
internal delegate void GetCouponCompletedHandler(bool success, Coupon coupon);

internal delegate void GetHighscoreCompletedHandler(bool success);

internal delegate void OnConnectionChangedHandler(bool hasConnection);

internal delegate void RegisterOrUpdateCompletedHandler(bool success, bool wasRegistration, bool wasUpdate);

internal delegate void SetMyScoreCompletedHandler(bool success, string newLeagueId);

internal delegate void SetNameCompleteHandler(bool success, bool valid, string name);

internal enum HighscoreType {
  CurrentLeague,
  LastLeague,
  Alltime,
}
