/*
 * Reads the VFK path and two optional settings from the extracted file arguments and passes them
 * to the native CadastreTools_ParseVfk routine in SolveRia_Common.dll, returning that routine's
 * result unchanged.
 */
using acad_bimtools.Common;
using System.Runtime.InteropServices;

namespace acad_bimtools.Cadastre
{
    public class VfkParser
    {
        [DllImport("SolveRia_Common.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CadastreTools_ParseVfk([MarshalAs(UnmanagedType.LPWStr)] string aVfkFileFullPath, int aUnits = /*kCADUnit_m*/ 1, bool aOriginAtCentre = false);

        public bool CreateSvg(ExtractedFileArg vfkFile)
        {
            string vfkFileFullPath = vfkFile.DownloadFile;
            int units = 1;
            bool atCenter = false;
            // Parameters may be null; then the unit value stays 1 and the origin flag stays false.
            if (vfkFile.Parameters != null)
            {
                // A missing or non-numeric "units" entry makes TryParse fail, so the default of 1
                // is kept.
                string unitStr = vfkFile.Parameters["units"];
                if (int.TryParse(unitStr, out int parsedUnits))
                    units = parsedUnits;

                string originStr = vfkFile.Parameters["origin"];
                // Only the exact string "1" sets the flag. A missing key gives null, and "true" or
                // "0" both give false.
                atCenter = originStr == "1";
            }

            return CadastreTools_ParseVfk(vfkFileFullPath, units, atCenter);
        }
    }
}
