/*
 * Defines the four movement directions and the contract game objects implement: collision
 * rectangle, collision test, tick-based drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CannedBeer
{
    public enum Direction
    {
        Up,
        Right,
        Down,
        Left
    }

    public interface ICharacter
    {
        Rectangle CollisionRectangle { get; }

        bool CollidesWith(ICharacter other);

        void Draw(SpriteBatch spriteBatch, long ticks);
    }
}
