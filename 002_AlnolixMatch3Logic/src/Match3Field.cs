/*
 * Keeps a row-major grid of blocks, where index = x + z * FieldWidth, and reports creation,
 * destruction and shifting through the constructor's callbacks. CheckMatches scans rows, then
 * columns, for runs of matching neighbours and for one-step moves that would make or lengthen a
 * run. It fills MatchLines, MatchHints and the hintBlocks map. MoveBlock swaps two blocks only
 * when the hintBlocks from the latest CheckMatches allows that move. UpdateField closes gaps left
 * by destroyed blocks and refills the emptied cells at the far edge with random blocks.
 */
using System;
using System.Collections.Generic;

namespace Alnolix.Match3Logic
{
  /// <summary>
  /// Flag values let one hintBlocks entry hold several allowed moves at once; for example, Left |
  /// Up is 3.
  /// </summary>
  [Flags]
  public enum UpdateDirection
  {
    Left = 1,
    Up = 2,
    Right = 4,
    Down = 8
  }

  public class Match3Field<T> where T : Match3Block, new()
  {
    /// <summary>
    /// UpdateField calls this with the block's old and new indexes each time it shifts a block.
    /// </summary>
    public delegate void FallingBlockDelegate(T block, int lastPos, int newPos);

    public readonly Match3Config config;
    public readonly Action<T> createBlockCallback;
    public readonly Action<T> destroyBlockCallback;
    public readonly FallingBlockDelegate fallingBlockCallback;
    public readonly T[] blocks;

    /// <summary>
    /// These hold the horizontal and vertical runs collected during CheckMatches; both are set to
    /// null once merged into matchLines.
    /// </summary>
    private List<Match3Line> gLines;
    private List<Match3Line> vLines;
    /// <summary>
    /// This drops by one at each mismatching pair in the current row or column. While it is zero or
    /// more, the hints in lastHints still wait for the next run to become their lineAfter.
    /// </summary>
    private int hintStep = -1;
    private List<Match3Line> matchLines = new List<Match3Line>();
    private List<Match3Hint> matchHints = new List<Match3Hint>();
    private List<Match3Hint> lastHints;
    /// <summary>
    /// Maps a cell index to the OR of the directions its block may move to make a match; MoveBlock
    /// reads it.
    /// </summary>
    private Dictionary<int, UpdateDirection> hintBlocks = new Dictionary<int, UpdateDirection>();

    /// <summary>
    /// blocks starts all null; RefreshField fills it before CheckMatches can compare cells.
    /// </summary>
    public Match3Field(Match3Config config, Action<T> onCreateBlock, Action<T> onDestroyBlock, FallingBlockDelegate onFallingBlock)
    {
      this.config = config;
      this.createBlockCallback = onCreateBlock;
      this.destroyBlockCallback = onDestroyBlock;
      this.fallingBlockCallback = onFallingBlock;
      blocks = new T[config.FieldWidth * config.FieldHeight];
    }

    /// <summary>
    /// Masks are indexed by type, so blockType must be below the config's block count.
    /// </summary>
    private T CreateBlock(uint blockType, int blockPos)
    {
      var block = new T();
      block.InitBlock(config.bitMasks[blockType], config.matchMasks[blockType], blockType, blockPos);
      createBlockCallback(block);
      return block;
    }

    /// <summary>
    /// Changes the block in place and fires no callback; matchMask goes back to the config value,
    /// so any AddCustomMatch bits are dropped.
    /// </summary>
    public void ChangeDefaultBlockType(int blockPos, uint blockType)
    {
      var block = blocks[blockPos];
      block.bitMask = config.bitMasks[blockType];
      block.matchMask = config.matchMasks[blockType];
      block.blockType = blockType;
    }

    /// <summary>
    /// Index x of blockTypesArray becomes cell x, read row-major. Cells are created from the last
    /// index back to 0, and createBlockCallback fires in that order.
    /// </summary>
    public T[] RefreshField(uint[] blockTypesArray)
    {
      for (int x = blockTypesArray.Length - 1; x >= 0; x--)
      {
        var type = blockTypesArray[x];
        var block = CreateBlock(type, x);
        blocks[x] = block;
      }
      return blocks;
    }

    public T[] RefreshField()
    {
      // Fills every cell with a weighted random type, from the bottom-right cell (last row, last
      // column) back to index 0.
      for (int z = config.LastRow; z >= 0; z--)
      {
        for (int x = config.LastColomn; x >= 0; x--)
        {
          int n = (x + z * config.FieldWidth);

          var blockType = GetRandomBlockType();
          var block = CreateBlock(blockType, n);
          blocks[n] = block;
        }
      }
      return blocks;
    }

    public uint GetRandomBlockType()
    {
      // Picks a uniform index into the shuffled pool, so a type that appears more often in
      // blockRandom is returned more often.
      return config.blockRandom[config.random.Next(0, config.blockRandom.Length)];
    }

    /// <summary>
    /// Empty cells are skipped, so a position listed twice fires destroyBlockCallback once.
    /// </summary>
    public void DestroyBlocks(IEnumerable<int> poses)
    {
      foreach (var destroyPos in poses)
      {
        var block = blocks[destroyPos];
        blocks[destroyPos] = null;

        if (block != null)
        {
          destroyBlockCallback(block);
        }
      }
    }

    /// <summary>
    /// Each cell is cleared before the check. An empty or repeated position therefore throws after
    /// the earlier positions were already destroyed.
    /// </summary>
    public void UnsafeDestroyBlocks(IEnumerable<int> poses)
    {
      foreach (var destroyPos in poses)
      {
        var block = blocks[destroyPos];
        blocks[destroyPos] = null;

        if (block == null)
        {
          throw new NullReferenceException("Block[" + destroyPos + "] not found!");
        }

        destroyBlockCallback(block);
      }
    }

    /// <summary>
    /// Writes block into the cell and updates its position; the cell it came from is left
    /// unchanged, so the caller must clear or refill it.
    /// </summary>
    public void SetBlockPosition(T block, int blockPos)
    {
      blocks[blockPos] = block;
      block.UpdatePosition(blockPos);
    }

    /// <summary>
    /// Left and Right step the index by 1, Up and Down by FieldWidth. swapDir is the move the
    /// neighbour would make into blockPos. Example: with width 8, moving Up from 10 targets 2, and
    /// the block at 2 would move Down.
    /// </summary>
    public bool MoveBlock(UpdateDirection direction, int blockPos)
    {
      int swapPos;
      var block = blocks[blockPos];
      UpdateDirection swapDir = direction;

      switch (direction)
      {
        case UpdateDirection.Left:
          swapPos = blockPos - 1;
          swapDir = UpdateDirection.Right;
          break;
        case UpdateDirection.Right:
          swapPos = blockPos + 1;
          swapDir = UpdateDirection.Left;
          break;
        case UpdateDirection.Up:
          swapPos = blockPos - config.FieldWidth;
          swapDir = UpdateDirection.Down;
          break;
        case UpdateDirection.Down:
          swapPos = blockPos + config.FieldWidth;
          swapDir = UpdateDirection.Up;
          break;
        default: return false;
      }

      var swapBlock = blocks[swapPos];
      bool result = false;

      // The swap is allowed when either block has a hint for its own move: the moved block in
      // direction, or the neighbour in the opposite direction. Before the first CheckMatches,
      // hintBlocks is empty and every call returns false.
      if (hintBlocks.ContainsKey(blockPos))
      {
        var dir = hintBlocks[blockPos];
        if ((dir & direction) != 0)
        {
          result = true;
        }
      }

      if (!result)
      {
        if (hintBlocks.ContainsKey(swapPos))
        {
          var swapDir1 = hintBlocks[swapPos];
          if ((swapDir1 & swapDir) != 0)
          {
            result = true;
          }
        }
      }

      // Both cells and both positions are updated, but no callback fires, and matches are not
      // re-scanned until CheckMatches runs again.
      if (result)
      {
        blocks[blockPos] = swapBlock;
        blocks[swapPos] = block;
        block.UpdatePosition(swapPos);
        swapBlock.UpdatePosition(blockPos);
      }

      return result;
    }

    /// <summary>
    /// direction is where existing blocks shift to close gaps; new random blocks fill the cells
    /// emptied at the opposite edge. Left refills the right end of each row, Right the left end, Up
    /// the last row and Down row 0.
    /// </summary>
    public void UpdateField(UpdateDirection direction)
    {
      switch (direction)
      {
        case UpdateDirection.Left:
          {
            for (int z = 0; z < config.FieldHeight; z++)
            {
              for (int x = 0; x < config.FieldWidth; x++)
              {
                int n = (x + z * config.FieldWidth);
                var block = blocks[n];

                if (block == null)
                {
                  // w counts this gap's consecutive empty cells going right; the inner loop stops
                  // at the first filled cell.
                  int w = 1;
                  int nextX = x + 1;

                  for (; nextX < config.FieldWidth; nextX++)
                  {
                    n = (nextX + z * this.config.FieldWidth);
                    var nextBlock = blocks[n];

                    if (nextBlock == null)
                    {
                      w++;
                    }
                    else
                    {
                      break;
                    }
                  }

                  // If the gap reaches the row's end, w blocks are created in the last w columns,
                  // left to right, and the row is finished.
                  if (x + w >= config.FieldWidth)
                  {
                    x = config.LastColomn;
                    n = (x + z * config.FieldWidth);

                    while (w > 0)
                    {
                      var blockType = GetRandomBlockType();
                      int p = n - (w - 1);
                      block = CreateBlock(blockType, p);
                      blocks[p] = block;
                      w--;
                    }
                    break;
                  }
                  else
                  {
                    // Otherwise the run of blocks after the gap shifts left by w, stopping at the
                    // next empty cell. That run holds at least one block, because the counting
                    // loop stopped on a filled cell, so offset is at least 1.
                    int offset = 0;
                    for (int p = x + w; p < config.FieldWidth; p++)
                    {
                      n = (p + z * this.config.FieldWidth);
                      var b = blocks[n];

                      if (b != null)
                      {
                        int newPos = (n - w);
                        blocks[newPos] = b;
                        blocks[n] = null;
                        b.UpdatePosition(newPos);
                        fallingBlockCallback(b, n, newPos);
                      }
                      else
                      {
                        break;
                      }

                      offset++;
                    }

                    // Example, width 5, row [A,_,_,B,C]: x is 1 and w is 2, so B and C move to 1
                    // and 2 and offset is 2. x becomes 2, and the loop's x++ resumes at 3, where
                    // the moved gap now reaches the end and gets new blocks at 3 and 4.
                    x += offset - 1;
                  }
                }
              }
            }
          }
          break;

        // Mirror of Left: scans each row from the right and shifts blocks right. x -= offset - 1
        // plus the loop's x-- lands on the moved gap.
        case UpdateDirection.Right:
          {
            for (int z = 0; z < config.FieldHeight; z++)
            {
              for (int x = config.LastColomn; x >= 0; x--)
              {
                int n = (x + z * config.FieldWidth);
                var block = blocks[n];

                if (block == null)
                {
                  int w = 1;
                  int nextX = x - 1;

                  for (; nextX >= 0; nextX--)
                  {
                    n = (nextX + z * this.config.FieldWidth);
                    var nextBlock = blocks[n];

                    if (nextBlock == null)
                    {
                      w++;
                    }
                    else
                    {
                      break;
                    }
                  }

                  // The gap runs to column 0, so new blocks go to columns w - 1 down to 0.
                  if (x - w < 0)
                  {
                    x = 0;
                    n = (x + z * config.FieldWidth);

                    while (w > 0)
                    {
                      var blockType = GetRandomBlockType();
                      int p = n + (w - 1);
                      block = CreateBlock(blockType, p);
                      blocks[p] = block;
                      w--;
                    }

                    break;
                  }
                  else
                  {
                    int offset = 0;
                    for (int p = x - w; p >= 0; p--)
                    {
                      n = (p + z * config.FieldWidth);
                      var b = blocks[n];
                      if (b != null)
                      {
                        int newPos = (n + w);
                        blocks[newPos] = b;
                        blocks[n] = null;
                        b.UpdatePosition(newPos);
                        fallingBlockCallback(b, n, newPos);
                      }
                      else
                      {
                        break;
                      }

                      offset++;
                    }

                    x -= offset - 1;
                  }
                }
              }
            }
          }
          break;

        // Same as Left but along a column: blocks move toward row 0 by w * FieldWidth, and new
        // blocks fill the bottom rows.
        case UpdateDirection.Up:
          {
            for (int x = 0; x < config.FieldWidth; x++)
            {
              for (int z = 0; z < config.FieldHeight; z++)
              {
                int n = (x + z * config.FieldWidth);
                var block = blocks[n];

                if (block == null)
                {
                  int w = 1;
                  int nextZ = z + 1;

                  for (; nextZ < config.FieldHeight; nextZ++)
                  {
                    n = (x + nextZ * config.FieldWidth);
                    var nextBlock = blocks[n];

                    if (nextBlock == null)
                    {
                      w++;
                    }
                    else
                    {
                      break;
                    }
                  }

                  if (z + w >= config.FieldHeight)
                  {
                    z = config.LastRow;
                    n = (x + z * config.FieldWidth);

                    while (w > 0)
                    {
                      var blockType = GetRandomBlockType();
                      // p steps back a whole row per block, filling rows LastRow - w + 1 through
                      // LastRow.
                      int p = n - (w - 1) * config.FieldWidth;
                      block = CreateBlock(blockType, p);
                      blocks[p] = block;
                      w--;
                    }

                    break;
                  }
                  else
                  {
                    int offset = 0;
                    for (int p = z + w; p < config.FieldHeight; p++)
                    {
                      n = (x + p * config.FieldWidth);
                      var b = blocks[n];

                      if (b != null)
                      {
                        int newPos = (n - w * config.FieldWidth);
                        blocks[newPos] = b;
                        blocks[n] = null;
                        b.UpdatePosition(newPos);
                        fallingBlockCallback(b, n, newPos);
                      }
                      else
                      {
                        break;
                      }

                      offset++;
                    }

                    z += offset - 1;
                  }
                }
              }
            }
          }
          break;

        // Mirror of Up: blocks move toward the last row, and new blocks fill rows w - 1 down to 0.
        case UpdateDirection.Down:
          {
            for (int x = 0; x < config.FieldWidth; x++)
            {
              for (int z = config.LastRow; z >= 0; z--)
              {
                int n = (x + z * config.FieldWidth);
                var block = blocks[n];

                if (block == null)
                {
                  int w = 1;
                  int nextZ = z - 1;

                  for (; nextZ >= 0; nextZ--)
                  {
                    n = (x + nextZ * config.FieldWidth);
                    var nextBlock = blocks[n];

                    if (nextBlock == null)
                    {
                      w++;
                    }
                    else
                    {
                      break;
                    }
                  }

                  if (z - w < 0)
                  {
                    z = 0;
                    n = (x + z * config.FieldWidth);

                    while (w > 0)
                    {
                      var blockType = GetRandomBlockType();
                      int p = n + (w - 1) * config.FieldWidth;
                      block = CreateBlock(blockType, p);
                      blocks[p] = block;
                      w--;
                    }

                    break;
                  }
                  else
                  {
                    int offset = 0;
                    for (int p = z - w; p >= 0; p--)
                    {
                      n = (x + p * config.FieldWidth);
                      var b = blocks[n];

                      if (b != null)
                      {
                        int newPos = (n + w * config.FieldWidth);
                        blocks[newPos] = b;
                        blocks[n] = null;
                        b.UpdatePosition(newPos);
                        fallingBlockCallback(b, n, newPos);
                      }
                      else
                      {
                        break;
                      }

                      offset++;
                    }

                    z -= offset - 1;
                  }
                }
              }
            }
          }
          break;
      }
    }

    /// <summary>
    /// CheckMatches replaces both lists with new ones, so a reference taken earlier keeps the
    /// earlier results.
    /// </summary>
    public List<Match3Line> MatchLines
    {
      get { return this.matchLines; }
    }

    public List<Match3Hint> MatchHints
    {
      get { return this.matchHints; }
    }

    /// <summary>
    /// Called where cell num and the cell below it, next, do not match. If num also matches the
    /// cell below next, a block beside next that matches num could slide into next to make three in
    /// a column. The left neighbour gets a Right hint and the right neighbour a Left hint. y + 1
    /// &lt; LastRow keeps that lower cell inside the field.
    /// </summary>
    private void CheckVerticalHint(int num, int x, int y, int next, Match3Line matchLine)
    {
      if (y + 1 < config.LastRow)
      {
        int swap = next + config.FieldWidth;

        if (CheckMatch(num, swap))
        {
          if (x > 0)
          {
            swap = next - 1;

            if (CheckMatch(num, swap))
            {
              var hint = new Match3Hint(UpdateDirection.Right, swap);
              hint.lineBefore = matchLine;
              lastHints.Add(hint);
              matchHints.Add(hint);

              if (!hintBlocks.ContainsKey(swap))
              {
                hintBlocks.Add(swap, hint.direction);
              }
              else
              {
                hintBlocks[swap] |= hint.direction;
              }

              // Each hint goes into lastHints and restarts hintStep, so a run found further down
              // the column can become its lineAfter.
              hintStep = 1;
            }
          }

          if (x < config.LastColomn)
          {
            swap = next + 1;

            if (CheckMatch(num, swap))
            {
              var hint = new Match3Hint(UpdateDirection.Left, swap);
              hint.lineBefore = matchLine;
              lastHints.Add(hint);
              matchHints.Add(hint);

              if (!hintBlocks.ContainsKey(swap))
              {
                hintBlocks.Add(swap, hint.direction);
              }
              else
              {
                hintBlocks[swap] |= hint.direction;
              }

              hintStep = 1;
            }
          }
        }
      }
    }

    /// <summary>
    /// Looks for single moves that lengthen the vertical run starting at index with count cells,
    /// testing every candidate against the block at index. Above the run, the cells beside the gap
    /// move Right or Left and the cell beyond the gap moves Down. Below the run, the same pattern
    /// applies, with the far cell moving Up.
    /// </summary>
    private void CheckVerticalLineHint(int index, int count, int x, int y, Match3Line matchLine)
    {
      if (y > 0)
      {
        int swap = index - config.FieldWidth;

        if (x > 0)
        {
          int n = swap - 1;
          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Right, n);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (x < config.LastColomn)
        {
          int n = swap + 1;
          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Left, n);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (y > 1)
        {
          swap = index - (config.FieldWidth << 1);

          if (CheckMatch(index, swap))
          {
            var hint = new Match3Hint(UpdateDirection.Down, swap);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(swap))
            {
              hintBlocks.Add(swap, hint.direction);
            }
            else
            {
              hintBlocks[swap] |= hint.direction;
            }
          }
        }
      }

      // y is now the gap row just below the run; for example, a three-cell run starting in row 2
      // gives row 5.
      y += count;
      if (y < config.FieldHeight)
      {
        int swap = index + count * config.FieldWidth;

        if (x > 0)
        {
          int n = swap - 1;

          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Right, n);
            hint.lineBefore = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (x < config.LastColomn)
        {
          int n = swap + 1;

          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Left, n);
            hint.lineBefore = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        y++;
        if (y < config.FieldHeight)
        {
          swap += config.FieldWidth;

          if (CheckMatch(index, swap))
          {
            var hint = new Match3Hint(UpdateDirection.Up, swap);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(swap))
            {
              hintBlocks.Add(swap, hint.direction);
            }
            else
            {
              hintBlocks[swap] |= hint.direction;
            }
          }
        }
      }
    }

    /// <summary>
    /// Row version of CheckVerticalHint. If num matches the cell right of next, a matching block
    /// above next moving Down, or below it moving Up, would make three. x + 1 &lt; LastColomn keeps
    /// that right cell inside the row.
    /// </summary>
    private void CheckGorizontalHint(int num, int x, int y, int next, Match3Line matchLine)
    {
      if (x + 1 < config.LastColomn)
      {
        int swap = next + 1;

        if (CheckMatch(num, swap))
        {
          if (y > 0)
          {
            swap = next - config.FieldWidth;

            if (CheckMatch(num, swap))
            {
              var hint = new Match3Hint(UpdateDirection.Down, swap);
              hint.lineBefore = matchLine;
              lastHints.Add(hint);
              matchHints.Add(hint);

              if (!hintBlocks.ContainsKey(swap))
              {
                hintBlocks.Add(swap, hint.direction);
              }
              else
              {
                hintBlocks[swap] |= hint.direction;
              }

              hintStep = 1;
            }
          }

          if (y < (config.FieldHeight - 1))
          {
            swap = next + config.FieldWidth;

            if (CheckMatch(num, swap))
            {
              var hint = new Match3Hint(UpdateDirection.Up, swap);
              hint.lineBefore = matchLine;
              lastHints.Add(hint);
              matchHints.Add(hint);

              if (!hintBlocks.ContainsKey(swap))
              {
                hintBlocks.Add(swap, hint.direction);
              }
              else
              {
                hintBlocks[swap] |= hint.direction;
              }

              hintStep = 1;
            }
          }
        }
      }
    }

    /// <summary>
    /// Finds single moves that lengthen the horizontal run starting at index with count cells,
    /// testing each candidate against the block at index. Example, width 8, index 19 (column 3, row
    /// 2), count 3: the left gap is 18, with candidates 10 Down, 26 Up and 17 Right. The right gap
    /// is 22, with 14 Down, 30 Up and 23 Left.
    /// </summary>
    private void CheckGorizontalLineHint(int index, int count, int x, int y, Match3Line matchLine)
    {
      // left hint
      if (x > 0)
      {
        int swap = index - 1;

        if (y > 0)
        {
          int n = swap - config.FieldWidth;

          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Down, n);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (y < config.LastRow)
        {
          int n = swap + config.FieldWidth;
          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Up, n);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (x > 1)
        {
          swap = index - 2;

          if (CheckMatch(index, swap))
          {
            var hint = new Match3Hint(UpdateDirection.Right, swap);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(swap))
            {
              hintBlocks.Add(swap, hint.direction);
            }
            else
            {
              hintBlocks[swap] |= hint.direction;
            }
          }
        }
      }

      // right hint
      x += count;
      // x is now the column just right of the run, and the right-side checks run only when that
      // column is inside the row.
      if (x < config.FieldWidth)
      {
        int swap = index + count;

        if (y > 0)
        {
          int n = swap - config.FieldWidth;
          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Down, n);
            hint.lineBefore = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        if (y < config.LastRow)
        {
          int n = swap + config.FieldWidth;
          if (CheckMatch(index, n))
          {
            var hint = new Match3Hint(UpdateDirection.Up, n);
            hint.lineBefore = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(n))
            {
              hintBlocks.Add(n, hint.direction);
            }
            else
            {
              hintBlocks[n] |= hint.direction;
            }
          }
        }

        x++;
        // The cell one beyond the right gap can slide Left into it, provided that column exists.
        if (x < config.FieldWidth)
        {
          swap++;

          if (CheckMatch(index, swap))
          {
            var hint = new Match3Hint(UpdateDirection.Left, swap);
            hint.lineAfter = matchLine;
            matchHints.Add(hint);

            if (!hintBlocks.ContainsKey(swap))
            {
              hintBlocks.Add(swap, hint.direction);
            }
            else
            {
              hintBlocks[swap] |= hint.direction;
            }
          }
        }
      }
    }

    /// <summary>
    /// Rebuilds all match and hint state from the current grid; every compared cell must hold a
    /// block, because CheckMatch reads both blocks' masks. Rows are scanned first, then columns,
    /// and then crossing runs are grouped, so only group roots and ungrouped runs end up in
    /// matchLines.
    /// </summary>
    public void CheckMatches()
    {
      matchLines = new List<Match3Line>();
      gLines = new List<Match3Line>();
      vLines = new List<Match3Line>();
      matchHints = new List<Match3Hint>();
      lastHints = new List<Match3Hint>();
      hintBlocks = new Dictionary<int, UpdateDirection>();

      int runStart = -1;
      int runLength = 0;
      int swap = 0;

      for (int z = 0; z < config.FieldHeight; z++)
      {
        runStart = -1;
        runLength = 0;
        lastHints.Clear();
        hintStep = -1;

        // Pairs (x, x + 1) are compared up to the last column; runStart is a run's first cell, and
        // runLength counts its cells.
        for (int x = 0; x < config.LastColomn; x++)
        {
          int num = x + z * config.FieldWidth;
          swap = num + 1;

          if (CheckMatch(num, swap))
          {
            // The first matching pair starts a run with two cells, and each further matching pair
            // adds one.
            if (runStart < 0)
            {
              runStart = num;
              runLength = 2;
            }
            else
            {
              runLength++;
            }
          }
          else
          {
            // A single matching pair already sets runLength to 2, so two-cell runs are also made
            // into lines here. Match3Line gives root and childs only to runs of three or more.
            Match3Line matchLine = null;

            // runLength > 1 means at least two pairs matched, which is three or more cells.
            if (runLength > 1)
            {
              var gPositions = new List<int>();
              for (int j = 0, pos = runStart; j < runLength; j++, pos++)
              {
                gPositions.Add(pos);
              }

              matchLine = new Match3Line(MatchType.Gorizontal, gPositions);
              gLines.Add(matchLine);

              // While hintStep is not negative, lastHints holds hints from the last one or two
              // mismatches. The run just closed began after them, so it becomes their lineAfter.
              if (hintStep >= 0)
              {
                foreach (var lastHint in lastHints)
                {
                  lastHint.lineAfter = matchLine;
                }
              }

              // runStart % FieldWidth gives the run's starting column. Example: width 8, runStart 19
              // gives column 3 in row 2.
              CheckGorizontalLineHint(runStart, runLength, runStart % config.FieldWidth, z, matchLine);
            }

            // hintStep drops by one per mismatch, and once it goes negative the older hints are
            // dropped; the check below may then add fresh hints for the gap at swap.
            hintStep--;
            if (hintStep < 0)
            {
              lastHints.Clear();
            }

            // matchLine is the run that ended at num, or null, and it becomes lineBefore of any
            // hint found here.
            CheckGorizontalHint(num, x, z, swap, matchLine);

            runStart = -1;
            runLength = 0;
          }
        }

        // A run that reaches the row's last column never meets a mismatch, so it is closed here.
        if (runLength > 1)
        {
          var gPositions = new List<int>();
          for (int j = 0, pos = runStart; j < runLength; j++, pos++)
          {
            gPositions.Add(pos);
          }

          var matchLine = new Match3Line(MatchType.Gorizontal, gPositions);
          gLines.Add(matchLine);

          if (hintStep >= 0)
          {
            foreach (var lastHint in lastHints)
            {
              lastHint.lineAfter = matchLine;
            }
          }
          CheckGorizontalLineHint(runStart, runLength, runStart % config.FieldWidth, z, matchLine);
        }
      }

      // The column pass mirrors the row pass, stepping by FieldWidth and getting its own lastHints
      // window.
      for (int x = 0; x < config.FieldWidth; x++)
      {
        runStart = -1;
        runLength = 0;
        lastHints.Clear();
        hintStep = -1;

        for (int z = 0; z < config.LastRow; z++)
        {
          int num = x + z * config.FieldWidth;
          swap = num + config.FieldWidth;

          if (CheckMatch(num, swap))
          {
            if (runStart < 0)
            {
              runStart = num;
              runLength = 2;
            }
            else
            {
              runLength++;
            }
          }
          else
          {
            Match3Line matchLine = null;

            if (runLength > 1)
            {
              var vPositions = new List<int>();
              for (int j = 0, pos = runStart; j < runLength; j++, pos += config.FieldWidth)
              {
                vPositions.Add(pos);
              }

              matchLine = new Match3Line(MatchType.Vertical, vPositions);
              vLines.Add(matchLine);

              if (hintStep >= 0)
              {
                foreach (var lastHint in lastHints)
                {
                  lastHint.lineAfter = matchLine;
                }
              }

              // runStart / FieldWidth gives the run's starting row, e.g. 19 / 8 = 2.
              CheckVerticalLineHint(runStart, runLength, x, runStart / config.FieldWidth, matchLine);
            }

            hintStep--;
            if (hintStep < 0)
            {
              lastHints.Clear();
            }

            CheckVerticalHint(num, x, z, swap, matchLine);

            runStart = -1;
            runLength = 0;
          }
        }

        if (runLength > 1)
        {
          var vPositions = new List<int>();
          for (int j = 0, pos = runStart; j < runLength; j++, pos += config.FieldWidth)
          {
            vPositions.Add(pos);
          }

          var matchLine = new Match3Line(MatchType.Vertical, vPositions);
          vLines.Add(matchLine);

          if (hintStep >= 0)
          {
            foreach (var lastHint in lastHints)
            {
              lastHint.lineAfter = matchLine;
            }
          }
          CheckVerticalLineHint(runStart, runLength, x, runStart / config.FieldWidth, matchLine);
        }
      }

      lastHints = null;

      // Each unclaimed horizontal run of three or more starts a group and pulls in every run that
      // crosses it, directly or through other members.
      for (int i = 0; i < gLines.Count; i++)
      {
        var gLine = gLines[i];
        if (gLine.positions.Count < 3)
        {
          continue;
        }

        if (gLine.parent == null)
        {
          CheckCrossLine(vLines, gLines, gLine);
        }
      }

      // Runs given a parent are reachable through their root's childs, so they are removed here,
      // leaving each group listed once.
      for (int i = 0; i < gLines.Count; i++)
      {
        var gLine = gLines[i];
        if (gLine.parent != null)
        {
          gLines.RemoveAt(i);
          // Stepping i back keeps the scan on the element that shifted into slot i.
          i--;
          continue;
        }
      }

      for (int i = 0; i < vLines.Count; i++)
      {
        var vLine = vLines[i];
        if (vLine.parent != null)
        {
          vLines.RemoveAt(i);
          i--;
          continue;
        }
      }

      matchLines.AddRange(gLines);
      gLines = null;
      matchLines.AddRange(vLines);
      vLines = null;
    }

    /// <summary>
    /// Adds to line.childs every unclaimed run of three or more in crossLines that shares a cell
    /// with line. It then recurses with the lists swapped, so runs crossing that child join the
    /// same group. Skipping line's own parent and root keeps the recursion from turning back to
    /// them.
    /// </summary>
    private void CheckCrossLine(List<Match3Line> crossLines, List<Match3Line> lines, Match3Line line)
    {
      for (int i = 0; i < crossLines.Count; i++)
      {
        var vLine = crossLines[i];
        if (vLine.positions.Count < 3)
        {
          continue;
        }

        if (vLine.parent != null)
        {
          continue;
        }

        if (line.parent == vLine)
        {
          continue;
        }
        if (line.root == vLine)
        {
          continue;
        }

        foreach (var vPos in vLine.positions)
        {
          if (line.positions.Contains(vPos))
          {
            line.childs.Add(vLine);
            AddParentInLine(vLine, line);
            CheckCrossLine(lines, crossLines, vLine);
            break;
          }
        }
      }
    }

    /// <summary>
    /// Gives line the parent's root, so the members of a group point at the same top run; line's
    /// current childs get that root too.
    /// </summary>
    private void AddParentInLine(Match3Line line, Match3Line parent)
    {
      foreach (var subLine in line.childs)
      {
        subLine.root = parent.root;
      }

      line.parent = parent;
      line.root = parent.root;
    }

    /// <summary>
    /// Changes only this block's matchMask; for example, a mask of 1 with a match whose bitMask is
    /// 4 becomes 5. Because CheckMatch tests both ways, the two blocks then match each other.
    /// </summary>
    public void AddCustomMatch(T block, T match)
    {
      block.matchMask |= match.bitMask;
    }

    public void RemoveCustomMatch(T block, T match)
    {
      block.matchMask &= ~match.bitMask;
    }

    /// <summary>
    /// Two blocks match when either one's matchMask contains the other's bit, so the result is the
    /// same in both argument orders.
    /// </summary>
    public bool CheckMatch(int pos1, int pos2)
    {
      var a = this.blocks[pos1];
      var b = this.blocks[pos2];
      return ((b.MatchMask & a.BitMask) != 0 || ((a.MatchMask & b.BitMask) != 0));
    }

    /// <summary>
    /// Returns true when any flag in dir is also set in from.
    /// </summary>
    public bool CheckDirection(UpdateDirection from, UpdateDirection dir)
    {
      return ((from & dir) != 0);
    }
  }
}
