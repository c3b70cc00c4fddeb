namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// Represents a player in multiplayer.
    /// </summary>
    public class Player : PlayGamesUserProfile
    {
        /// <summary>
        /// Internal, so only this assembly can create players. The arguments pass straight to the
        /// profile base.
        /// </summary>
        internal Player(string displayName, string playerId, string avatarUrl)
            : base(displayName, playerId, avatarUrl)
        {
        }
    }
}
