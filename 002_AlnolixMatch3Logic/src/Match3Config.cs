/*
 * Builds the per-type data a field reads when it creates blocks. Each type gets a one-bit mask and
 * a match mask that starts equal to it. A shuffled pool holds each type as many times as its
 * chance, so a uniform pick from the pool is weighted by chance.
 */
using System;
using System.Collections.Generic;

namespace Alnolix.Match3Logic
{
  public class Match3Config
  {
    public const int DEFAULT_BLOCK_CHANCE = 20;

    public readonly byte FieldWidth;
    public readonly byte FieldHeight;
    public readonly byte LastRow;
    public readonly byte LastColomn;
    internal readonly int[] bitMasks;
    internal readonly int[] matchMasks;
    internal readonly int[] blockChances;
    internal readonly Random random = new Random();
    internal readonly uint[] blockRandom;
    internal readonly byte chancesInterval = 30;

    public static Match3Config CreateGameConfig(byte fieldWidth, byte fieldHeight, int blockCount)
    {
      return new Match3Config(fieldWidth, fieldHeight, blockCount, null);
    }

    public static Match3Config CreateGameConfig(byte fieldWidth, byte fieldHeight, int[] blockChances)
    {
      return new Match3Config(fieldWidth, fieldHeight, blockChances.Length, blockChances);
    }

    private Match3Config(byte fieldWidth, byte fieldHeight, int blockCount, int[] chances)
    {
      FieldWidth = fieldWidth;
      FieldHeight = fieldHeight;
      LastColomn = (byte)(FieldWidth - 1);
      LastRow = (byte)(FieldHeight - 1);
      bitMasks = new int[blockCount];
      matchMasks = new int[blockCount];
      blockChances = new int[blockCount];

      for (uint blockType = 0; blockType < blockCount; blockType++)
      {
        // Type t gets bit 2^t, so type 3 gets 8; each starting match mask holds only its own bit,
        // so a type matches only itself.
        int blockMask = (int)Math.Pow(2f, blockType);
        bitMasks[blockType] = blockMask;
        matchMasks[blockType] = blockMask;

        if (chances != null)
        {
          var chance = chances[blockType];
          // Chances above chancesInterval are capped to it; with no chances array, every type gets
          // DEFAULT_BLOCK_CHANCE.
          chance = (chance > chancesInterval) ? chancesInterval : chance;
          blockChances[blockType] = (byte)chance;
        }
        else
        {
          blockChances[blockType] = DEFAULT_BLOCK_CHANCE;
        }
      }

      // Example: chances {10, 30} build a 40-entry pool, so type 1 is drawn three times in four.
      var pool = new List<uint>();
      for (uint b = 0; b < blockCount; b++)
      {
        var chance = blockChances[b];
        for (uint c = 0; c < chance; c++)
        {
          pool.Add(b);
        }
      }

      blockRandom = new uint[pool.Count];
      int x = 0;
      while (pool.Count > 0)
      {
        int rand = random.Next(0, pool.Count);
        blockRandom[x] = pool[rand];
        pool.RemoveAt(rand);
        x++;
      }
    }

    internal void AddMatch(int blockType, int matchType)
    {
      // Only blocks created after this call get the changed mask; blocks already made keep the int
      // they were given.
      this.matchMasks[blockType] |= this.bitMasks[matchType];
    }

    internal void RemoveMatch(int blockType, int matchType)
    {
      this.matchMasks[blockType] &= ~this.bitMasks[matchType];
    }
  }
}
