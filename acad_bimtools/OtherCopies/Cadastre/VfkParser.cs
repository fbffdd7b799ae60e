namespace acad_bimtools.Cadastre
{
    using System.Runtime.InteropServices;
    using acad_bimtools.Common;
    using NordaRia.ApplicationServices;
    using NordaRia.Geometry;

    public class VfkParser
    {
        [DllImport("SolveRia_Common.dll", CallingConvention = CallingConvention.StdCall)]
        public static extern bool CadastreTools_ParseVfk(
            [MarshalAs(UnmanagedType.LPWStr)] string aVfkFileFullPath,
            int aUnits = 1,
            bool aOriginAtCentre = false);

        /// <summary>
        /// Without Parameters, units stays 1 and the origin is not centred. A missing or
        /// non-numeric "units" also keeps units at 1. The origin is centred only when "origin" is
        /// exactly "1".
        /// </summary>
        public bool CreateSvg(ExtractedFileArg vfkFile)
        {
            string vfkFileFullPath = vfkFile.DownloadFile;
            int units = 1;
            bool origin = false;

            if (vfkFile.Parameters != null)
            {
                if (!int.TryParse(vfkFile.Parameters["units"], out units))
                    units = 1;
                origin = vfkFile.Parameters["origin"] == "1";
            }

            return CadastreTools_ParseVfk(vfkFileFullPath, units, origin);
        }
    }
}
