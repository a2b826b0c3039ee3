/*
 * A powerup at integer coordinates, drawn with a shared texture and tested for overlap with other
 * characters through a fixed 10-by-10 box.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CannedBeer
{
    public class Powerup : ICharacter
    {
        public int X { get; set; }

        public int Y { get; set; }

        /// <summary>
        /// Rebuilt on each read, so the box follows the current X and Y.
        /// </summary>
        public Rectangle CollisionRectangle => new Rectangle(X, Y, 10, 10);

        public bool CollidesWith(ICharacter other) => CollisionRectangle.Intersects(other.CollisionRectangle);

        public void Draw(SpriteBatch spriteBatch, long ticks)
        {
            spriteBatch.Draw(Game1.PowerupTexture, new Vector2(X, Y), Color.White);
        }
    }
}
