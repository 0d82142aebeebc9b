/*
 * Checks CubeLayout on its own, with no scene: placing a stairway, the wall-type mask for each
 * side, the opposite-side lookup and the one-way Equals. Layouts are built with the six-wall
 * constructor. The assertions show its arguments run Left, Right, Top, Bottom, Front, Back.
 */
using System.Collections.Generic;
using Xunit;

public class CubeLayoutTests
{
    [Fact]
    public void StairwayTurnsBothAxesIntoStairsAndTheRestSolid()
    {
        var layout = new CubeLayout();
        // Stairs from Left to Top take both the Left/Right and the Top/Bottom axis, so only Front
        // and Back stay solid, which gives a solid count of 2.
        layout.PlaceStairway(WallPosition.Left, WallPosition.Top);

        Assert.True(layout.HasStairway);
        Assert.Equal(2, layout.SolidWallCount);
        Assert.Equal(WallType.Stairs, layout.LeftWall);
        Assert.Equal(WallType.Stairs, layout.RightWall);
        Assert.Equal(WallType.Stairs, layout.TopWall);
        Assert.Equal(WallType.Stairs, layout.BottomWall);
        Assert.Equal(WallType.Solid, layout.FrontWall);
        Assert.Equal(WallType.Solid, layout.BackWall);
    }

    [Fact]
    public void WallMasks()
    {
        var layout = new CubeLayout(WallType.Stairs, WallType.None, WallType.Solid, WallType.None, WallType.None, WallType.StairPart);

        // A side that already holds a wall returns false and gives its own type as the mask.
        Assert.False(layout.GetBitMaskForWallType(WallPosition.Top, out WallType mask));
        Assert.Equal(WallType.Solid, mask);
        // An open side beside a stairway loses Solid, Stairs and Hole.
        Assert.True(layout.GetBitMaskForWallType(WallPosition.Bottom, out mask));
        Assert.Equal((WallType)0xFFF4, mask);
        // A stair part on the side's axis gives no mask.
        Assert.False(layout.GetBitMaskForWallType(WallPosition.Front, out mask));
        Assert.Equal(WallType.None, mask);

        var open = new CubeLayout();
        // In the parameterless layout, the Bottom side may take every wall type.
        Assert.True(open.GetBitMaskForWallType(WallPosition.Bottom, out mask));
        Assert.Equal(WallType.All, mask);
    }

    [Fact]
    public void OppositeSidesPairUp()
    {
        Assert.Equal(WallPosition.Right, CubeLayout.GetOppositeSide(WallPosition.Left));
        Assert.Equal(WallPosition.Top, CubeLayout.GetOppositeSide(WallPosition.Bottom));
        Assert.Equal(WallPosition.Back, CubeLayout.GetOppositeSide(WallPosition.Front));
        // The byte overload maps raw side indices the same way, so 5 gives 4.
        Assert.Equal((byte)4, CubeLayout.GetOppositeSide((byte)5));
    }

    [Fact]
    public void EqualsTakesOthersFlagsAsASubset()
    {
        var solid = new CubeLayout(WallType.Solid, WallType.None, WallType.None, WallType.None, WallType.None, WallType.None);
        var solidHole = new CubeLayout(WallType.Solid | WallType.Hole, WallType.None, WallType.None, WallType.None, WallType.None, WallType.None);

        // Equals is one-way: a.Equals(b) holds when b's flags are a subset of a's, wall by wall.
        // So Solid|Hole matches Solid but not the reverse, and null gives false.
        Assert.True(solidHole.Equals(solid));
        Assert.False(solid.Equals(solidHole));
        Assert.False(solid.Equals(new CubeLayout()));
        Assert.False(solid.Equals((CubeLayout)null));
        Assert.True(new CubeLayout(solid).Equals(solid));
        // A copy must hash like its source for the set to find it.
        Assert.Contains(new CubeLayout(solid), new HashSet<CubeLayout> { solid });
    }
}
