/*
 * Maps integer attribute IDs to the properties of line, arrow, fill, text, marker and
 * dimension-family styles, so a caller can read or write one property by number instead of by
 * type. IDs come in blocks of 100, and the first ID of each block addresses the whole style
 * object; GetStyleID rounds any ID down to that block start. Each getter returns the boxed
 * property value or the style itself, and returns null for a null style or an ID outside its
 * block. Each setter writes into the given style in place. It returns that same style when the ID
 * is known, or null otherwise. A value of the wrong runtime type is ignored, but the setter still
 * returns the style as if it had succeeded.
 */
using PreCad.Shape.Style;

namespace PreCad.Shape.Style;

public static class ShapeAttribute
{
    /// <summary>
    /// Block width used only by GetStyleID: every ID from N*100 to N*100+99 belongs to the style
    /// whose whole-object ID is N*100.
    /// </summary>
    private const int ATTR_STYLE_ID_BASIS = 100;
    public const int ATTR_LINE_STYLE = 100;
    public const int ATTR_LINE_STYLE_COLOR_INT = 101;
    public const int ATTR_LINE_STYLE_WIDTH_FLOAT = 102;
    public const int ATTR_LINE_STYLE_TYPE_STRING = 103;
    public const int ATTR_LINE_STYLE_FLAG_INT = 106;

    /// <summary>
    /// Value-type properties come back boxed, so Color must be unboxed as int and Width as float.
    /// The line type is exposed only by its name, not as the line-type object.
    /// </summary>
    internal static object? GetAttribute(LineStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_LINE_STYLE => style,
            ATTR_LINE_STYLE_COLOR_INT => style.Color,
            ATTR_LINE_STYLE_WIDTH_FLOAT => style.Width,
            ATTR_LINE_STYLE_FLAG_INT => style.Flag,
            ATTR_LINE_STYLE_TYPE_STRING => style.LineType.Name,
            _ => null
        };

    /// <summary>
    /// A boxed value of another type is not converted, since pattern matching does not apply
    /// numeric conversions. For example, a boxed double sent for the width ID fails the float test,
    /// leaves the style unchanged, and the call still returns the style.
    /// </summary>
    internal static object? SetAttribute(LineStyle? style, int id, object attr)
    {
        // A null style gives null for every ID, the same result as an unknown ID.
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_LINE_STYLE:
                if (attr is LineStyle line)
                {
                    // The caller's reference to style is kept; Set applies the incoming style's
                    // values onto this existing instance.
                    style.Set(line);
                }
                break;
            case ATTR_LINE_STYLE_COLOR_INT:
                if (attr is int color)
                {
                    style.Color = color;
                }
                break;
            case ATTR_LINE_STYLE_WIDTH_FLOAT:
                if (attr is float width)
                {
                    style.Width = width;
                }
                break;
            case ATTR_LINE_STYLE_FLAG_INT:
                if (attr is int flag)
                {
                    style.Flag = flag;
                }
                break;
            case ATTR_LINE_STYLE_TYPE_STRING:
                if (attr is string typeName)
                {
                    // When GetLineType yields null for the name, the solid line type is stored
                    // instead.
                    style.LineType = LineTypeManager.GetLineType(typeName) ?? LineTypeManager.LineTypeSolid;
                }
                break;
            default:
                // An unknown ID reports failure with null and leaves the style untouched.
                return null;
        }

        // Reached by every known ID, whether or not the value passed its type test.
        return style;
    }

    /// <summary>
    /// Start and end arrows share the ArrowStyle type, so overloads could not tell them apart. They
    /// get separate named methods, and the ID block (400 or 500) decides which one applies.
    /// </summary>
    internal static object? GetStartArrowAttribute(ArrowStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_STARTARROW_STYLE => style,
            ATTR_STARTARROW_STYLE_TYPE_INT => style.ArrowType,
            ATTR_STARTARROW_STYLE_SIZE_FLOAT => style.Size,
            _ => (object?)null,
        };

    internal static object? GetEndArrowAttribute(ArrowStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_ENDARROW_STYLE => style,
            ATTR_ENDARROW_STYLE_TYPE_INT => style.ArrowType,
            ATTR_ENDARROW_STYLE_SIZE_FLOAT => style.Size,
            _ => (object?)null,
        };

    /// <summary>
    /// These constants are used in the switches above; C# resolves const members regardless of
    /// their declaration order.
    /// </summary>
    public const int ATTR_STARTARROW_STYLE = 400;
    public const int ATTR_STARTARROW_STYLE_TYPE_INT = 401;
    public const int ATTR_STARTARROW_STYLE_SIZE_FLOAT = 402;
    public const int ATTR_ENDARROW_STYLE = 500;
    public const int ATTR_ENDARROW_STYLE_TYPE_INT = 501;
    public const int ATTR_ENDARROW_STYLE_SIZE_FLOAT = 502;

    /// <summary>
    /// Same contract as the line-style setter, keyed on the 400 block.
    /// </summary>
    internal static object? SetStartArrowAttribute(ArrowStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_STARTARROW_STYLE:
                if (attr is ArrowStyle start_arrow_style)
                {
                    style.Set(start_arrow_style);
                }
                break;
            case ATTR_STARTARROW_STYLE_TYPE_INT:
                if (attr is int start_arrow_type)
                {
                    // Casting an int to the ArrowType enum accepts any value, including values
                    // with no named member.
                    style.ArrowType = (ArrowType)start_arrow_type;
                }
                break;
            case ATTR_STARTARROW_STYLE_SIZE_FLOAT:
                if (attr is float start_size)
                {
                    style.Size = start_size;
                }
                break;
            default:
                return null;
        }

        return style;
    }
    /// <summary>
    /// Mirrors SetStartArrowAttribute, keyed on the 500 block.
    /// </summary>
    internal static object? SetEndArrowAttribute(ArrowStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_ENDARROW_STYLE:
                if (attr is ArrowStyle endArrowStyle)
                {
                    style.Set(endArrowStyle);
                }
                break;
            case ATTR_ENDARROW_STYLE_TYPE_INT:
                if (attr is int endArrowType)
                {
                    style.ArrowType = (ArrowType)endArrowType;
                }
                break;
            case ATTR_ENDARROW_STYLE_SIZE_FLOAT:
                if (attr is float endSize)
                {
                    style.Size = endSize;
                }
                break;
            default:
                return null;
        }

        return style;
    }

    /// <summary>
    /// The fill block starts at 2000; GetStyleID maps 2001 to 2000 like any other block.
    /// </summary>
    public const int ATTR_FILL_STYLE = 2000;
    public const int ATTR_FILL_STYLE_FILLCOLOR = 2001;
    internal static object? GetAttribute(FillStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_FILL_STYLE => style,
            ATTR_FILL_STYLE_FILLCOLOR => style.FillColor,
            _ => null
        };

    /// <summary>
    /// Unlike the other setters, this overload is typed FillStyle?, so callers get the fill style
    /// back without a cast.
    /// </summary>
    internal static FillStyle? SetAttribute(FillStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_FILL_STYLE:
                if (attr is FillStyle)
                {
                    style.Set((FillStyle)attr);
                }
                break;
            case ATTR_FILL_STYLE_FILLCOLOR:
                if (attr is FillColor fill_color)
                {
                    // Stores the result of Copy() rather than the caller's object, so the style
                    // does not hold the FillColor instance the caller passed in.
                    style.FillColor = fill_color.Copy();
                }
                break;
            default:
                return null;
        }

        return style;
    }

    public const int ATTR_TEXT_STYLE = 300;
    public const int ATTR_TEXT_STYLE_COLOR_INT = 301;
    public const int ATTR_TEXT_STYLE_HEIGHT_FLOAT = 302;
    public const int ATTR_TEXT_STYLE_FLAG_INT = 303;
    public const int ATTR_TEXT_STYLE_FONTNAME_STRING = 304;
    public const int ATTR_TEXT_STYLE_ALIGN_INT = 305;
    public const int ATTR_TEXT_STYLE_FONTWIDTHSCALE_FLOAT = 306;
    public const int ATTR_TEXT_STYLE_FONTSPACE_FLOAT = 307;
    public const int ATTR_TEXT_STYLE_FONTSLANTANGLE_FLOAT = 308;

    /// <summary>
    /// Covers IDs 300 to 308. Each property comes back boxed in its own type, such as float for
    /// FontHeight or the TextAlign value for the align ID.
    /// </summary>
    internal static object? GetAttribute(TextStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_TEXT_STYLE => style,
            ATTR_TEXT_STYLE_COLOR_INT => style.Color,
            ATTR_TEXT_STYLE_HEIGHT_FLOAT => style.FontHeight,
            ATTR_TEXT_STYLE_FLAG_INT => style.Flag,
            ATTR_TEXT_STYLE_FONTNAME_STRING => style.FontName,
            ATTR_TEXT_STYLE_ALIGN_INT => style.TextAlign,
            ATTR_TEXT_STYLE_FONTWIDTHSCALE_FLOAT => style.FontWidthScale,
            ATTR_TEXT_STYLE_FONTSPACE_FLOAT => style.FontSpace,
            ATTR_TEXT_STYLE_FONTSLANTANGLE_FLOAT => style.FontSlantAngle,
            _ => null
        };

    /// <summary>
    /// Uses a type test followed by explicit unboxing. A value of another runtime type, such as a
    /// double for FontHeight, is skipped and the call still returns style.
    /// </summary>
    internal static object? SetAttribute(TextStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_TEXT_STYLE:
                if (attr is TextStyle)
                {
                    style.Set((TextStyle)attr);
                }
                break;
            case ATTR_TEXT_STYLE_COLOR_INT:
                if (attr is int)
                {
                    style.Color = (int)attr;
                }
                break;
            case ATTR_TEXT_STYLE_HEIGHT_FLOAT:
                if (attr is float)
                {
                    style.FontHeight = (float)attr;
                }
                break;
            case ATTR_TEXT_STYLE_FLAG_INT:
                if (attr is int)
                {
                    style.Flag = (int)attr;
                }
                break;
            case ATTR_TEXT_STYLE_FONTNAME_STRING:
                if (attr is string)
                {
                    style.FontName = (string)attr;
                }
                break;
            case ATTR_TEXT_STYLE_ALIGN_INT:
                if (attr is int)
                {
                    style.TextAlign = (TextAlign)attr;
                }
                break;
            case ATTR_TEXT_STYLE_FONTWIDTHSCALE_FLOAT:
                if (attr is float)
                {
                    style.FontWidthScale = (float)attr;
                }
                break;
            case ATTR_TEXT_STYLE_FONTSPACE_FLOAT:
                if (attr is float)
                {
                    style.FontSpace = (float)attr;
                }
                break;
            case ATTR_TEXT_STYLE_FONTSLANTANGLE_FLOAT:
                if (attr is float)
                {
                    style.FontSlantAngle = (float)attr;
                }
                break;
            default:
                return null;
        }

        return style;
    }

    public const int ATTR_MARKER_STYLE = 600;
    public const int ATTR_MARKER_STYLE_SIZE_FLOAT = 601;
    public const int ATTR_MARKER_STYLE_TYPENAME_STRING = 602;

    /// <summary>
    /// Markers expose only size and type name besides the whole-style ID 600.
    /// </summary>
    internal static object? GetAttribute(MarkerStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_MARKER_STYLE => style,
            ATTR_MARKER_STYLE_SIZE_FLOAT => style.Size,
            ATTR_MARKER_STYLE_TYPENAME_STRING => style.TypeName,
            _ => null
        };

    internal static object? SetAttribute(MarkerStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            // The whole-style ID copies every marker setting through Set; any other attr type
            // leaves the marker unchanged.
            case ATTR_MARKER_STYLE:
                if (attr is MarkerStyle)
                {
                    style.Set((MarkerStyle)attr);
                }
                break;
            case ATTR_MARKER_STYLE_SIZE_FLOAT:
                if (attr is float)
                {
                    style.Size = (float)attr;
                }
                break;
            case ATTR_MARKER_STYLE_TYPENAME_STRING:
                if (attr is string)
                {
                    style.TypeName = (string)attr;
                }
                break;
            default:
                return null;
        }

        return style;
    }

    /// <summary>
    /// Each dimension-family style gets its own block offset from 700. Diameter is 800/801, Radius
    /// 900/901, Angle 1000/1001, Leader 1100/1101, Balloon 1200/1201 and ArcDimension 1300/1301.
    /// </summary>
    public const int ATTR_DIMENSION_STYLE = 700;
    public const int ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE = 701;

    public const int ATTR_DIAMETER_STYLE = ATTR_DIMENSION_STYLE + 100;
    public const int ATTR_DIAMETER_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 100;
    public const int ATTR_RADIUS_STYLE = ATTR_DIMENSION_STYLE + 200;
    public const int ATTR_RADIUS_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 200;
    public const int ATTR_ANGLE_STYLE = ATTR_DIMENSION_STYLE + 300;
    public const int ATTR_ANGLE_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 300;
    public const int ATTR_LEADER_STYLE = ATTR_DIMENSION_STYLE + 400;
    public const int ATTR_LEADER_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 400;
    public const int ATTR_BALLOON_STYLE = ATTR_DIMENSION_STYLE + 500;
    public const int ATTR_BALLOON_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 500;
    public const int ATTR_ARCDIMENSION_STYLE = ATTR_DIMENSION_STYLE + 600;
    public const int ATTR_ARCDIMENSION_STYLE_EXCLUDE_TEXTSTYLE = ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE + 600;

    /// <summary>
    /// Overwrites every setting of style with those of attr except the text style. First a snapshot
    /// of the current TextStyle is taken, then the whole style is set, then the snapshot is written
    /// back. Taking the snapshot after the Set would capture the incoming text style instead. Only
    /// DimensionStyleBase is tested, so any dimension-family style is accepted as the source; other
    /// types are ignored.
    /// </summary>
    static void SetDimensionStyleExcludeTextStyle(DimensionStyleBase style, object attr)
    {
        if (attr is DimensionStyleBase dim_style)
        {
            // A separate TextStyle object holds the old values; keeping only a reference to
            // style.TextStyle would not preserve them if the Set below overwrites that object in
            // place.
            var backup = new TextStyle();
            backup.Set(style.TextStyle);
            style.Set(dim_style);
            style.TextStyle.Set(backup);
        }
    }

    /// <summary>
    /// Dimension-family getters expose no single properties: both the whole-style ID and the
    /// exclude-text-style ID return the style itself.
    /// </summary>
    internal static object? GetAttribute(DimensionStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_DIMENSION_STYLE or ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(DimensionStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_DIMENSION_STYLE:
                if (attr is DimensionStyle)
                {
                    style.Set((DimensionStyle)attr);
                }
                break;
            case ATTR_DIMENSION_STYLE_EXCLUDE_TEXTSTYLE:
                // Delegates whatever the type of attr; the helper ignores values that are not
                // dimension styles, and this case still returns style.
                SetDimensionStyleExcludeTextStyle(style, attr);
                break;
            default:
                return null;
        }

        return style;
    }

    internal static object? GetAttribute(AngleStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_ANGLE_STYLE or ATTR_ANGLE_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(AngleStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_ANGLE_STYLE:
                if (attr is AngleStyle)
                {
                    style.Set((AngleStyle)attr);
                }
                break;
            case ATTR_ANGLE_STYLE_EXCLUDE_TEXTSTYLE:
                // The source may be any DimensionStyleBase, not only an AngleStyle, because the
                // helper tests only the base type.
                SetDimensionStyleExcludeTextStyle(style, attr);
                break;
            default:
                return null;
        }

        return style;
    }
    internal static object? GetAttribute(RadiusStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_RADIUS_STYLE or ATTR_RADIUS_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(RadiusStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_RADIUS_STYLE:
                if (attr is RadiusStyle)
                {
                    style.Set((RadiusStyle)attr);
                }
                break;
            case ATTR_RADIUS_STYLE_EXCLUDE_TEXTSTYLE:
                SetDimensionStyleExcludeTextStyle(style, attr);
                break;
            default:
                return null;
        }

        return style;
    }

    internal static object? GetAttribute(DiameterStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_DIAMETER_STYLE or ATTR_DIAMETER_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(DiameterStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_DIAMETER_STYLE:
                if (attr is DiameterStyle)
                {
                    style.Set((DiameterStyle)attr);
                }
                break;
            case ATTR_DIAMETER_STYLE_EXCLUDE_TEXTSTYLE:
                SetDimensionStyleExcludeTextStyle(style, attr);
                break;
            default:
                return null;
        }

        return style;
    }

    internal static object? GetAttribute(ArcDimensionStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_ARCDIMENSION_STYLE or ATTR_ARCDIMENSION_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(ArcDimensionStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_ARCDIMENSION_STYLE:
                if (attr is ArcDimensionStyle)
                {
                    style.Set((ArcDimensionStyle)attr);
                }
                break;
            case ATTR_ARCDIMENSION_STYLE_EXCLUDE_TEXTSTYLE:
                SetDimensionStyleExcludeTextStyle(style, attr);
                break;
            default:
                return null;
        }

        return style;
    }

    internal static object? GetAttribute(LeaderStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_LEADER_STYLE or ATTR_LEADER_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(LeaderStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_LEADER_STYLE:
                if (attr is LeaderStyle)
                {
                    style.Set((LeaderStyle)attr);
                }
                break;
            case ATTR_LEADER_STYLE_EXCLUDE_TEXTSTYLE:
                // Same keep-the-text-style sequence as SetDimensionStyleExcludeTextStyle, but here
                // the source must be a LeaderStyle.
                if (attr is LeaderStyle dim_style)
                {
                    var backup = new TextStyle();
                    backup.Set(style.TextStyle);
                    style.Set(dim_style);
                    style.TextStyle.Set(backup);
                }
                break;
            default:
                return null;
        }

        return style;
    }

    internal static object? GetAttribute(BalloonStyle? style, int id) => style == null
        ? null
        : id switch
        {
            ATTR_BALLOON_STYLE or ATTR_BALLOON_STYLE_EXCLUDE_TEXTSTYLE => style,
            _ => null
        };

    internal static object? SetAttribute(BalloonStyle? style, int id, object attr)
    {
        if (style == null)
        {
            return null;
        }

        switch (id)
        {
            case ATTR_BALLOON_STYLE:
                if (attr is BalloonStyle)
                {
                    style.Set((BalloonStyle)attr);
                }
                break;
            case ATTR_BALLOON_STYLE_EXCLUDE_TEXTSTYLE:
                // Same snapshot, overwrite and restore order as the leader case, and it requires a
                // BalloonStyle as the source.
                if (attr is BalloonStyle dim_style)
                {
                    var backup = new TextStyle();
                    backup.Set(style.TextStyle);
                    style.Set(dim_style);
                    style.TextStyle.Set(backup);
                }
                break;
            default:
                return null;
        }

        return style;
    }

    /// <summary>
    /// Integer division truncates to the block start: 305 becomes 3 and then 300, 801 becomes 800,
    /// and 2001 becomes 2000. IDs 0 to 99 map to 0, and negative IDs round toward zero, so -150
    /// gives -100.
    /// </summary>
    internal static int GetStyleID(int id)
    {
        return (id / ATTR_STYLE_ID_BASIS) * ATTR_STYLE_ID_BASIS;
    }
}
