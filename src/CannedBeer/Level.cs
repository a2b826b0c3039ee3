/*
 * Builds a maze level from a fixed-size byte file and runs its per-tick rules and drawing. The
 * constructor turns one byte per tile into walls, temporary walls, food, powerups, ghosts and the
 * player; Create and ResetLevel pick the file by level number and, on a reset, carry over the old
 * level's remaining food, powerups and living original ghosts. Logic is called once per tick and
 * advances the _ticks counter that Draw uses for blinking and pulsing. The _walls grid is passed
 * to the player and ghosts for movement, and the _playerTrace grid is written by the player and
 * read by hunting ghosts. Logic returns false only when a life is lost with no lives left;
 * clearing the level sets LevelComplete after a 100-tick level-up phase.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.IO;

namespace CannedBeer
{
    public class Level
    {
        /// <summary>
        /// Per-tile wall code: 0 open, 1 solid wall, 2 temporary wall that the player may pass
        /// through and eat; drawing treats any value above 0 as a wall.
        /// </summary>
        private readonly int[,] _walls = new int[Game1.TilesX, Game1.TilesY];
        /// <summary>
        /// Per-tile freshness of the player's path, written by Player.ApplyTrace (1000 on entry,
        /// minus one per later tile entered) and passed to hunting ghosts.
        /// </summary>
        private readonly int[,] _playerTrace = new int[Game1.TilesX, Game1.TilesY];
        /// <summary>
        /// Temporary walls still standing; eating one removes it here and zeroes its _walls cell.
        /// </summary>
        private readonly List<TempWall> _tempWalls = new List<TempWall>();
        /// <summary>
        /// Remaining food; the level is finished once this list and _powerups are both empty.
        /// </summary>
        private readonly List<ICharacter> _foods = new List<ICharacter>();
        private readonly List<Ghost> _ghosts = new List<Ghost>();
        private readonly List<Powerup> _powerups = new List<Powerup>();
        /// <summary>
        /// Number of Logic calls since this Level was built; a reset builds a new Level, so the Get
        /// ready period and ghost start delays start again from zero.
        /// </summary>
        private long _ticks;
        private Player _player;

        /// <summary>
        /// Reads TilesX*TilesY bytes row by row (x varies fastest) and builds the level in two
        /// passes. If the file is shorter, FileStream.ReadByte yields -1 for the rest, which both
        /// passes treat as an open tile with no food. isRecreate skips powerups and the food under
        /// ghost starts; on a reset Create then copies those lists from the old level.
        /// </summary>
        private Level(GameData gameData, int levelIndex, bool isRecreate, string levelFilename)
        {
            GameData = gameData;
            LevelIndex = levelIndex;
            var fileContents = new int[Game1.TilesX, Game1.TilesY];
            using (var fs = File.OpenRead(levelFilename))
            {
                for (var y = 0; y < Game1.TilesY; y++)
                {
                    for (var x = 0; x < Game1.TilesX; x++)
                    {
                        fileContents[x, y] = fs.ReadByte();
                    }
                }
                fs.Close();
            }
            // (-1,-1) marks "not found" so the check after the first pass can reject a level with
            // no spawn tile.
            GhostSpawnPosition = new Point(-1, -1);
            // First pass builds only the wall grid and spawn point: code 1 is a wall, 6 is a wall
            // that is also the ghost spawn (the last one read wins), 3 is a temporary wall, and
            // every other code is open floor.
            for (var y = 0; y < Game1.TilesY; y++)
            {
                for (var x = 0; x < Game1.TilesX; x++)
                {
                    switch (fileContents[x, y])
                    {
                        case 1:
                            _walls[x, y] = 1;
                            break;
                        case 6:
                            _walls[x, y] = 1;
                            GhostSpawnPosition = new Point(x, y);
                            break;
                        case 3:
                            CreateTempWall(x, y);
                            break;
                        default:
                            _walls[x, y] = 0;
                            break;
                    }
                }
            }
            if (GhostSpawnPosition.X < 0)
            {
                throw new Exception("No ghost spawn position.");
            }
            // Second pass runs after _walls is complete because Player's constructor inspects the
            // walls around its tile to choose a starting direction. Codes: 0 food, 5 ghost start
            // with food beneath it, 4 player, 2 powerup.
            for (var y = 0; y < Game1.TilesY; y++)
            {
                for (var x = 0; x < Game1.TilesX; x++)
                {
                    switch (fileContents[x, y])
                    {
                        case 0:
                            CreateFood(x, y);
                            break;
                        case 5:
                            CreateGhost(x, y);
                            if (!isRecreate)
                            {
                                CreateFood(x, y);
                            }
                            break;
                        case 4:
                            CreatePlayer(x, y);
                            break;
                        case 2:
                            if (!isRecreate)
                            {
                                CreatePowerup(x, y);
                            }
                            break;
                    }
                }
            }
            // Minimum ghost count is the larger of a level-based and a layout-based value, each at
            // least 1. Example: level file 5 gives LevelIndex 4 and (4+1)/2 = 2; a layout with 4
            // ghosts gives 4-2 = 2, one with 12 gives 12/3 = 4, so the minimum is 2 or 4.
            var initialGhostMin = (LevelIndex + 1) / 2;
            initialGhostMin = initialGhostMin < 1 ? 1 : initialGhostMin;
            var automaticGhostMin = _ghosts.Count > 10 ? _ghosts.Count / 3 : _ghosts.Count - 2;
            automaticGhostMin = automaticGhostMin < 1 ? 1 : automaticGhostMin;
            MinimumGhosts = Math.Max(initialGhostMin, automaticGhostMin);
        }

        /// <summary>
        /// Zero-based: Create passes the file number minus one.
        /// </summary>
        private int LevelIndex { get; }

        private GameData GameData { get; }

        public int MinimumGhosts { get; }

        /// <summary>
        /// Set by Logic once the level-up countdown ends.
        /// </summary>
        public bool LevelComplete { get; set; }

        /// <summary>
        /// Counts down the 100-tick level-up phase; while positive, Logic does nothing else and
        /// Draw shows only the blinking player.
        /// </summary>
        private int LevelUpTimer { get; set; }

        /// <summary>
        /// Tile coordinates of the spawn wall tile where extra ghosts appear.
        /// </summary>
        public Point GhostSpawnPosition { get; }

        /// <summary>
        /// Records the wall both as an object for collision with the player and as code 2 in _walls
        /// for drawing and movement.
        /// </summary>
        private void CreateTempWall(int x, int y)
        {
            _tempWalls.Add(new TempWall(x, y));
            _walls[x, y] = 2;
        }

        /// <summary>
        /// Each code-4 tile replaces any player created before it.
        /// </summary>
        private void CreatePlayer(int x, int y)
        {
            Game1.TileCoordinatesToPhysicalCoordinates(x, y, out var physicalX, out var physicalY);
            _player = new Player(_walls, physicalX, physicalY);
        }

        private void CreatePowerup(int x, int y)
        {
            Game1.TileCoordinatesToPhysicalCoordinates(x, y, out var physicalX, out var physicalY);
            // Shifts the powerup 10 pixels right and down from the tile's top-left corner.
            physicalX += 10;
            physicalY += 10;
            _powerups.Add(new Powerup
            {
                X = physicalX,
                Y = physicalY,
            });
        }

        /// <summary>
        /// Ghost id and start delay come from the current list size, so the nth ghost added
        /// (counting from 0) waits 4n ticks after tick 150 before moving. The stored original
        /// position is what a reset restores. Returns the ghost so Logic can mark spawned extras.
        /// </summary>
        private Ghost CreateGhost(int x, int y)
        {
            Game1.TileCoordinatesToPhysicalCoordinates(x, y, out var physicalX, out var physicalY);
            var ghost = new Ghost(_ghosts.Count)
            {
                X = physicalX,
                Y = physicalY,
            };
            ghost.StoreOriginalPosition();
            ghost.GhostOffset = _ghosts.Count * 4;
            _ghosts.Add(ghost);
            return ghost;
        }

        private void CreateFood(int x, int y)
        {
            Game1.TileCoordinatesToPhysicalCoordinates(x, y, out var physicalX, out var physicalY);
            // Food sits 11 pixels in from the tile's top-left corner.
            physicalX += 11;
            physicalY += 11;
            _foods.Add(new Food
            {
                X = physicalX,
                Y = physicalY,
            });
        }

        /// <summary>
        /// Loads level file number level (1-based) from scratch.
        /// </summary>
        public static Level Create(GameData gameData, int level)
        {
            return Create(gameData, level, false, null);
        }

        /// <summary>
        /// Rebuilds the level after a lost life, keeping oldState's progress.
        /// </summary>
        public static Level ResetLevel(GameData gameData, int level, Level oldState)
        {
            return Create(gameData, level, true, oldState);
        }

        private static Level Create(GameData gameData, int level, bool isRecreate, Level oldState)
        {
            // Level 3 maps to Levels/0003.dat under the application's base directory; a missing
            // file throws.
            var levelFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Levels", $"{level:0000}.dat");
            if (!File.Exists(levelFilename))
            {
                throw new Exception("Level out of range.");
            }
            var newLevel = new Level(gameData, level - 1, isRecreate, levelFilename);
            // Food and powerups are the same objects as before, so eaten items stay eaten.
            // Temporary walls and the player come from the file again.
            if (oldState != null)
            {
                newLevel._powerups.Clear();
                foreach (var powerup in oldState._powerups)
                {
                    newLevel._powerups.Add(powerup);
                }
                newLevel._foods.Clear();
                foreach (var food in oldState._foods)
                {
                    newLevel._foods.Add(food);
                }
                newLevel._ghosts.Clear();
                // Only living original ghosts come back, moved to their start tiles; dead ghosts
                // and spawned extras are dropped, and the minimum-ghost rule in Logic adds
                // replacements later.
                foreach (var ghost in oldState._ghosts)
                {
                    if (ghost.IsDead || ghost.IsSpawned)
                    {
                        continue;
                    }
                    ghost.RestoreOriginalPosition();
                    newLevel._ghosts.Add(ghost);
                }
            }
            return newLevel;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            // Pulses temporary walls: alpha = sin(ticks/15)*100+120 varies between about 20 and
            // 220.
            var semiTransparentBlue = Color.FromNonPremultiplied(0, 0, 127, (int)(Math.Sin(_ticks / 15.0) * 100) + 120);
            var solidBlue = Color.FromNonPremultiplied(0, 0, 127, 255);
            for (var y = 0; y < Game1.TilesY; y++)
            {
                for (var x = 0; x < Game1.TilesX; x++)
                {
                    // Cells above 0 are drawn, so temporary walls (2) also get a wall sprite.
                    if (_walls[x, y] <= 0)
                    {
                        continue;
                    }
                    Game1.TileCoordinatesToPhysicalCoordinates(x, y, out var physicalX, out var physicalY);
                    // Sprite index picks a 32-pixel column of WallsTexture; 0 is used when no rule
                    // below matches.
                    var wallSprite = 0;
                    // Border corners get fixed corner sprites; other border tiles keep sprite 0.
                    switch (y)
                    {
                        case 0:
                            if (x == 0)
                            {
                                wallSprite = 6;
                            }
                            else if (x == Game1.TilesX - 1)
                            {
                                wallSprite = 7;
                            }
                            break;
                        case Game1.TilesY - 1:
                            if (x == 0)
                            {
                                wallSprite = 9;
                            }
                            else if (x == Game1.TilesX - 1)
                            {
                                wallSprite = 8;
                            }
                            break;
                        default:
                            // Interior tiles choose a sprite from which of the four neighbours
                            // (up, right, down, left) are walls; x±1 and y±1 stay inside the grid
                            // because x and y are not on the border here. For example, only the
                            // down and left neighbours being walls selects 7, the same sprite as
                            // the top-right border corner.
                            switch (x)
                            {
                                case 0:
                                case Game1.TilesX - 1:
                                    break;
                                default:
                                    if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] > 0)
                                    {
                                        wallSprite = 3;
                                    }
                                    else if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] > 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 2;
                                    }
                                    else if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] > 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 5;
                                    }
                                    else if (_walls[x, (y - 1)] > 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 4;
                                    }
                                    else if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 1;
                                    }
                                    else if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] > 0 && _walls[(x - 1), y] > 0)
                                    {
                                        wallSprite = 7;
                                    }
                                    else if (_walls[x, (y - 1)] == 0 && _walls[(x + 1), y] > 0 && _walls[x, (y + 1)] > 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 6;
                                    }
                                    else if (_walls[x, (y - 1)] > 0 && _walls[(x + 1), y] > 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 9;
                                    }
                                    else if (_walls[x, (y - 1)] > 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] == 0)
                                    {
                                        wallSprite = 4;
                                    }
                                    else if (_walls[x, (y - 1)] > 0 && _walls[(x + 1), y] == 0 && _walls[x, (y + 1)] == 0 && _walls[(x - 1), y] > 0)
                                    {
                                        wallSprite = 8;
                                    }
                                    break;
                            }
                            break;
                    }
                    // Temporary walls (value 2) take the pulsing tint, all others the solid one.
                    spriteBatch.Draw(
                        Game1.WallsTexture,
                        new Rectangle(physicalX, physicalY, Game1.TileWidth, Game1.TileHeight),
                        new Rectangle(wallSprite * 32, 0, 32, 32),
                        _walls[x, y] > 1 ? semiTransparentBlue : solidBlue);
                }
            }
            // During the level-up phase only the player is drawn, visible for 10 ticks out of
            // every 20.
            if (LevelUpTimer > 0)
            {
                if (LevelUpTimer % 20 < 10)
                {
                    _player.Draw(spriteBatch, _ticks);
                }
            }
            else
            {
                _foods.ForEach(x => x.Draw(spriteBatch, _ticks));
                _powerups.ForEach(x => x.Draw(spriteBatch, _ticks));
                _ghosts.ForEach(x => x.Draw(spriteBatch, _ticks));
                _player.Draw(spriteBatch, _ticks);
                // "Get ready!" blinks during the first 150 ticks, the same period before ghosts
                // start moving.
                if (_ticks < 150 && _ticks % 20 < 10)
                {
                    spriteBatch.DrawString(Game1.SpriteFont, "Get ready!", new Vector2(4, 4), Color.White);
                }
            }
        }

        /// <summary>
        /// Advances the level one tick with the current key states and returns false only on game
        /// over. Order matters: the level-up countdown short-circuits everything, ghosts move
        /// before the player, the player eats at most one food, one powerup and one temporary wall,
        /// completion is checked before ghost collisions, and a finished death animation triggers
        /// the reset last.
        /// </summary>
        public bool Logic(bool ctrlKey, bool upKey, bool downKey, bool leftKey, bool rightKey)
        {
            _ticks++;
            if (LevelUpTimer > 0)
            {
                // When the 100-tick countdown reaches 0 the level is marked complete; finishing
                // levels with LevelIndex 0, 5, 10 and so on (files 1, 6, 11) also grants a life.
                LevelUpTimer--;
                if (LevelUpTimer > 0)
                {
                    return true;
                }
                if (LevelIndex % 5 == 0)
                {
                    GameData.Lives++;
                }
                LevelComplete = true;
                return true;
            }
            // Extra ghosts appear at ticks 200, 400, 600 and so on, one per check, while the count
            // is below MinimumGhosts; SpawnTimer keeps each one still for 150 of its movement
            // ticks.
            if (_ticks > 100 && _ticks % 200 == 0 && _ghosts.Count < MinimumGhosts)
            {
                // Too little ghosts, add another.
                var newGhost = CreateGhost(GhostSpawnPosition.X, GhostSpawnPosition.Y);
                newGhost.IsSpawned = true;
                newGhost.SpawnTimer = 150;
            }
            // In the first 5 ticks, a ghost that starts on a tile with no way forward is turned so
            // it has an open direction once movement begins.
            if (_ticks <= 5 && !_player.IsDead)
            {
                foreach (var ghost in _ghosts)
                {
                    if (ghost.SpawnTimer > 0)
                    {
                        continue;
                    }
                    if (!ghost.IsOnTile(_walls, out var canMove) || canMove)
                    {
                        continue;
                    }
                    ghost.ForcedTurn(_walls, out canMove);
                }
            }
            if (_ticks > 150 && !_player.IsDead)
            {
                // Set before the start-delay check, so a hunter still waiting to start still
                // counts.
                var huntingGhostFound = false;
                foreach (var ghost in _ghosts)
                {
                    if (ghost.IsHunting)
                    {
                        huntingGhostFound = true;
                    }
                    if (_ticks < 150 + ghost.GhostOffset)
                    {
                        // Wait for every ghost to start moving.
                        continue;
                    }
                    if (ghost.SpawnTimer > 0)
                    {
                        // Don't do anything while respawning.
                        ghost.SpawnTimer--;
                        continue;
                    }
                    // IsOnTile reports whether the ghost is aligned with a tile and whether its
                    // current direction is open; turns are only chosen when aligned, otherwise it
                    // keeps going.
                    if (ghost.IsOnTile(_walls, out bool directionExists, out var nextX, out var nextY))
                    {
                        // Ghosts can change direction on tiles.
                        if (ghost.IsHunting)
                        {
                            // Hunting ghosts choose their direction from the player trace.
                            ghost.Hunt(_walls, _playerTrace, ref directionExists, nextX, nextY);
                            if (directionExists)
                            {
                                ghost.Move();
                            }
                        }
                        else
                        {
                            if (directionExists)
                            {
                                if (Game1.Random.Next(0, 3) == 0)
                                {
                                    // 1 in 3 turn chance even if he can continue.
                                    ghost.FreeTurn(_walls, out directionExists);
                                }
                                if (directionExists)
                                {
                                    ghost.Move();
                                }
                            }
                            else
                            {
                                ghost.ForcedTurn(_walls, out directionExists);
                                if (directionExists)
                                {
                                    ghost.Move();
                                }
                            }
                        }
                    }
                    else if (directionExists)
                    {
                        ghost.Move();
                    }
                }
                // Keeps at least one hunter: if none was found, the first ghost in the list is
                // made to hunt.
                if (!huntingGhostFound && _ghosts.Count > 0)
                {
                    _ghosts[0].IsHunting = true;
                }
            }
            if (!_player.IsDead)
            {
                // Left and right only set which way the sprite faces; movement follows the
                // priority up, down, left, right, where a key matching the current direction is
                // skipped so a lower-priority key can turn, and with no turn the player keeps
                // going straight.
                if (leftKey)
                {
                    _player.FacingRight = false;
                }
                else if (rightKey)
                {
                    _player.FacingRight = true;
                }
                if (upKey && _player.Direction != Direction.Up)
                {
                    _player.MoveNewDirection(_walls, Direction.Up, _playerTrace);
                }
                else if (downKey && _player.Direction != Direction.Down)
                {
                    _player.MoveNewDirection(_walls, Direction.Down, _playerTrace);
                }
                else if (leftKey && _player.Direction != Direction.Left)
                {
                    _player.MoveNewDirection(_walls, Direction.Left, _playerTrace);
                }
                else if (rightKey && _player.Direction != Direction.Right)
                {
                    _player.MoveNewDirection(_walls, Direction.Right, _playerTrace);
                }
                else
                {
                    _player.MoveMoreOfSame(_walls, _playerTrace);
                }

                // Each removal inside foreach is followed at once by break, because continuing to
                // enumerate a modified List<T> throws; this also limits eating to one item of each
                // kind per tick.
                foreach (var food in _foods)
                {
                    if (_player.CollidesWith(food))
                    {
                        Game1.EatSoundEffect.Play();
                        _foods.Remove(food);
                        GameData.Score += 10;
                        break;
                    }
                }
                foreach (var powerup in _powerups)
                {
                    if (_player.CollidesWith(powerup))
                    {
                        Game1.EatBonusSoundEffect.Play();
                        _powerups.Remove(powerup);
                        GameData.Score += 100;
                        // A powerup scares every ghost, passing LevelIndex.
                        _ghosts.ForEach(x => x.GetScared(LevelIndex));
                        break;
                    }
                }
                foreach (var tempWall in _tempWalls)
                {
                    if (_player.CollidesWith(tempWall))
                    {
                        Game1.EatWallSoundEffect.Play();
                        _tempWalls.Remove(tempWall);
                        GameData.Score += 5;
                        // Clearing the cell stops the wall being drawn; movement through it was
                        // already allowed because Player.CanMove blocks only code 1.
                        _walls[tempWall.GridX, tempWall.GridY] = 0;
                        break;
                    }
                }
            }
            // All food and powerups gone starts the 100-tick level-up phase; returning here skips
            // this tick's ghost collisions and life check.
            if (_foods.Count <= 0 && _powerups.Count <= 0)
            {
                LevelUpTimer = 100;
                return true;
            }
            if (!_player.IsDead)
            {
                // Removal is deferred until after the loop so the list is not changed while
                // enumerating; only the last ghost flagged in this pass is removed, others wait
                // for later ticks.
                Ghost ghostToRemove = null;
                foreach (var ghost in _ghosts)
                {
                    if (ghost.ShouldBeRemoved)
                    {
                        ghostToRemove = ghost;
                    }
                    // Dead ghosts are ignored; touching a scared one kills it for 250 points,
                    // touching any other starts the player's death animation.
                    if (!_player.CollidesWith(ghost) || ghost.IsDead)
                    {
                        continue;
                    }
                    if (ghost.IsScared)
                    {
                        Game1.GhostDieSoundEffect.Play();
                        ghost.Die();
                        GameData.Score += 250;
                    }
                    else
                    {
                        Game1.DieSoundEffect.Play();
                        _player.Die();
                    }
                }
                if (ghostToRemove != null)
                {
                    _ghosts.Remove(ghostToRemove);
                }
            }
            // LifeLost becomes true only once Player.Draw has played the 50-step death animation
            // to its end. With lives left, one is spent and the current level data is replaced by
            // a reset copy that keeps this level's food, powerups and living original ghosts.
            if (_player.LifeLost)
            {
                // No lives remaining means game over: false is returned and no reset happens.
                if (GameData.Lives <= 0)
                {
                    return false;
                }
                GameData.Lives--;
                GameData.CurrentLevelData = ResetLevel(GameData, GameData.CurrentLevelNumber, this);
            }
            return true;
        }
    }
}
