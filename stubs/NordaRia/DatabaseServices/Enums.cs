// Stand-in for the CAD host's drawing database (not rebuilt): enumerations of the database API.
namespace NordaRia.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }

    public enum DxfCode { Text = 1, Int64 = 160, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001 }

    public enum LineWeight
    {
        ByLineWeightDefault = -3, ByBlock = -2, ByLayer = -1,
        LineWeight000 = 0, LineWeight005 = 5, LineWeight009 = 9, LineWeight013 = 13, LineWeight015 = 15,
        LineWeight018 = 18, LineWeight020 = 20, LineWeight025 = 25, LineWeight030 = 30, LineWeight035 = 35,
        LineWeight040 = 40, LineWeight050 = 50, LineWeight053 = 53, LineWeight060 = 60, LineWeight070 = 70,
        LineWeight080 = 80, LineWeight090 = 90, LineWeight100 = 100, LineWeight106 = 106, LineWeight120 = 120,
        LineWeight140 = 140, LineWeight158 = 158, LineWeight200 = 200, LineWeight211 = 211,
    }

    public enum AttachmentPoint
    {
        TopLeft = 1, TopCenter, TopRight, MiddleLeft, MiddleCenter, MiddleRight, BottomLeft, BottomCenter, BottomRight,
        BaseLeft, BaseCenter, BaseRight,
    }

    /// <summary>
    /// These enums hold only a few of the host library's members, and code that uses another member
    /// of the real enums does not compile against this stub.
    /// </summary>
    public enum CellAlignment { TopLeft = 1, MiddleLeft = 4, MiddleCenter = 5 }
    public enum UpdateDirection { SourceToData = 1 }
    public enum UpdateOption { ForceFullSourceUpdate = 0x10000 }
    public enum UnitsValue { Undefined = 0 }
    public enum AnnotativeStates { NotApplicable, True, False }
    public enum DuplicateRecordCloning { MangleName = 3 }
    public enum DwgVersion { Current }
    public enum HatchPatternType { CustomDefined = 2 }
    public enum HatchLoopTypes { Outermost = 16 }
}
