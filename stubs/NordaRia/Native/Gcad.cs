// Stands in for the CAD host's native side: Gcad result codes and the native 4x4 matrix with its element accessors.
namespace Gcad
{
// 5000, 5100 and -5005 are the codes PromptEditorOptions.ApplyDefaults writes; Cancel and Error only need to differ.
internal enum PromptStatus { None = 5000, OK = 5100, Keyword = -5005, Cancel = -5800, Error = -5900 }
internal enum ErrorStatus { }
internal static unsafe class gmfpub
{
	internal static double gmf(GcGeMatrix3d* m, uint row, uint col) => m->entry[row * 4 + col];
}
internal static unsafe class gcgepub
{
	internal static double* kel(GcGeMatrix3d* m, uint row, uint col) => &m->entry[row * 4 + col];
}
}
internal unsafe struct GcGeMatrix3d { internal fixed double entry[16]; }
