/*
 * Keeps one Game1 for the whole test run and steps a GameData as the game would, drawing each tick
 * into an offscreen screen that the tests read back. The static constructor runs one real frame
 * and records the song it leaves active. Start writes a level file of byte codes beside the test
 * assembly and loads it through Level.Create. Tick, Ticks and Until advance the game, and the
 * pixel helpers only see the latest Tick. Parallel tests are disabled because every test shares
 * this game, this screen and the Levels folder.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CannedBeer.Tests
{
    // The test run's one Game1, and ticks of a GameData as Game1 runs them: logic, then a frame drawn
    // into a screen that the tests read back.
    public static class Play
    {
        private static SpriteBatch _spriteBatch;
        private static RenderTarget2D _screen;

        public static Song FirstSong { get; private set; }

        public static Game1 Game { get; }

        static Play()
        {
            Game = new Game1();
            Game.RunOneFrame();
            FirstSong = MediaPlayer.Queue.ActiveSong;
            _spriteBatch = new SpriteBatch(Game.GraphicsDevice);
            _screen = new RenderTarget2D(Game.GraphicsDevice, Game1.Width, Game1.Height);
        }

        // Writes a level from rows of ". # o = P G S" (what the rows leave out is wall) and starts playing it.
        public static GameData Start(int level, params string[] rows)
        {
            var tiles = Enumerable.Range(0, Game1.TilesX * Game1.TilesY)
                .Select(i => i / Game1.TilesX < rows.Length && i % Game1.TilesX < rows[i / Game1.TilesX].Length ? rows[i / Game1.TilesX][i % Game1.TilesX] : '#');
            // Each character becomes its index in ".#o=PGS", so '.' is 0 and 'S' is 6. The name
            // pads the number to four digits, so level 3 overwrites 0003.dat.
            File.WriteAllBytes(Path.Combine(AppContext.BaseDirectory, "Levels", $"{level:0000}.dat"), tiles.Select(x => (byte)".#o=PGS".IndexOf(x)).ToArray());
            var gameData = new GameData { CurrentLevelNumber = level };
            gameData.CurrentLevelData = Level.Create(gameData, level);
            return gameData;
        }

        public static void Tick(GameData gameData, Direction? key = null)
        {
            // At most one direction flag is set per tick, and the first two flags are always
            // false.
            gameData.Logic(false, false, key == Direction.Up, key == Direction.Down, key == Direction.Left, key == Direction.Right);
            Game.GraphicsDevice.SetRenderTarget(_screen);
            Game.GraphicsDevice.Clear(Color.Black);
            _spriteBatch.Begin();
            gameData.Draw(_spriteBatch);
            _spriteBatch.End();
            Game.GraphicsDevice.SetRenderTarget(null);
            // Lets MediaPlayer's queue advance between ticks, since the game loop does not run
            // here.
            FrameworkDispatcher.Update();
        }

        public static void Ticks(GameData gameData, int count, Direction? key = null)
        {
            for (var i = 0; i < count; i++)
            {
                Tick(gameData, key);
            }
        }

        public static bool Until(GameData gameData, Func<bool> condition, int maxTicks, Direction? key = null)
        {
            for (var i = 0; i < maxTicks; i++)
            {
                Tick(gameData, key);
                // The condition is checked after each tick, so true means it held within maxTicks
                // ticks.
                if (condition())
                {
                    return true;
                }
            }
            return false;
        }

        public static Color[] Area(int x, int y, int width, int height)
        {
            var pixels = new Color[width * height];
            _screen.GetData(0, new Rectangle(x, y, width, height), pixels, 0, pixels.Length);
            return pixels;
        }

        public static Color Pixel(int x, int y) => Area(x, y, 1, 1)[0];

        /// <summary>
        /// Samples 16 pixels into the tile on both axes, e.g. Tile(7, 9) reads (7 * TileWidth + 16,
        /// 9 * TileHeight + 16).
        /// </summary>
        public static Color Tile(int tileX, int tileY) => Pixel(tileX * Game1.TileWidth + 16, tileY * Game1.TileHeight + 16);

        // The same colour but for the rounding of blending.
        public static bool Looks(Color color, Color expected) => Math.Abs(color.R - expected.R) < 8 && Math.Abs(color.G - expected.G) < 8 && Math.Abs(color.B - expected.B) < 8;

        public static bool IsRed(Color color) => color.R > 150 && color.G < 60 && color.B < 60;

        // "Get ready!" and "GAME OVER!" stand at the top left.
        public static bool TextShown() => Area(4, 4, 100, 16).Any(x => x.R > 200 && x.G > 200);

        /// <summary>
        /// Checks five icon positions at y 37, going left from x 783 in steps of 24, and counts
        /// those with red above 100.
        /// </summary>
        public static int LivesShown() => Enumerable.Range(0, 5).Count(i => Pixel(783 - 24 * i, 37).R > 100);
    }
}
