/*
 * Loads a fixed layout into one field, prints its lines, destroys them and lets the rest fall,
 * then uses a second field to follow a hint and try a custom match. The field's three callbacks
 * count creations, print destructions and print falls. MatchLines and MatchHints are read only
 * after CheckMatches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alnolix.Match3Logic;

namespace Examples
{
    /// <summary>
    /// A 5x5 field with a crossing of two lines: the lines are found, destroyed, the blocks above fall and new
    /// ones fill the top; then a field without lines gets a hint, and the hinted swap makes a line.
    /// </summary>
    internal static class Match3Example
    {
        public static void Run()
        {
            // Counts blocks through the create callback. It is read after RefreshField and read
            // again, after a reset, after the fall.
            int created = 0;
            var config = Match3Config.CreateGameConfig(5, 5, new[] { 20, 20, 20, 20, 20 });
            var field = new Match3Field<Match3Block>(config,
                block => created++,
                block => Console.WriteLine("  destroyed kind " + block.BlockType + " at " + block.BlockPos),
                (block, from, to) => Console.WriteLine("  fell from " + from + " to " + to));

            // The values run row by row, five per row. Kind 0 fills row 1 from column 1 to 3 and
            // column 2 from row 1 to 3, so the two lines share index 7.
            field.RefreshField(new uint[] {
                1, 2, 3, 4, 1,
                2, 0, 0, 0, 2,
                3, 4, 0, 1, 3,
                4, 1, 0, 2, 4,
                1, 2, 3, 4, 1 });
            Console.WriteLine("refreshed, " + created + " blocks created:");
            Print(field);

            field.CheckMatches();
            // Keeps only lines of three or more blocks.
            var lines = field.MatchLines.Where(line => line.positions.Count > 2).ToList();
            foreach (var line in lines)
            {
                Console.WriteLine(line.type + " line at " + string.Join(",", line.positions) +
                    string.Concat(line.childs.Select(child => ", crossed by " + child.type + " line at " + string.Join(",", child.positions))));
            }

            Console.WriteLine("destroy and fall:");
            // Crossing lines sit in childs, and Distinct passes the shared cell, index 7 here,
            // only once.
            field.DestroyBlocks(lines.SelectMany(line => line.positions.Concat(line.childs.SelectMany(child => child.positions))).Distinct().ToList());
            // Reset so the next print counts only the blocks that UpdateField creates.
            created = 0;
            field.UpdateField(UpdateDirection.Down);
            Console.WriteLine("after the fall, " + created + " new blocks at the top:");
            Print(field);

            var quiet = new Match3Field<Match3Block>(Match3Config.CreateGameConfig(4, 4, 4), block => { }, block => { }, (block, from, to) => { });
            quiet.RefreshField(new uint[] {
                0, 0, 1, 2,
                3, 2, 0, 1,
                1, 3, 2, 3,
                2, 1, 3, 0 });
            quiet.CheckMatches();
            // Indexing MatchHints[0] relies on the second layout offering at least one hint.
            var hint = quiet.MatchHints[0];
            Console.WriteLine("hint: move " + hint.position + " " + hint.direction + ": " + quiet.MoveBlock(hint.direction, hint.position));
            quiet.CheckMatches();
            Console.WriteLine("line after the move: " + string.Join(",", quiet.MatchLines.First(line => line.positions.Count > 2).positions));

            // Index 4 is row 1, column 0 (kind 3), and index 5 is row 1, column 1 (kind 2).
            Console.WriteLine("kind 3 at 4 matches kind 2 at 5: " + quiet.CheckMatch(4, 5));
            quiet.AddCustomMatch(quiet.blocks[4], quiet.blocks[5]);
            Console.WriteLine("after AddCustomMatch: " + quiet.CheckMatch(4, 5));
            quiet.RemoveCustomMatch(quiet.blocks[4], quiet.blocks[5]);
            Console.WriteLine("after RemoveCustomMatch: " + quiet.CheckMatch(4, 5));
        }

        private static void Print(Match3Field<Match3Block> field)
        {
            for (int z = 0; z < field.config.FieldHeight; z++)
            {
                // Blocks are stored row by row, so row z starts at z * FieldWidth. On the 5x5
                // field, row 2 is indices 10 to 14.
                Console.WriteLine("  " + string.Join(" ", field.blocks.Skip(z * field.config.FieldWidth).Take(field.config.FieldWidth).Select(block => block.BlockType)));
            }
        }
    }
}
