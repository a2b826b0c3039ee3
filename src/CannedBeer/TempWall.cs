/*
 * Represents an edible temporary wall tile as a collidable object placed at its grid cell times
 * the tile size. It reports a collision only with a Player, deferring to the player's smaller
 * rectangle, and draws nothing because Level.Draw renders it from the wall grid.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CannedBeer
{
    public class TempWall : ICharacter
    {
        public int PhysicalX { get; }

        public int PhysicalY { get; }

        public int GridX { get; }

        public int GridY { get; }

        public TempWall(int gridX, int gridY)
        {
            GridX = gridX;
            GridY = gridY;
            PhysicalX = GridX * Game1.TileWidth;
            PhysicalY = GridY * Game1.TileHeight;
        }

        public Rectangle CollisionRectangle => new Rectangle(PhysicalX, PhysicalY, Game1.TileWidth, Game1.TileHeight);

        public bool CollidesWith(ICharacter other)
        {
            return other is Player && other.CollidesWith(this);
        }

        public void Draw(SpriteBatch spriteBatch, long ticks)
        {
            // Should not appear.
        }
    }
}
