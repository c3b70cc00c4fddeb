/*
 * Holds one cell's block: its index in the field array, its type, a one-bit mask for that type,
 * and the mask of types it matches. Match3Field sets these through InitBlock when it creates a
 * block and through UpdatePosition when blocks shift or swap.
 */
using System.Collections.Generic;

namespace Alnolix.Match3Logic
{
  public class Match3Block
  {
    internal int blockPos = -1;
    internal uint blockType = 0;
    internal int bitMask = 0;
    internal int matchMask = 0;

    public static List<uint> ToTypesList(Match3Block[] blocks)
    {
      var list = new List<uint>();
      foreach (var block in blocks)
      {
        list.Add(block.BlockType);
      }
      return list;
    }
    
    public Match3Block()
    {
    }

    public int BlockPos
    {
      get { return blockPos; }
    }

    public uint BlockType
    {
      get { return blockType; }
    }

    public int BitMask
    {
      get { return bitMask; }
    }

    public int MatchMask
    {
      get { return matchMask; }
    }

    /// <summary>
    /// Match3Field calls this before createBlockCallback, so the callback always sees an
    /// initialised block.
    /// </summary>
    protected internal virtual void InitBlock(int bitMask, int matchMask, uint blockType, int blockPos)
    {
      this.bitMask = bitMask;
      this.matchMask = matchMask;
      this.blockType = blockType;
      this.blockPos = blockPos;
    }

    protected internal virtual void UpdatePosition(int blockPos)
    {
      this.blockPos = blockPos;
    }
  }
}
