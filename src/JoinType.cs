/// <summary>
/// Ways to enter a game: create, join, join random, or join or create on demand.
/// </summary>
internal enum JoinType {CreateGame, JoinGame, JoinRandomGame, JoinOrCreateOnDemand }
