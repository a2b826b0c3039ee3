/*
 * Runs the game loop in one of two modes, chosen by whether GameData is null: an intro screen with
 * scrolling text, fading credit images and a drifting logo, or a running game whose per-frame
 * logic and drawing are handed to a GameData instance. Update reads the keyboard once per frame
 * and passes the key states along. When GameData.Logic returns false, the reference is cleared and
 * the intro plays again. Content loaded in LoadContent is stored in static properties, so other
 * classes reach textures, sounds and music without a reference to the game. Tile and pixel
 * coordinate helpers are shared with the characters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CannedBeer
{
    public class Game1 : Game
    {
        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        public const int TilesX = 25;
        public const int TilesY = 15;

        public const int TileWidth = 32;
        public const int TileHeight = 32;

        /// <summary>
        /// Width and Height equal the tile grid in pixels: 25 * 32 = 800 and 15 * 32 = 480.
        /// </summary>
        public const int Width = 800;
        public const int Height = 480;

        /// <summary>
        /// One shared generator, used for instance by Ghost for its starting direction and its
        /// random turns.
        /// </summary>
        public static Random Random { get; } = new Random();

        public GameData GameData { get; set; }

        public static SpriteFont SpriteFont { get; set; }
        public static Texture2D WallsTexture { get; set; }
        public static Texture2D FoodTexture { get; set; }
        public static Texture2D GhostTexture { get; set; }
        public static Texture2D PlayerTexture { get; set; }
        public static Texture2D PowerupTexture { get; set; }
        public static Texture2D LifeTexture { get; set; }

        public static SoundEffect EatSoundEffect { get; set; }
        public static SoundEffect DieSoundEffect { get; set; }
        public static SoundEffect EatBonusSoundEffect { get; set; }
        public static SoundEffect GhostDieSoundEffect { get; set; }
        public static SoundEffect EatWallSoundEffect { get; set; }

        public static Texture2D CreditJalrivo { get; set; }
        public static Texture2D CreditTommy { get; set; }

        /// <summary>
        /// Position of the welcome text. X drops by one pixel each intro update and wraps around,
        /// while Y stays fixed 25 pixels above the bottom edge.
        /// </summary>
        int _introScrollX;
        int _introScrollY;
        public static Song IntroMusic { get; set; }
        public static Song IngameMusic { get; set; }
        /// <summary>
        /// Makes MediaPlayer.Play run once per visit to the intro rather than on every frame; it is
        /// cleared when a game starts so the music restarts when the intro returns.
        /// </summary>
        bool _introMusicPlaying;

        /// <summary>
        /// Frame counter that drives the credit fade timeline and the logo motion in Draw. It only
        /// advances while the intro is shown and is reset to 0 when a game starts, so every return
        /// to the intro replays the fades from the start.
        /// </summary>
        int _ticks;

        public static Texture2D LogoTexture { get; set; }

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            ResetIntroData();
        }

        private void ResetIntroData()
        {
            // 800 + 2 = 802 puts the text just past the right edge, so it scrolls in from off
            // screen.
            _introScrollX = Width + 2;
            _introScrollY = Height - 25;
        }

        public static void TileCoordinatesToPhysicalCoordinates(int tileX, int tileY, out int physicalX, out int physicalY)
        {
            // Multiplies by the tile size, for example tile (3, 2) becomes pixel (96, 64), the
            // tile's top-left corner.
            physicalX = tileX*Game1.TileWidth;
            physicalY = tileY*Game1.TileHeight;
        }

        public static void PhysicalCoordinatesToTileCoordinates(int physicalX, int physicalY, out int tileX, out int tileY)
        {
            // Integer division truncates, so every pixel inside a tile maps to that tile: (100,
            // 70) gives (3, 2).
            tileX = physicalX/Game1.TileWidth;
            tileY = physicalY/Game1.TileHeight;
        }

        public static bool PhysicalCoordinateIsOnTile(int physicalX, int physicalY)
        {
            // True only when both coordinates are exact multiples of 32, meaning the character
            // sits exactly on a tile; (96, 64) is true and (97, 64) is false. Ghost uses this to
            // decide when it may change direction.
            return physicalX%Game1.TileWidth == 0 && physicalY%Game1.TileHeight == 0;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // Asset names are resolved under the "Content" root directory set in the constructor.
            SpriteFont = Content.Load<SpriteFont>("spritefont");
            WallsTexture = Content.Load<Texture2D>("walls");
            FoodTexture = Content.Load<Texture2D>("food");
            GhostTexture = Content.Load<Texture2D>("ghost");
            PlayerTexture = Content.Load<Texture2D>("player");
            PowerupTexture = Content.Load<Texture2D>("powerup");
            LifeTexture = Content.Load<Texture2D>("life");

            EatSoundEffect = Content.Load<SoundEffect>("eat");
            DieSoundEffect = Content.Load<SoundEffect>("die");
            EatBonusSoundEffect = Content.Load<SoundEffect>("eat_bonus");
            GhostDieSoundEffect = Content.Load<SoundEffect>("ghostdie");
            EatWallSoundEffect = Content.Load<SoundEffect>("eat_wall");

            IngameMusic = Content.Load<Song>("ingame");

            IntroMusic = Content.Load<Song>("intro");
            CreditJalrivo = Content.Load<Texture2D>("jalrivo");
            CreditTommy = Content.Load<Texture2D>("tommy");

            LogoTexture = Content.Load<Texture2D>("logo");
        }

        protected override void Update(GameTime gameTime)
        {
            // Keys are read as held-down states, not as new presses, so a key held across frames
            // counts on every frame.
            var escKey = Keyboard.GetState().IsKeyDown(Keys.Escape);
            var ctrlKey = Keyboard.GetState().IsKeyDown(Keys.LeftControl);
            var upKey = Keyboard.GetState().IsKeyDown(Keys.Up);
            var downKey = Keyboard.GetState().IsKeyDown(Keys.Down);
            var leftKey = Keyboard.GetState().IsKeyDown(Keys.Left);
            var rightKey = Keyboard.GetState().IsKeyDown(Keys.Right);

            if (this.GameData == null)
            {
                if (!_introMusicPlaying)
                {
                    _introMusicPlaying = true;
                    MediaPlayer.Volume = 1f;
                    MediaPlayer.Play(IntroMusic);
                }

                // Keeps the counter bounded. After the wrap, the credit timeline and the logo
                // fade-in replay.
                _ticks++;
                if (_ticks > 2000000)
                {
                    _ticks = 0;
                }

                // The text moves one pixel left per update. Once it has passed x = -1510 it
                // restarts at 802, so one pass takes about 2313 updates.
                _introScrollX--;
                if (_introScrollX < -1510)
                {
                    _introScrollX = Width + 2;
                }

                // Esc quits only from the intro. During a game, Esc is passed to GameData.Logic
                // instead.
                if (escKey)
                {
                    this.Exit();
                }
                else if (ctrlKey)
                {
                    // Starting a game stops the intro music and resets the intro state, so a later
                    // return to the intro begins fresh.
                    _ticks = 0;

                    if (_introMusicPlaying)
                    {
                        _introMusicPlaying = false;
                        MediaPlayer.Stop();
                    }

                    ResetIntroData();
                    this.GameData = new GameData();
                }
            }

            // This is not an else branch, so a game created above gets its first Logic call in the
            // same update. A false result drops the game, and the next update shows the intro
            // again with its music restarted.
            if (this.GameData != null)
            {
                if (!this.GameData.Logic(escKey, ctrlKey, upKey, downKey, leftKey, rightKey))
                {
                    this.GameData = null;
                }
            }

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            // One Begin/End pair per frame wraps either the intro or the game drawing.
            spriteBatch.Begin();

            if (this.GameData == null)
            {
                spriteBatch.DrawString(SpriteFont, "Welcome to Canned Beer! An amazing game by Jalrivo Garlato. Press Ctrl to start. Control using cursor keys. Press Esc to quit.", new Vector2(_introScrollX, _introScrollY), Color.White);

                // Credit timeline in ticks: 100–355 fades the first credit in with alpha = ticks -
                // 100 (0 to 255), 356–399 shows it fully opaque, and 400–655 fades it out with
                // alpha = 255 - (ticks - 400); tick 500, for example, gives alpha 155. 656–699
                // shows nothing. The second credit repeats the same pattern 600 ticks later, from
                // 700 to 1255, and after that no credit is shown.
                if (_ticks >= 100 && _ticks <= 355)
                {
                    spriteBatch.Draw(CreditJalrivo, new Vector2(40, 40), Color.FromNonPremultiplied(255, 255, 255, _ticks - 100));
                    spriteBatch.DrawString(SpriteFont, "Programming:", new Vector2(250, 50), Color.FromNonPremultiplied(255, 255, 255, _ticks - 100));
                    spriteBatch.DrawString(SpriteFont, "JALRIVO GARLATO", new Vector2(250, 70), Color.FromNonPremultiplied(255, 255, 255, _ticks - 100));
                }
                else if (_ticks > 355 && _ticks < 400)
                {
                    spriteBatch.Draw(CreditJalrivo, new Vector2(40, 40), Color.White);
                    spriteBatch.DrawString(SpriteFont, "Programming:", new Vector2(250, 50), Color.White);
                    spriteBatch.DrawString(SpriteFont, "JALRIVO GARLATO", new Vector2(250, 70), Color.White);
                }
                else if (_ticks >= 400 && _ticks <= 655)
                {
                    spriteBatch.Draw(CreditJalrivo, new Vector2(40, 40), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 400)));
                    spriteBatch.DrawString(SpriteFont, "Programming:", new Vector2(250, 50), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 400)));
                    spriteBatch.DrawString(SpriteFont, "JALRIVO GARLATO", new Vector2(250, 70), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 400)));
                }
                else if (_ticks >= 700 && _ticks <= 955)
                {
                    spriteBatch.Draw(CreditTommy, new Vector2(40, 40), Color.FromNonPremultiplied(255, 255, 255, _ticks - 700));
                    spriteBatch.DrawString(SpriteFont, "Music:", new Vector2(250, 50), Color.FromNonPremultiplied(255, 255, 255, _ticks - 700));
                    spriteBatch.DrawString(SpriteFont, "TOMMY QUAMELIN", new Vector2(250, 70), Color.FromNonPremultiplied(255, 255, 255, _ticks - 700));
                }
                else if (_ticks > 955 && _ticks < 1000)
                {
                    spriteBatch.Draw(CreditTommy, new Vector2(40, 40), Color.White);
                    spriteBatch.DrawString(SpriteFont, "Music:", new Vector2(250, 50), Color.White);
                    spriteBatch.DrawString(SpriteFont, "TOMMY QUAMELIN", new Vector2(250, 70), Color.White);
                }
                else if (_ticks >= 1000 && _ticks <= 1255)
                {
                    spriteBatch.Draw(CreditTommy, new Vector2(40, 40), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 1000)));
                    spriteBatch.DrawString(SpriteFont, "Music:", new Vector2(250, 50), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 1000)));
                    spriteBatch.DrawString(SpriteFont, "TOMMY QUAMELIN", new Vector2(250, 70), Color.FromNonPremultiplied(255, 255, 255, 255 - (_ticks - 1000)));
                }

                // The logo wanders around (13, 150). X adds two sines of different periods, giving
                // a range of 13 ± 25, and Y adds two cosines, giving 150 ± 45. Alpha ramps with
                // the ticks over the first 255 frames and then stays at 255.
                spriteBatch.Draw(LogoTexture,
                    new Vector2((float)(13 + Math.Sin(_ticks / 15.0) * 10 + Math.Sin(_ticks / 12.0) * 15),
                    (float)(150 + Math.Cos(_ticks / 17.0) * 30 + Math.Cos(_ticks / 14.0) * 15)),
                    Color.FromNonPremultiplied(255, 255, 255, _ticks <= 255 ? _ticks : 255));
            }

            if (this.GameData != null)
            {
                this.GameData.Draw(spriteBatch);
            }

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
