/*
 * Sets flags by coordinates and by IntVector3, reads them back, lists the set ones through
 * AllAction, then empties the table with Clear.
 */
using System.Collections.Generic;
using VoxelImporter;
using Xunit;

// VoxelImporter.FlagTable3 sets and reads flags in a table that grows as flags land outside it.
public class FlagTable3Tests
{
    [Fact]
    public void FlagsSetAcrossGrowthReadBackAndClear()
    {
        var table = new FlagTable3();
        table.Set(0, 0, 0, true);
        table.Set(new IntVector3(5, 3, 130), true);
        table.Set(2, 7, 63, true);
        // A false set on a cell undoes its earlier true one.
        table.Set(2, 7, 63, false);
        table.Set(40, 40, 40, false);

        Assert.True(table.Get(0, 0, 0));
        Assert.True(table.Get(new IntVector3(5, 3, 130)));
        Assert.False(table.Get(2, 7, 63));
        Assert.False(table.Get(5, 3, 129));
        Assert.False(table.Get(40, 40, 40));
        // A negative coordinate reads as unset instead of throwing.
        Assert.False(table.Get(-1, 0, 0));

        var set = new List<(int, int, int)>();
        table.AllAction((x, y, z) => set.Add((x, y, z)));
        // Only the two cells still true are listed, in this order; (2, 7, 63) and (40, 40, 40) are
        // absent.
        Assert.Equal(new[] { (0, 0, 0), (5, 3, 130) }, set);

        table.Clear();
        Assert.False(table.Get(0, 0, 0));
    }
}
