/*
 * A suggested move: the block at position, moving in direction, makes a match; lineBefore and
 * lineAfter, when set, are adjacent runs.
 */
namespace Alnolix.Match3Logic
{
  public class Match3Hint
  {
    public readonly int position;
    public readonly UpdateDirection direction;
    public Match3Line lineBefore;
    public Match3Line lineAfter;

    internal Match3Hint(UpdateDirection direction, int position)
    {
      this.direction = direction;
      this.position = position;
    }
  }
}
