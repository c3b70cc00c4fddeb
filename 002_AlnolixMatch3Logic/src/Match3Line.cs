/*
 * A run of matching cells, stored as array indexes. Only runs of three or more get root set to
 * themselves and a childs set; CheckMatches links crossing runs through parent, root and childs.
 */
using System.Collections.Generic;

namespace Alnolix.Match3Logic
{
  public enum MatchType
  {
    Gorizontal,
    Vertical,
    Cross
  }

  public class Match3Line
  {
    public readonly MatchType type;
    public readonly List<int> positions;
    public readonly HashSet<Match3Line> childs;
    public Match3Line parent;
    public Match3Line root;

    internal Match3Line(MatchType type, List<int> positions)
    {
      this.type = type;
      this.positions = positions;

      if (positions.Count > 2)
      {
        root = this;
        childs = new HashSet<Match3Line>();
      }
    }
  }
}
