/*
 * Keeps one game state string per game, keyed by the game's Id.
 */
using System;
using SQLite;

namespace DorveRex.Core
{
    public class GameStateModel
    {
        [PrimaryKey]
        public Guid GameId { get; set; }

        public string GameState { get; set; }
    }
}
