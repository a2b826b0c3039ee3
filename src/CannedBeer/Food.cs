/*
 * Food item at an integer position that checks overlap with other characters using 8 by 8 boxes
 * and draws the shared food texture untinted.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CannedBeer
{
    public class Food : ICharacter
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Rectangle CollisionRectangle
        {
            // The box is rebuilt on each read, so a change to X or Y applies at once.
            get { return new Rectangle(X, Y, 8, 8); }
        }

        public bool CollidesWith(ICharacter other)
        {
            return CollisionRectangle.Intersects(other.CollisionRectangle);
        }

        public void Draw(SpriteBatch spriteBatch, long ticks)
        {
            spriteBatch.Draw(Game1.FoodTexture, new Vector2(X, Y), Color.White);
        }
    }
}
