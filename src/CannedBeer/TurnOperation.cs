/*
 * Plain data record for a candidate turn: a Direction, optional destination tile coordinates and
 * an optional Score, set through three constructors; any value not passed stays 0, and all
 * properties remain settable after construction.
 */
namespace CannedBeer
{
    public class TurnOperation
    {
        public Direction Direction { get; set; }

        public int DestinationX { get; set; }

        public int DestinationY { get; set; }

        public int Score { get; set; }

        public TurnOperation(Direction direction)
        {
            Direction = direction;
        }

        public TurnOperation(Direction direction, int destinationX, int destinationY)
        {
            Direction = direction;
            DestinationX = destinationX;
            DestinationY = destinationY;
        }

        public TurnOperation(Direction direction, int destinationX, int destinationY, int score)
        {
            Direction = direction;
            DestinationX = destinationX;
            DestinationY = destinationY;
            Score = score;
        }
    }
}
