/*
 * Models the six walls of a cube cell as WallType flags stored by side index, where sides pair as
 * 0/1, 2/3 and 4/5 through GetOppositeSide. The constructors fill the walls and count fully Solid
 * ones, and PlaceStairway rewrites every wall and recounts. GetBitMaskForWallType derives a mask
 * for one side from that side, its opposite and the other four walls. Equals and GetHashCode
 * compare layouts by which sides are None.
 */
using UnityEngine;

public class CubeLayout : System.IEquatable<CubeLayout>
{
    const byte kWallCount = 6;
    /// <summary>
    /// Holds one WallType per side, indexed by the byte value of a WallPosition, always kWallCount
    /// long.
    /// </summary>
    WallType[] _walls;

    public CubeLayout()
    {
        _walls = new WallType[kWallCount];

        for (byte i = 0; i < kWallCount; ++i)
            _walls[i] = WallType.None;

        HasStairway = false;
        SolidWallCount = 0;
    }

    public CubeLayout(WallType left, WallType right, WallType top, WallType bottom, WallType front, WallType back)
    {
        _walls = new WallType[kWallCount] { left, right, top, bottom, front, back };

        HasStairway = false;
        SolidWallCount = 0;

        for (byte i = 0; i < kWallCount; ++i)
        {
            // Only walls exactly equal to Solid are counted, so a wall that combines Solid with
            // other flags is not.
            if (_walls[i] == WallType.Solid) ++SolidWallCount;
        }
    }

    public CubeLayout(CubeLayout layout)
    {
        // The cast on 0 is needed because a literal 0 also converts implicitly to WallPosition,
        // which would make the indexer call ambiguous. The other literals fit only byte.
        _walls = new WallType[kWallCount] { layout[(byte)0], layout[1], layout[2], layout[3], layout[4], layout[5] };

        HasStairway = layout.HasStairway;
        SolidWallCount = layout.SolidWallCount;
    }

    /// <summary>
    /// Writes through either indexer leave SolidWallCount and HasStairway unchanged.
    /// </summary>
    public WallType this[WallPosition pos]
    {
        get { return _walls[(byte)pos]; }
        set { _walls[(byte)pos] = value; }
    }

    public WallType this[byte pos]
    {
        get { return _walls[pos]; }
        set { _walls[pos] = value; }
    }

    public WallType LeftWall
    {
        get { return _walls[(byte)WallPosition.Left]; }
    }

    public WallType RightWall
    {
        get { return _walls[(byte)WallPosition.Right]; }
    }

    public WallType TopWall
    {
        get { return _walls[(byte)WallPosition.Top]; }
    }

    public WallType BottomWall
    {
        get { return _walls[(byte)WallPosition.Bottom]; }
    }

    public WallType FrontWall
    {
        get { return _walls[(byte)WallPosition.Front]; }
    }

    public WallType BackWall
    {
        get { return _walls[(byte)WallPosition.Back]; }
    }

    public bool HasStairway
    {
        get;
        private set;
    }

    public byte SolidWallCount
    {
        get;
        private set;
    }

    public void PlaceStairway(WallPosition from, WallPosition to)
    {
        // Every wall becomes Solid first, then both named sides and their opposites become Stairs.
        // For example, from 0 and to 2 gives Stairs on 0 to 3 and Solid on 4 and 5, so
        // SolidWallCount ends at 2.
        for (byte i = 0; i < kWallCount; ++i)
            _walls[i] = WallType.Solid;
        
        this[GetOppositeSide(to)] = WallType.Stairs;
        this[GetOppositeSide(from)] = WallType.Stairs;
        this[to] = WallType.Stairs;
        this[from] = WallType.Stairs;
    
        HasStairway = true;
        SolidWallCount = 0;
        for (byte i = 0; i < kWallCount; ++i)
        {
            if (_walls[i] == WallType.Solid) ++SolidWallCount;
        }
    }

    /// <summary>
    /// Returns false with None when the side or its opposite has any StairPart bit, and false with
    /// Solid when the side has a Solid bit. Otherwise it returns true with All, narrowed by a fixed
    /// mask if any of the remaining four walls has a Stairs bit.
    /// </summary>
    public bool GetBitMaskForWallType(WallPosition pos, out WallType mask)
    {
        mask = WallType.All;
        
        byte side = (byte)pos;
        byte oppositeSide = GetOppositeSide(side);
        WallType combined = _walls[side] | _walls[oppositeSide];
        
        // The stair check runs before the Solid check, so a side holding both yields None.
        if ((combined & WallType.StairPart) != 0)
        {
            mask = WallType.None;
            return false;
        }
        
        if ((_walls[side] & WallType.Solid) != 0)
        {
            mask = WallType.Solid;
            return false;
        }
        
        for (byte i = 0; i < kWallCount; ++i)
        {
            if (i == side || i == oppositeSide)
                continue;
            
            if ((_walls[i] & WallType.Stairs) != 0)
                mask &= (WallType)0xFFF4;
        }
        
        return true;
    }

    public static WallPosition GetOppositeSide(WallPosition side)
    {
        return (WallPosition)GetOppositeSide((byte)side);
    }

    public static byte GetOppositeSide(byte side)
    {
        // Odd sides step down and even sides step up, so 3 gives 2 and 4 gives 5.
        return (byte)((side & 1) != 0 ? side - 1 : side + 1);
    }

    public override int GetHashCode()
    {
        // Equal layouts have None on the same sides, so the hash is made of those sides alone.
        int hash = 0;
        for (byte i = 0; i < kWallCount; ++i)
        {
            if (_walls[i] == WallType.None) hash |= 1 << i;
        }
        return hash;
    }

    public override bool Equals(object obj)
    {
        // A non-CubeLayout argument becomes null through as, so this returns false.
        return Equals(obj as CubeLayout);
    }

    public bool Equals(CubeLayout other)
    {
        if (other == null)
            return false;

        bool ret = true;
        
        for (byte i = 0; i < kWallCount; ++i)
        {
            // Each side must be None in both layouts or in neither, and every flag set in other
            // must also be set in this.
            ret &= !(this[i] == WallType.None && other[i] != WallType.None) &&
                !(this[i] != WallType.None && other[i] == WallType.None);
            ret &= (this[i] | other[i]) == this[i];
        }
        
        return ret;
    }

    public override string ToString()
    {
        // Doubled braces print literal braces around each value.
        return string.Format(
            "Left={{{0}}}, Right={{{1}}}\nTop={{{2}}}, Bottom={{{3}}}\nFront={{{4}}}, Back={{{5}}}",
            _walls[0], _walls[1], _walls[2], _walls[3], _walls[4], _walls[5]);
    }
}
