/*
 * Converts a downloaded VFK file to SVG by calling a native export, passing the units and origin
 * options from the download's parameters.
 */
using acad_bimtools.Common;
using System.Runtime.InteropServices;

namespace acad_bimtools.Cadastre
{
    public class VfkParser
    {
        [DllImport("SolveRia_Common.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CadastreTools_ParseVfk([MarshalAs(UnmanagedType.LPWStr)] string aVfkFileFullPath, int aUnits = 1, bool aOriginAtCentre = false);

        public bool CreateSvg(ExtractedFileArg vfkFile)
        {
            var file = vfkFile.DownloadFile;
            int units = 1;
            bool originAtCentre = false;

            if (vfkFile.Parameters != null)
            {
                // Units default to 1 when Parameters is null or "units" does not parse as an
                // integer.
                if (!int.TryParse(vfkFile.Parameters["units"], out units))
                    units = 1;
                // The origin is centred only when the value is exactly "1".
                originAtCentre = vfkFile.Parameters["origin"] == "1";
            }

            return CadastreTools_ParseVfk(file, units, originAtCentre);
        }

    }
}
