/*
 * Tests the match-3 field through its public calls and three callbacks that record created,
 * destroyed and fallen blocks. Layouts are given as kind lists in row order, where position = row
 * × width + column. Tests call CheckMatches first, to fill MatchLines and MatchHints, and then
 * move, destroy or refill blocks.
 */
using System.Collections.Generic;
using System.Linq;
using Alnolix.Match3Logic;
using Xunit;

namespace Tests.Match3Logic
{
    public class Match3FieldTests
    {
        private readonly List<Match3Block> created = new List<Match3Block>();
        private readonly List<Match3Block> destroyed = new List<Match3Block>();
        private readonly List<(int from, int to)> fallen = new List<(int, int)>();

        private Match3Field<Match3Block> Field(byte width, byte height, params uint[] types)
        {
            // Each field shares the same recorders. Clearing created after RefreshField leaves
            // only the blocks made later by UpdateField.
            var field = new Match3Field<Match3Block>(Match3Config.CreateGameConfig(width, height, 5),
                created.Add, destroyed.Add, (block, from, to) => fallen.Add((from, to)));
            field.RefreshField(types);
            created.Clear();
            return field;
        }

        private static uint[] Types(Match3Field<Match3Block> field)
        {
            return Match3Block.ToTypesList(field.blocks).ToArray();
        }

        [Fact]
        public void RefreshField_DrawsKindsByTheConfigChances()
        {
            var field = new Match3Field<Match3Block>(Match3Config.CreateGameConfig(50, 40, new[] { 50, 0, 10 }),
                created.Add, destroyed.Add, (block, from, to) => { });
            field.RefreshField();

            // 50 × 40 gives 2000 blocks, numbered in order. With kind 0 at 30 against 10, about
            // 2000 × 30 / 40 = 1500 should be kind 0, and the range allows for the random spread.
            Assert.Equal(2000, created.Count);
            Assert.Equal(Enumerable.Range(0, 2000), field.blocks.Select(block => block.BlockPos));
            var kinds = Types(field);
            Assert.DoesNotContain(1u, kinds);
            // chances over 30 are cut to 30: 3 draws of kind 0 to 1 of kind 2
            Assert.InRange(kinds.Count(kind => kind == 0), 1300, 1700);
        }

        [Fact]
        public void CheckMatches_FindsHorizontalVerticalAndCrossingLines()
        {
            var field = Field(6, 5,
                1, 2, 3, 4, 1, 1,
                2, 0, 0, 0, 2, 3,
                3, 4, 0, 1, 3, 3,
                4, 1, 0, 2, 4, 3,
                2, 2, 2, 4, 1, 2);
            field.CheckMatches();

            // Only runs of three or more are kept here.
            var lines = field.MatchLines.Where(line => line.positions.Count > 2).ToList();
            Assert.Equal(3, lines.Count);
            // Row 1's 0s at 7, 8, 9 and column 2's 0s at 8, 14, 20 share position 8. The vertical
            // run is held only as a child of the horizontal one, so just three top-level lines
            // come out.
            var cross = lines.Single(line => line.childs.Count > 0);
            Assert.Equal(MatchType.Gorizontal, cross.type);
            Assert.Equal(new[] { 7, 8, 9 }, cross.positions);
            Assert.Equal(new[] { 8, 14, 20 }, cross.childs.Single().positions);
            Assert.Same(cross, cross.childs.Single().root);
            Assert.Equal(new[] { 24, 25, 26 }, lines.Single(line => line.type == MatchType.Gorizontal && line != cross).positions);
            Assert.Equal(new[] { 11, 17, 23 }, lines.Single(line => line.type == MatchType.Vertical).positions);
        }

        [Fact]
        public void MoveBlock_SwapsOnlyAHintedMove()
        {
            var field = Field(4, 4,
                0, 0, 1, 2,
                3, 2, 0, 1,
                1, 3, 2, 3,
                2, 1, 3, 0);
            field.CheckMatches();
            // Block 6 is a 0, and swapping it up with position 2 makes row 0 read 0, 0, 0, 2.
            // Moving block 0 down puts a 3 there and matches nothing, so only the second call
            // swaps.
            var moved = field.blocks[6];

            Assert.False(field.MoveBlock(UpdateDirection.Down, 0));
            Assert.True(field.MoveBlock(UpdateDirection.Up, 6));
            Assert.Same(moved, field.blocks[2]);
            Assert.Equal(2, moved.BlockPos);
            // The kind-1 block from position 2 now sits at 6 with its BlockPos updated.
            Assert.Equal(6, field.blocks[6].BlockPos);
            Assert.Equal(1u, field.blocks[6].BlockType);
        }

        [Fact]
        public void MatchHints_EachSwapMakesALine()
        {
            var field = Field(5, 5,
                0, 1, 0, 2, 3,
                1, 2, 3, 2, 4,
                2, 3, 4, 1, 1,
                3, 2, 1, 4, 0,
                4, 0, 2, 3, 1);
            field.CheckMatches();
            Assert.DoesNotContain(field.MatchLines, line => line.positions.Count > 2);
            Assert.NotEmpty(field.MatchHints);

            foreach (var hint in field.MatchHints)
            {
                // Each hint is tried on a fresh copy of the same layout, since MoveBlock changes
                // the field it is called on.
                var again = Field(5, 5, Types(field));
                again.CheckMatches();
                Assert.True(again.MoveBlock(hint.direction, hint.position));
                again.CheckMatches();
                Assert.Contains(again.MatchLines, line => line.positions.Count > 2);
            }
        }

        [Theory]
        [InlineData(UpdateDirection.Down, new[] { 0, 3, 6 }, new[] { 1, 4, 7 })]
        [InlineData(UpdateDirection.Up, new[] { 6, 3, 0 }, new[] { 7, 4, 1 })]
        [InlineData(UpdateDirection.Left, new[] { 2, 1, 0 }, new[] { 5, 4, 3 })]
        [InlineData(UpdateDirection.Right, new[] { 0, 1, 2 }, new[] { 3, 4, 5 })]
        public void UpdateField_ClosesGapsTowardTheDirectionAndRefills(UpdateDirection direction, int[] first, int[] second)
        {
            // first and second are two rows or columns, each listed in the direction the blocks move
            var field = Field(3, 3,
                0, 1, 2,
                1, 2, 0,
                2, 0, 1);
            var before = field.blocks.ToArray();
            // second[1] is listed twice but destroyed once, so three blocks go.
            field.DestroyBlocks(new[] { first[1], second[0], second[1], second[1] });
            Assert.Equal(3, destroyed.Count);

            field.UpdateField(direction);

            Assert.Equal(Enumerable.Range(0, 9), field.blocks.Select(block => block.BlockPos));
            // In the first line the block before the gap moves into it, and that is the only fall
            // reported. In the second line nothing can fall, so its two spots and first[0] are
            // refilled.
            Assert.Same(before[first[0]], field.blocks[first[1]]);
            Assert.Same(before[first[2]], field.blocks[first[2]]);
            Assert.Same(before[second[2]], field.blocks[second[2]]);
            Assert.Equal(new[] { (first[0], first[1]) }, fallen);
            Assert.Equal(3, created.Count);
            Assert.Contains(field.blocks[first[0]], created);
            Assert.Contains(field.blocks[second[0]], created);
            Assert.Contains(field.blocks[second[1]], created);
        }

        [Fact]
        public void CustomMatch_AddsAndRemovesAKindForOneBlock()
        {
            var field = Field(3, 3,
                0, 1, 0,
                2, 3, 4,
                3, 4, 2);
            field.CheckMatches();
            Assert.DoesNotContain(field.MatchLines, line => line.positions.Count > 2);

            // Block 1 (kind 1) now matches block 0 (kind 0), so row 0 reads as 0, 0, 0.
            field.AddCustomMatch(field.blocks[1], field.blocks[0]);
            field.CheckMatches();
            Assert.Equal(new[] { 0, 1, 2 }, field.MatchLines.Single(line => line.positions.Count > 2).positions);
            // Positions 1 and 4 (kinds 1 and 3) still don't match, so block 1 doesn't match every
            // kind.
            Assert.False(field.CheckMatch(1, 4));

            field.RemoveCustomMatch(field.blocks[1], field.blocks[0]);
            field.CheckMatches();
            Assert.DoesNotContain(field.MatchLines, line => line.positions.Count > 2);
        }
    }
}
