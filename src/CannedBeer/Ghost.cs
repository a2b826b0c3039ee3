/*
 * Moves a ghost in pixel steps over a grid of walls indexed [x, y], where a value of 0 means open.
 * The ghost reconsiders its direction only when IsOnTile reports that it sits exactly on a tile;
 * the caller then picks Hunt, FreeTurn or ForcedTurn, and Move advances Speed pixels. The scared
 * and dying states are timed by counters that drop inside Draw, so their length is counted in Draw
 * calls. When dying finishes, ShouldBeRemoved becomes true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CannedBeer
{
    public class Ghost : ICharacter
    {
        /// <summary>
        /// Set to 255 by Die and decremented once per Draw. It also serves as the alpha of the
        /// fading sprite.
        /// </summary>
        private int DieCounter { get; set; }
        /// <summary>
        /// Set by GetScared and decremented once per Draw. The ghost is scared while it is
        /// positive.
        /// </summary>
        private int ScaredCounter { get; set; }

        private bool _isDead;

        public Direction Direction { get; set; }

        public int Speed { get; set; } = 1;

        public int SpawnTimer { get; set; }

        public bool IsSpawned { get; set; }

        public bool IsHunting { get; set; }

        public int X { get; set; }

        public int Y { get; set; }
        private int OriginalX { get; set; }
        private int OriginalY { get; set; }

        public int GhostOffset { get; set; }

        public void GetTilePosition(out int x, out int y)
        {
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);
        }

        public Rectangle CollisionRectangle
        {
            // Inset by 2 pixels on each side, leaving 28x28 inside the 32x32 sprite, so sprites
            // that only touch at their edges do not collide.
            get { return new Rectangle(X + 2, Y + 2, 28, 28); }
        }

        public bool CollidesWith(ICharacter other)
        {
            return CollisionRectangle.Intersects(other.CollisionRectangle);
        }

        Color Color { get; }

        int Index { get; }
        /// <summary>
        /// Both start at -1, so the first Draw moves the timer to 0 and the frame index to 0.
        /// </summary>
        int AnimationIndex { get; set; } = -1;
        int AnimationTimer { get; set; } = -1;

        public Ghost(int index)
        {
            Index = index;

            // Next(0, 4) yields 0 to 3. The turn code treats these values cyclically, with +1 as
            // the right turn and -1 as the left turn.
            this.Direction = (Direction) Game1.Random.Next(0, 4);
            // The tint cycles through five colours by Index, so ghosts 0 and 5 share the same
            // colour.
            switch (Index%5)
            {
                case 0:
                    Color = Color.FromNonPremultiplied(255, 127, 127, 255);
                    break;
                case 1:
                    Color = Color.FromNonPremultiplied(127, 255, 127, 255);
                    break;
                case 2:
                    Color = Color.FromNonPremultiplied(255, 127, 255, 255);
                    break;
                case 3:
                    Color = Color.FromNonPremultiplied(255, 255, 127, 255);
                    break;
                case 4:
                    Color = Color.FromNonPremultiplied(127, 255, 255, 255);
                    break;
            }
        }

        public void StoreOriginalPosition()
        {
            this.OriginalX = this.X;
            this.OriginalY = this.Y;
        }

        public void RestoreOriginalPosition()
        {
            this.X = this.OriginalX;
            this.Y = this.OriginalY;
        }

        public bool IsDead
        {
            // True from Die onward, both during the dying animation and after it.
            get { return _isDead || DieCounter > 0; }
        }

        public bool ShouldBeRemoved
        {
            // True only once the dying animation has fully run out.
            get { return _isDead && !(DieCounter > 0); }
        }

        public void GetScared(int level)
        {
            // The level shortens the scare: level 1 gives 68 and level 35 or above gives 0. Higher
            // indexes stay scared longer; for example, Index 2 on level 1 gives 190 + 8 + 68 =
            // 266.
            var scareTime = 70 - (level*2);
            if (scareTime < 0)
            {
                scareTime = 0;
            }

            ScaredCounter = 190 + (Index*4) + scareTime;

            // Force turnaround
            if (this.Direction == Direction.Up)
            {
                this.Direction = Direction.Down;
            }
            else if (this.Direction == Direction.Right)
            {
                this.Direction = Direction.Left;
            }
            else if (this.Direction == Direction.Down)
            {
                this.Direction = Direction.Up;
            }
            else if (this.Direction == Direction.Left)
            {
                this.Direction = Direction.Right;
            }
        }

        public bool IsScared
        {
            get { return ScaredCounter > 0; }
        }

        public void Die()
        {
            DieCounter = 255;
        }

        public void Draw(SpriteBatch spriteBatch, long ticks)
        {
            if (_isDead)
            {
                return;
            }

            var destination = new Rectangle(X, Y, Game1.TileWidth, Game1.TileHeight);

            // Dying: the sprite is tinted red, fades by one alpha step and rises 4 pixels per
            // Draw. Over 255 frames that is 1020 pixels. Move returns early while dead, so only
            // this code changes the position.
            if (DieCounter > 0)
            {
                spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(384, 0, 32, 32), Color.FromNonPremultiplied(255, 0, 0, DieCounter));

                DieCounter--;
                Y = Y - 4;
                if (DieCounter <= 0)
                {
                    _isDead = true;
                }
                return;
            }

            if (IsScared)
            {
                ScaredCounter--;
                // Solid blue while the counter is above 100. During the last 100 frames it
                // alternates between blue and the ghost's own colour every 10 frames.
                if (ScaredCounter > 100 || ScaredCounter%20 < 10)
                {
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(384, 0, 32, 32), Color.Blue);
                }
                else
                {
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(384, 0, 32, 32), Color);
                }
                return;
            }

            // The timer cycles 0 to 10, so the walk frame (0 to 2) advances once every 11 draws.
            AnimationTimer++;
            if (AnimationTimer > 10)
            {
                AnimationTimer = 0;
            }
            if (AnimationTimer == 0)
            {
                AnimationIndex++;
                if (AnimationIndex > 2)
                {
                    AnimationIndex = 0;
                }
            }

            var drawingColor = IsScared ? Color.Blue : Color;

            // While SpawnTimer is positive, the ghost is hidden on 10 of every 20 values, which
            // makes it blink. This method only reads SpawnTimer.
            if (SpawnTimer > 0 && (SpawnTimer % 20 < 10))
            {
                return;
            }

            // The sheet holds three 32-pixel frames per direction: Up in columns 0–2, Right in
            // 3–5, Down in 6–8 and Left in 9–11. The image at x = 384 is the scared and dying
            // sprite.
            switch (this.Direction)
            {
                case Direction.Up:
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(32 * AnimationIndex, 0, 32, 32), drawingColor);
                    break;
                case Direction.Right:
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(32 * (AnimationIndex + 3), 0, 32, 32), drawingColor);
                    break;
                case Direction.Down:
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(32 * (AnimationIndex + 6), 0, 32, 32), drawingColor);
                    break;
                case Direction.Left:
                    spriteBatch.Draw(Game1.GhostTexture, destination, new Rectangle(32 * (AnimationIndex + 9), 0, 32, 32), drawingColor);
                    break;
            }
        }

        /// <summary>
        /// Returns whether the ghost is tile-aligned; only then does canMove reflect the tile
        /// ahead. Between tiles canMove is true, so the ghost keeps sliding until it reaches the
        /// next tile.
        /// </summary>
        public bool IsOnTile(int[,] walls, out bool canMove)
        {
            if (Game1.PhysicalCoordinateIsOnTile(X, Y))
            {
                int x, y;
                Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);

                canMove = CanMove(this.Direction, x, y, walls);
                return true;
            }

            canMove = true;
            return false;
        }

        /// <summary>
        /// Also reports the tile ahead for Hunt. Off a tile the reported tile stays (0, 0).
        /// </summary>
        public bool IsOnTile(int[,] walls, out bool canMove, out int nextX, out int nextY)
        {
            nextX = 0;
            nextY = 0;

            if (Game1.PhysicalCoordinateIsOnTile(X, Y))
            {
                int x, y;
                Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);

                canMove = CanMove(this.Direction, x, y, walls, out nextX, out nextY);
                return true;
            }

            canMove = true;
            return false;
        }

        public void Move()
        {
            if (IsDead)
            {
                return;
            }

            // While scared, the ghost moves only on even counter values. With one decrement per
            // Draw, that means every other frame, so it moves at half speed.
            if (IsScared && (ScaredCounter%2 != 0))
            {
                return;
            }

            switch (this.Direction)
            {
                case Direction.Up:
                    Y -= Speed;
                    break;
                case Direction.Right:
                    X += Speed;
                    break;
                case Direction.Down:
                    Y += Speed;
                    break;
                case Direction.Left:
                    X -= Speed;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The candidates are straight ahead (only if the caller found it open, using the caller's
        /// nextX/nextY), a left turn and a right turn; reversing is only a fallback. Each candidate
        /// is scored by playerTrace at its next tile, and the highest score wins. For example,
        /// straight 3, left 7 and right 7 sort stably to left, right, straight, so left is chosen.
        /// If all scores are equal, one is picked at random.
        /// </summary>
        public void Hunt(int[,] walls, int[,] playerTrace, ref bool canMoveInCurrentDirection, int nextX, int nextY)
        {
            var scores = new List<TurnOperation>();

            int tileX, tileY;
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out tileX, out tileY);

            // Left is the direction minus one, wrapping 0 to 3. Right is plus one, wrapping 3 to
            // 0.
            var leftDirection = (Direction) ((int) this.Direction - 1 < 0 ? 3 : (int) this.Direction - 1);
            var rightDirection = (Direction) ((int) this.Direction + 1 > 3 ? 0 : (int) this.Direction + 1);

            if (canMoveInCurrentDirection)
            {
                scores.Add(new TurnOperation(this.Direction, nextX, nextY, playerTrace[nextX, nextY]));
            }

            int nextLeftX, nextLeftY;
            int nextRightX, nextRightY;

            var canMoveLeft = CanMove(leftDirection, tileX, tileY, walls, out nextLeftX, out nextLeftY);
            var canMoveRight = CanMove(rightDirection, tileX, tileY, walls, out nextRightX, out nextRightY);

            if (canMoveLeft)
            {
                scores.Add(new TurnOperation(leftDirection, nextLeftX, nextLeftY, playerTrace[nextLeftX, nextLeftY]));
            }

            if (canMoveRight)
            {
                scores.Add(new TurnOperation(rightDirection, nextRightX, nextRightY, playerTrace[nextRightX, nextRightY]));
            }

            // The ref flag is reused to report whether any way forward exists.
            canMoveInCurrentDirection = scores.Count > 0;
            if (!canMoveInCurrentDirection)
            {
                // No where to go... Turn in opposite direction!
                var directionBack = (Direction) ((int) this.Direction - 2 < 0 ? (int) this.Direction + 2 : (int) this.Direction - 2);

                // Make sure the ghost can move back!
                int nextBackX, nextBackY;
                canMoveInCurrentDirection = CanMove(directionBack, tileX, tileY, walls, out nextBackX, out nextBackY);

                if (canMoveInCurrentDirection)
                {
                    this.Direction = directionBack;
                }

                return;
            }

            scores = scores.OrderByDescending(x => x.Score).ToList();

            if (scores.Count > 0 && scores.First().Score == scores.Last().Score)
            {
                var index = Game1.Random.Next(0, scores.Count);

                this.Direction = scores[index].Direction;
            }
            else
            {
                this.Direction = scores.First().Direction;
            }
        }

        /// <summary>
        /// Turns left or right whenever either side is open, even if the way ahead is also open,
        /// choosing at random when both are. If neither side is open, it keeps its direction and
        /// reports whether it can go on.
        /// </summary>
        public void FreeTurn(int[,] walls, out bool canMoveInCurrentDirection)
        {
            int x, y;
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);

            var leftDirection = (Direction) ((int) this.Direction - 1 < 0 ? 3 : (int) this.Direction - 1);
            var rightDirection = (Direction) ((int) this.Direction + 1 > 3 ? 0 : (int) this.Direction + 1);

            var canMoveLeft = CanMove(leftDirection, x, y, walls);
            var canMoveRight = CanMove(rightDirection, x, y, walls);

            if (canMoveLeft && canMoveRight)
            {
                this.Direction = Game1.Random.Next(0, 2) == 0 ? leftDirection : rightDirection;
                canMoveInCurrentDirection = true;
            }
            else if (canMoveLeft)
            {
                this.Direction = leftDirection;
                canMoveInCurrentDirection = true;
            }
            else if (canMoveRight)
            {
                this.Direction = rightDirection;
                canMoveInCurrentDirection = true;
            }
            else
            {
                canMoveInCurrentDirection = CanMove(this.Direction, x, y, walls);
            }
        }

        /// <summary>
        /// Like FreeTurn, except that with both sides blocked it tries to reverse. The reverse is
        /// right plus one, so for Up (0) right is 1 and the reverse is 2. If reversing is also
        /// blocked, it keeps its direction and reports whether that is open.
        /// </summary>
        public void ForcedTurn(int[,] walls, out bool canMove)
        {
            int x, y;
            Game1.PhysicalCoordinatesToTileCoordinates(X, Y, out x, out y);

            var leftDirection = (Direction)((int) this.Direction - 1 < 0 ? 3 : (int) this.Direction - 1);
            var rightDirection = (Direction)((int) this.Direction + 1 > 3 ? 0 : (int) this.Direction + 1);

            var canMoveLeft = CanMove(leftDirection, x, y, walls);
            var canMoveRight = CanMove(rightDirection, x, y, walls);

            if (canMoveLeft && canMoveRight)
            {
                this.Direction = Game1.Random.Next(0, 2) == 0 ? leftDirection : rightDirection;
                canMove = true;
            }
            else if (canMoveLeft)
            {
                this.Direction = leftDirection;
                canMove = true;
            }
            else if (canMoveRight)
            {
                this.Direction = rightDirection;
                canMove = true;
            }
            else
            {
                var backDirection = (Direction) ((int) rightDirection + 1 > 3 ? 0 : (int) rightDirection + 1);
                if (CanMove(backDirection, x, y, walls))
                {
                    this.Direction = backDirection;
                    canMove = true;
                }
                else
                {
                    canMove = CanMove(this.Direction, x, y, walls);
                }
            }
        }

        private bool CanMove(Direction direction, int tileX, int tileY, int[,] walls)
        {
            int newX;
            int newY;
            return CanMove(direction, tileX, tileY, walls, out newX, out newY);
        }

        /// <summary>
        /// Computes the neighbouring tile in the given direction. It returns false when the ghost
        /// is dead, when the neighbour lies outside the TilesX by TilesY grid, or when the
        /// neighbour's walls value is nonzero. newX/newY hold the neighbour even when false is
        /// returned, except for a dead ghost, where they stay at the current tile.
        /// </summary>
        private bool CanMove(Direction direction, int tileX, int tileY, int[,] walls, out int newX, out int newY)
        {
            newX = tileX;
            newY = tileY;

            if (IsDead)
            {
                return false;
            }

            switch (direction)
            {
                case Direction.Up:
                    newY = tileY - 1;

                    if (newY < 0)
                    {
                        return false;
                    }

                    return tileY > 0 && walls[newX, newY] == 0;
                case Direction.Right:
                    newX = tileX + 1;

                    if (newX >= Game1.TilesX)
                    {
                        return false;
                    }

                    return tileX <= Game1.TilesX - 1 && walls[newX, newY] == 0;
                case Direction.Down:
                    newY = tileY + 1;

                    if (newY >= Game1.TilesY)
                    {
                        return false;
                    }

                    return tileY <= Game1.TilesY - 1 && walls[newX, newY] == 0;
                case Direction.Left:
                    newX = tileX - 1;

                    if (newX < 0)
                    {
                        return false;
                    }

                    return tileX > 0 && walls[newX, newY] == 0;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
