/*
 * Moves, animates and kills the player character on the tile grid. Movement advances 2 pixels per
 * call and only checks walls or accepts perpendicular turns when the position is aligned with a
 * tile; each time a new tile is entered, ApplyTrace stamps it into the trace grid and ages every
 * other cell. Die starts a 50-step death animation that Draw plays out, fading the sprite while
 * sliding it down; IsDead is true from Die onward and LifeLost only after the animation ends. Draw
 * also advances the walking animation, so its timing follows Draw calls.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace CannedBeer
{
    public class Player : ICharacter
    {
        private int _animationPointer;
        /// <summary>
        /// Walking frames played back and forth, advancing one step every 10 ticks.
        /// </summary>
        private readonly int[] _cells = { 0, 1, 2, 3, 2, 1 };
        /// <summary>
        /// Tile where the trace was last stamped; -1 ensures the first tile is always recorded.
        /// </summary>
        private int LastStoredTraceX { get; set; } = -1;
        private int LastStoredTraceY { get; set; } = -1;
        private bool _isDead;

        /// <summary>
        /// Starting direction is the first of Down, Left, Right that is blocked by a wall or the
        /// grid edge, or Up if all three are open.
        /// </summary>
        public Player(int[,] walls, int physicalX, int physicalY)
        {
            X = physicalX;
            Y = physicalY;
            GetTilePosition(out var x, out var y);
            if (!CanMove(Direction.Down, x, y, walls))
            {
                Direction = Direction.Down;
            }
            else if (!CanMove(Direction.Left, x, y, walls))
            {
                Direction = Direction.Left;
            }
            else if (!CanMove(Direction.Right, x, y, walls))
            {
                Direction = Direction.Right;
            }
            else
            {
                Direction = Direction.Up;
            }
        }

        public bool FacingRight { get; set; }

        private int DieCounter { get; set; }

        /// <summary>
        /// True only after the death animation has finished in Draw; Respawn clears it.
        /// </summary>
        public bool LifeLost => _isDead && DieCounter <= 0;

        public int X { get; set; }
        public int Y { get; set; }

        public Direction Direction { get; set; }

        public void GetTilePosition(out int x, out int y)
        {
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);
        }

        /// <summary>
        /// Inset 2 pixels from the top-left and 28 by 28, so objects must overlap the sprite
        /// slightly to count as touching.
        /// </summary>
        public Rectangle CollisionRectangle => new Rectangle(X + 2, Y + 2, 28, 28);

        public bool CollidesWith(ICharacter other) => CollisionRectangle.Intersects(other.CollisionRectangle);

        public void Respawn()
        {
            _isDead = false;
            DieCounter = 0;
        }

        public void Draw(SpriteBatch spriteBatch, long ticks)
        {
            if (_isDead)
            {
                return;
            }
            // Frame changes every 10 ticks regardless of whether the player moves.
            if (ticks % 10 == 0)
            {
                _animationPointer++;
                if (_animationPointer >= _cells.Length)
                {
                    _animationPointer = 0;
                }
            }
            var screenPosition = new Rectangle(X, Y, Game1.TileWidth, Game1.TileHeight);
            var sprite = new Rectangle(_cells[_animationPointer] * 32, 0, 32, 32);
            // Death animation: red tint whose alpha falls from 200 (50*4) by 4 per call while the
            // sprite drops 5 pixels per call; when the counter reaches 0 the player is dead and no
            // longer drawn.
            if (DieCounter > 0)
            {
                spriteBatch.Draw(
                    Game1.PlayerTexture,
                    screenPosition,
                    sprite,
                    Color.FromNonPremultiplied(255, 0, 0, DieCounter * 4),
                    0,
                    Vector2.Zero,
                    FacingRight ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
                DieCounter--;
                Y += 5;
                if (DieCounter <= 0)
                {
                    _isDead = true;
                }
                return;
            }
            spriteBatch.Draw(
                Game1.PlayerTexture,
                screenPosition,
                sprite,
                Color.White,
                0,
                Vector2.Zero,
                FacingRight ? SpriteEffects.FlipHorizontally : SpriteEffects.None, 0);
        }

        public void Die()
        {
            DieCounter = 50;
        }

        /// <summary>
        /// True during the death animation and after it, which stops movement and collision
        /// handling in Level.Logic.
        /// </summary>
        public bool IsDead => _isDead || DieCounter > 0;

        /// <summary>
        /// Between tiles the player keeps moving without checks; on a tile it moves only if the
        /// current direction is open, and the tile is recorded in the trace even when blocked.
        /// </summary>
        public void MoveMoreOfSame(int[,] walls, int[,] playerTrace)
        {
            if (IsDead)
            {
                return;
            }
            if (!Game1.PhysicalCoordinateIsOnTile(X, Y))
            {
                ApplySpeed();
                return;
            }
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out var tileX, out var tileY);
            if (CanMove(Direction, tileX, tileY, walls))
            {
                ApplySpeed();
            }
            ApplyTrace(playerTrace, tileX, tileY);
        }

        public void MoveNewDirection(int[,] walls, Direction newDirection, int[,] playerTrace)
        {
            if (IsDead)
            {
                return;
            }
            // Between tiles only a reversal along the same axis is accepted; a perpendicular key
            // is ignored and the player keeps moving until it reaches a tile.
            if (!Game1.PhysicalCoordinateIsOnTile(X, Y))
            {
                if (((Direction == Direction.Up || Direction == Direction.Down)
                     && (newDirection == Direction.Up || newDirection == Direction.Down))
                    || ((Direction == Direction.Left || Direction == Direction.Right)
                        && (newDirection == Direction.Left || newDirection == Direction.Right)))
                {
                    Direction = newDirection;
                }
                ApplySpeed();
                return;
            }
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out var x, out var y);
            // On a tile the new direction is taken only if open; otherwise the old one is kept and
            // the player moves on if that is open.
            if (CanMove(newDirection, x, y, walls))
            {
                Direction = newDirection;
            }
            if (CanMove(Direction, x, y, walls))
            {
                ApplySpeed();
            }
            ApplyTrace(playerTrace, x, y);
        }

        /// <summary>
        /// Runs only when a new tile is entered. The tile is set to 1000 and then every positive
        /// cell, including the new one, loses 1, so a tile entered k tiles ago holds 999-k: the one
        /// just entered reads 999, the one before 998.
        /// </summary>
        private void ApplyTrace(int[,] playerTrace, int tileX, int tileY)
        {
            if (tileX == LastStoredTraceX && tileY == LastStoredTraceY)
            {
                return;
            }
            playerTrace[tileX, tileY] = 1000;
            LastStoredTraceX = tileX;
            LastStoredTraceY = tileY;
            for (var y = 0; y < Game1.TilesY; y++)
            {
                for (var x = 0; x < Game1.TilesX; x++)
                {
                    if (playerTrace[x, y] > 0)
                    {
                        playerTrace[x, y]--;
                    }
                }
            }
        }

        /// <summary>
        /// Moves 2 pixels per call in the current direction.
        /// </summary>
        private void ApplySpeed()
        {
            switch (Direction)
            {
                case Direction.Up:
                    Y -= 2;
                    break;
                case Direction.Right:
                    X += 2;
                    break;
                case Direction.Down:
                    Y += 2;
                    break;
                case Direction.Left:
                    X -= 2;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Blocks only at the grid edge or on code 1; temporary walls (2) and open floor are
        /// passable.
        /// </summary>
        private bool CanMove(Direction direction, int tileX, int tileY, int[,] walls)
        {
            switch (direction)
            {
                case Direction.Up:
                    return tileY > 0 && walls[tileX, tileY - 1] != 1;
                case Direction.Right:
                    return tileX < Game1.TilesX - 1 && walls[tileX + 1, tileY] != 1;
                case Direction.Down:
                    return tileY < Game1.TilesY - 1 && walls[tileX, tileY + 1] != 1;
                case Direction.Left:
                    return tileX > 0 && walls[tileX - 1, tileY] != 1;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
