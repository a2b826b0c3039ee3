/*
 * Holds one play-through: the current Level and its number, the lives, the score and a game-over
 * countdown. Game1 calls Logic and then Draw on every frame. Logic runs the level, swaps in a new
 * Level from Level.Create when the current one is complete, and keeps the in-game music playing at
 * lower volume. When the level's Logic returns false, it stops the music and starts a 200-frame
 * countdown, after which Logic returns false so Game1 ends the game.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace CannedBeer
{
    public class GameData
    {
        public Level CurrentLevelData { get; set; }

        public int CurrentLevelNumber { get; set; }

        public int Lives { get; set; } = 2;
        public int Score { get; set; }
        public int GameOverCounter { get; set; }

        Vector2 ScorePosition { get; } = new Vector2(700, 4);
        bool _musicPlaying;

        public GameData()
        {
            this.CurrentLevelNumber = 1;
            this.CurrentLevelData = Level.Create(this, CurrentLevelNumber);
        }

        public bool Logic(bool escKey, bool ctrlKey, bool upKey, bool downKey, bool leftKey, bool rightKey)
        {
            // While the countdown runs, the level is frozen and only the counter drops. It returns
            // false on the frame the counter reaches 0.
            if (GameOverCounter > 0)
            {
                GameOverCounter--;
                return GameOverCounter > 0;
            }

            if (!CurrentLevelData.Logic(ctrlKey, upKey, downKey, leftKey, rightKey))
            {
                MediaPlayer.Stop();
                _musicPlaying = false;
                GameOverCounter = 200;

                return true;
            }

            // Clearing the music flag lets the block below restart the in-game music in this same
            // call.
            if (CurrentLevelData.LevelComplete)
            {
                MediaPlayer.Stop();
                _musicPlaying = false;
                CurrentLevelNumber++;
                CurrentLevelData = Level.Create(this, CurrentLevelNumber);
            }

            if (!_musicPlaying)
            {
                _musicPlaying = true;
                MediaPlayer.Volume = .3f;
                MediaPlayer.Play(Game1.IngameMusic);
            }

            return true;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            CurrentLevelData.Draw(spriteBatch);

            // The score is padded to eight digits, so 1234 shows as 00001234.
            spriteBatch.DrawString(Game1.SpriteFont, this.Score.ToString("00000000"), ScorePosition, Color.White);

            // Life icons are drawn right to left at 24-pixel steps from x = 773; three lives land
            // at 773, 749 and 725.
            var lifePosition = 773;
            if (Lives > 0)
            {
                for (var a = 0; a < Lives; a++)
                {
                    spriteBatch.Draw(Game1.LifeTexture, new Vector2(lifePosition, 27), Color.FromNonPremultiplied(255, 255, 255, 128));
                    lifePosition -= 24;
                }
            }

            if (GameOverCounter > 0)
            {
                // Blinks the text: it shows while the counter % 20 is below 10, giving 10 frames
                // on and 10 off.
                if ((GameOverCounter % 20) < 10)
                {
                    spriteBatch.DrawString(Game1.SpriteFont, "GAME OVER!", new Vector2(4, 4), Color.White);
                }
            }
        }
    }
}
