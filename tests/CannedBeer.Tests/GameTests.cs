using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Xunit;

namespace CannedBeer.Tests
{
    /// <summary>
    /// All tests share Play's single Game1 and the level files it writes.
    /// </summary>
    public class GameTests
    {
        private static readonly Color WallBlue = Color.FromNonPremultiplied(0, 0, 127, 255);
        /// <summary>
        /// The colour Ghost gives to index 0 and every fifth index after it.
        /// </summary>
        private static readonly Color FirstGhost = Color.FromNonPremultiplied(255, 127, 127, 255);

        [Fact]
        public void FirstFrameLoadsTheContentAndPlaysTheIntro()
        {
            // No GameData after the first frame means the intro is running. The game-over test
            // leaves GameData null again.
            Assert.Null(Play.Game.GameData);
            Assert.Equal(Game1.Width, Play.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
            Assert.Equal(Game1.Height, Play.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
            Assert.Same(Game1.IntroMusic, Play.FirstSong);
        }

        [Fact]
        public void FirstLevelSaysGetReadyAndTheKeysSteerThePlayer()
        {
            var gameData = new GameData();
            // The first tick starts the in-game music and "Get ready!", which is gone within 14
            // more ticks.
            Play.Tick(gameData);
            Assert.Same(Game1.IngameMusic, MediaPlayer.Queue.ActiveSong);
            Assert.True(Play.TextShown());
            Play.Ticks(gameData, 14);
            Assert.False(Play.TextShown());

            // Left eats five foods up to the wall, which stops the player.
            Play.Ticks(gameData, 90, Direction.Left);
            // Five foods at 10 each.
            Assert.Equal(50, gameData.Score);
            Assert.True(Play.Looks(Play.Tile(7, 9), Color.White));
            Assert.True(Play.Looks(Play.Tile(6, 9), WallBlue));

            // Down turns into the next corridor.
            Play.Ticks(gameData, 70, Direction.Down);
            // Four more foods: 50 + 40.
            Assert.Equal(90, gameData.Score);
            Assert.True(Play.Looks(Play.Tile(7, 13), Color.White));
        }

        [Fact]
        public void EatingScoresAndAScaredGhostIsEatenAndReplaced()
        {
            // Row 1 has the player at 1, food at 2, the soft wall '=' at 3, the powerup 'o' at 4,
            // food at 5, the ghost at 6 and the spawn point at 8.
            var gameData = Play.Start(3, "", "#P.=o.G.S.");
            Play.Tick(gameData);
            Assert.False(Play.Looks(Play.Tile(3, 1), Color.Black));

            // Food 10, soft wall 5, powerup 100: the ghost turns blue.
            Assert.True(Play.Until(gameData, () => gameData.Score == 115, 60, Direction.Right));
            Assert.True(Play.Looks(Play.Tile(6, 1), Color.Blue));

            // One more food, then the scared ghost: 250, and it rises away in red.
            Assert.True(Play.Until(gameData, () => gameData.Score == 375, 40, Direction.Right));
            Assert.True(Play.Looks(Play.Tile(6, 1), Color.Red));
            Play.Ticks(gameData, 8);
            // Rising 4 pixels per drawn frame, the red ghost now shows above its corridor row.
            Assert.True(Play.IsRed(Play.Pixel(208, 16)));

            // The food under the ghost and the last food; the soft wall's tile is open.
            Play.Ticks(gameData, 30);
            // 375 plus two foods.
            Assert.Equal(395, gameData.Score);
            Assert.True(Play.Looks(Play.Tile(3, 1), Color.Black));

            // With the eaten ghost gone, a new one appears at the spawn point.
            Assert.True(Play.Until(gameData, () => Play.Looks(Play.Tile(8, 1), FirstGhost), 450));
        }

        [Fact]
        public void HuntingGhostFollowsThePlayersTrail()
        {
            // The ghost drops from (6,1) to the junction at (6,3), and the player runs left to the
            // wall at tile 1.
            var gameData = Play.Start(4, "", "S#####G", "######.", "#..........P");

            // At the junction the trail leads left, where the player waits; the other way is far longer.
            Assert.True(Play.Until(gameData, () => Play.IsRed(Play.Tile(1, 3)), 420, Direction.Left));
        }

        [Fact]
        public void GhostKillsThePlayerUntilTheGameIsOverAndTheIntroReturns()
        {
            var gameData = Play.Start(5, "", "#P...G#S");

            Play.Tick(gameData);
            // New GameData shows two life icons.
            Assert.Equal(2, Play.LivesShown());

            // Running into the waiting ghost after three foods: the player fades in red.
            Assert.True(Play.Until(gameData, () => Play.IsRed(Play.Tile(4, 1)), 100, Direction.Right));
            // Three foods before meeting the ghost at tile 5.
            Assert.Equal(30, gameData.Score);

            foreach (var lives in new[] { 1, 0 })
            {
                // A life goes; the level restarts with the food eaten before still gone.
                Assert.True(Play.Until(gameData, () => gameData.Lives == lives, 60));
                Assert.Equal(lives, Play.LivesShown());
                Assert.True(Play.Looks(Play.Tile(1, 1), Color.White));
                Assert.True(Play.Looks(Play.Tile(3, 1), Color.Black));

                // The ghost waits, then comes along the corridor to the player.
                Assert.False(Play.Until(gameData, () => Play.IsRed(Play.Tile(1, 1)), 150));
                Assert.True(Play.Until(gameData, () => Play.IsRed(Play.Tile(1, 1)), 150));
            }

            Assert.True(Play.Until(gameData, Play.TextShown, 60));
            Assert.Equal(0, gameData.Lives);
            Assert.Equal(30, gameData.Score);

            // Handed to the real Game1, the finished game drops its GameData within 300 frames and
            // the intro returns.
            Play.Game.GameData = gameData;
            for (var i = 0; i < 300 && Play.Game.GameData != null; i++)
            {
                Play.Game.RunOneFrame();
            }
            Assert.Null(Play.Game.GameData);
        }

        [Fact]
        public void ClearedLevelFlashesThePlayerAndLoadsTheNext()
        {
            string[] rows = { "", "#P.#S" };
            // Writing levels 12 and 13 first lets finishing level 11 load them as the next levels.
            Play.Start(12, rows);
            Play.Start(13, rows);
            var gameData = Play.Start(11, rows);

            // The player stops where it ate the last food and flashes there.
            Assert.True(Play.Until(gameData, () => gameData.Score == 10, 30, Direction.Right));
            Assert.True(Play.Until(gameData, () => Play.Looks(Play.Pixel(64, 48), Color.Black), 20));
            Assert.True(Play.Until(gameData, () => Play.Looks(Play.Pixel(64, 48), Color.White), 20));

            // Every fifth level, the first among them, adds a life.
            Assert.True(Play.Until(gameData, () => gameData.CurrentLevelNumber == 12, 100));
            Assert.Equal(3, gameData.Lives);
            Assert.Equal(3, Play.LivesShown());

            Assert.True(Play.Until(gameData, () => gameData.Score == 20, 30, Direction.Right));
            Assert.True(Play.Until(gameData, () => gameData.CurrentLevelNumber == 13, 120));
            // Level 13 adds no life.
            Assert.Equal(3, gameData.Lives);
        }

        [Fact]
        public void LevelCreateRefusesAMissingFileAndAMissingSpawnPoint()
        {
            var gameData = new GameData();
            // A level that exists loads.
            Assert.NotNull(Level.Create(gameData, 2));
            Assert.Equal("Level out of range.", Assert.Throws<Exception>(() => Level.Create(gameData, 999)).Message);
            // Player and food but no 'S' tile.
            Assert.Equal("No ghost spawn position.", Assert.Throws<Exception>(() => Play.Start(6, "", "#P.")).Message);
        }
    }
}
