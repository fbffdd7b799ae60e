/*
 * Converts between the host's native prompt and geometry types and this library's managed ones.
 * Native prompt status codes become the managed PromptStatus enum. 4x4 matrices are copied element
 * by element, in both directions, through a 16-double array in row-major order. Typed-value arrays
 * are handed to the Marshaler to become a native result-buffer pointer. The methods are static and
 * keep no state.
 */
using System;
using System.Linq;
using NordaRia.DatabaseServices;
using NordaRia.Runtime;
namespace NordaRia.EditorInput
{
    class EditorUtilities
    {
        public EditorUtilities()
        {
        }

        /// <summary>
        /// Each of the five named native statuses maps to the managed member of the same name. Any
        /// other value, such as a raw integer with no matching member, becomes PromptStatus.Other
        /// instead of throwing.
        /// </summary>
        public static PromptStatus translateGrxPromptStatus(Gcad.PromptStatus @in)
        {
        PromptStatus result;
        switch (@in)
        {
          case Gcad.PromptStatus.Keyword:
            result = PromptStatus.Keyword;
            break;
          case Gcad.PromptStatus.Cancel:
            result = PromptStatus.Cancel;
            break;
          case Gcad.PromptStatus.Error:
            result = PromptStatus.Error;
            break;
          case Gcad.PromptStatus.None:
            result = PromptStatus.None;
            break;
          case Gcad.PromptStatus.OK:
            result = PromptStatus.OK;
            break;
          default:
            result = PromptStatus.Other;
            break;
        }
            return result;
        }

    public static PromptStatus translateReturnCode(int @in)
    {
      return EditorUtilities.translateGrxPromptStatus((Gcad.PromptStatus) @in);
    }

    unsafe public static NordaRia.Geometry.Matrix3d GeMatrixToMgd(GcGeMatrix3d* mat)
    {
      double[] array = new double[16];
      // rowStart grows by 4 per row, so element (row, col) lands at index row*4+col; for example
      // row 2, col 3 goes to index 11.
      int rowStart = 0;
      int col1;
      int row;
      for (row = 0; row < 4; ++row)
      {
        for (col1 = 0; col1 < 4; ++col1)
          array[rowStart + col1] = Gcad.gmfpub.gmf(mat, (uint) row, (uint) col1);
        rowStart += 4;
      }
      return new NordaRia.Geometry.Matrix3d(array);
    }

    unsafe public static void MgdToGeMatrix(NordaRia.Geometry.Matrix3d mat, GcGeMatrix3d* @out)
    {
      double[] m = mat.ToArray();
      int rowStart = 0;
      int col1;
      int row;
      for (row = 0; row < 4; ++row)
      {
        for (col1 = 0; col1 < 4; ++col1)
          *Gcad.gcgepub.kel(@out, (uint) row, (uint) col1) = m[rowStart + col1];
        rowStart += 4;
      }
    }

    unsafe public static resbuf* TypedValuesToGdsResbuf(TypedValue[] arr)
    {
      IntPtr pResBuf = Marshaler.TypedValuesToGdsResbuf(arr);
      return (resbuf*) pResBuf.ToPointer();
    }
  }
}
