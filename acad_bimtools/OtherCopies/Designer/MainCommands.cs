/*
 * Registers editor commands that open addon catalogue pages, and a shared handler that turns files
 * delivered by the addon into drawing content. The catalogue commands subscribe GeneratorHandler
 * to the addon's ProcessAcad event before opening a page. The handler picks a generator by tool
 * type, runs it under a document lock and then deletes the delivered files. Other commands work on
 * the drawing directly: reading a parcel id stored on a picked entity, opening the local settings
 * dialog, and placing room tags or tables.
 */
using System;
using Gssoft.Gscad.ApplicationServices;
using Gssoft.Gscad.Runtime;
using Gssoft.Gscad.DatabaseServices;
using Gssoft.Gscad.Geometry;
using System.IO;
using System.Windows.Forms;
using acad_bimtools.Cadastre;
using TalriTor.Common;
using MelroBex;
using acad_bimtools.Common;
using MelroBex.Addon;
using System.Threading.Tasks;
using acad_bimtools.Detail;
using acad_bimtools.Sandwich;
using Application = Gssoft.Gscad.ApplicationServices.Application;
using Exception = System.Exception;

namespace acad_bimtools
{
    using Gssoft.Gscad.EditorInput;
    using System.Diagnostics;
    using System.Threading;

    public class MainCommands
    {
        [CommandMethod("BTELECTRONICSIGNATURE", CommandFlags.Session)]
        public void ElectronicSignature()
        {
            // Subscribing before the catalogue opens lets a file delivered from it reach
            // GeneratorHandler.
            RegisterHandler();
            acad_bimtools.App.addon.OpenCatalogue(AddonCommand.SigningTool);
        }


        [CommandMethod("BTCADASTRE", CommandFlags.Session)]
        public void Cadastre()
        {
            RegisterHandler();
            acad_bimtools.App.addon.OpenCatalogue(AddonCommand.Cadastre);

        }

        [CommandMethod("BTDETAILS", CommandFlags.Session)]
        public void CadDetail()
        {
            RegisterHandler();
            acad_bimtools.App.addon.OpenCatalogue(AddonCommand.CADDetails);
        }

        /// <summary>
        /// Sends cmd to the active document's editor; with no open document it does nothing.
        /// </summary>
        public static async Task CallCommandAsync(string cmd)
        {
            var doc = Gssoft.Gscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                var ed = doc.Editor;
                ed.Command(cmd);
            }
        }

        [CommandMethod("BTSANDWICHES", CommandFlags.Session)]
        public void Sandwich()
        {
            SandwichCommon();
            RegisterHandler();
            acad_bimtools.App.addon.OpenCatalogue(AddonCommand.Sandwiches);
        }

        private void SandwichCommon()
        {
        }

        private void RegisterHandler()
        {
            // Removing before adding keeps a single subscription of this handler however often the
            // commands run, since removing an absent handler does nothing; otherwise each run
            // would add another call and generate the content again for every delivered file.
            App.addon.ProcessAcad -= GeneratorHandler;
            App.addon.ProcessAcad += GeneratorHandler;

        }

        /// <summary>
        /// Runs once per delivered file. Any failure, including an unknown tool type, is written to
        /// the editor instead of propagating, and the finally block closes the progress form and
        /// removes the delivered files.
        /// </summary>
        public static void GeneratorHandler(object sender, ExtractedFileArg e)
        {

            ProgressForm progform = null;
            Gssoft.Gscad.ApplicationServices.Document doc = Gssoft.Gscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Common.Generator.IGenerator generator = null;
            try
            {
                switch (e.AppToolType)
                {
                    case AppToolType.Cadastre:
                        {
                            generator = new MapGenerator(e);
                            // Only the two cadastre cases create a progress form; Detail and
                            // Sandwich pass null to Generate.
                            progform = new ProgressForm(LocalizationManager.GetString("GenProgress"), 100, "SolveRia Tools");

                        }
                        break;
                    case AppToolType.Vfk:
                        {
                            VfkParser vfk = new VfkParser();
                            // The VFK data is first converted to an SVG; a false result throws
                            // here and the catch below reports the message.
                            var ok = vfk.CreateSvg(e);
                            if (!ok)
                                throw new FileNotFoundException("\n" + LocalizationManager.GetString("ErrCadastreDataNotGenerated"));//Chyba při generování dat z formátu .vfk, zvolte jiné geodetickým referenčním systémem

                            progform = new ProgressForm(LocalizationManager.GetString("GenProgress"), 100, "SolveRia Tools");

                            MapGenerator mg = new MapGenerator(e);
                            // The SVG path is the download path with the extension swapped, e.g.
                            // "parcels.vfk" becomes "parcels.svg"; it is handed to the generator
                            // and deleted in the finally block.
                            mg.SvgFromVfkFile = e.DownloadFile.Replace(".vfk", ".svg");
                            generator = mg;
                        }
                        break;
                    case AppToolType.Detail:
                        {
                            generator = new DetailGenerator(e);
                        }
                        break;
                    case AppToolType.Sandwich:
                        {
                            generator = new SandwichGenerator(e);
                        }
                        break;
                    default: throw new NotSupportedException();

                }

                // The generator writes to the drawing, which needs a document lock from
                // session-context code such as these commands.
                using (doc.LockDocument())
                {
                    generator.Generate(doc, progform, e.TransformPoint);
                    if (e.UpdateZoom)
                        generator.ShowMessage(doc);
                }

            }
            catch (Exception ex)
            {
                // Message, stack and full ToString all go to the command line, so the failure can
                // be traced from there.
                doc.Editor.WriteMessage(LocalizationManager.GetString("ErrDuringGen") + ":\n" + ex.Message + "\nStack:" + ex.StackTrace + "\nToString:" + ex.ToString() + "\n");
            }
            finally
            {
                progform?.CloseForm();
                try
                {
                    // Cleanup errors are swallowed so they never replace the generation outcome
                    // already reported.
                    if (e.DownloadFile != null && File.Exists(e.DownloadFile))
                        File.Delete(e.DownloadFile);
                    if (e.XmlFile != null && File.Exists(e.XmlFile))
                        File.Delete(e.XmlFile);

                    if (generator != null && generator is MapGenerator)
                    {
                        // File.Exists returns false for a null or missing path, so only an
                        // existing SVG is deleted.
                        string svgFromVfk = (generator as MapGenerator).SvgFromVfkFile;
                        if(File.Exists(svgFromVfk))
                            File.Delete(svgFromVfk);
                    }
                }
                catch { }
            }
        }

        [CommandMethod("BTPARCEL", CommandFlags.Modal)]
        public void CadastralInfo()
        {
            SetLocaleCulture();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // Select a parcel from the drawing
            PromptEntityOptions peo = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptSelectCadastreEntity"));
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;

            // Get the parcel information from the drawing;
            MapGenerator mg = new MapGenerator(null);
            // Reads the Int64 value under the "parcel" key of the entity's extension data; the
            // MapGenerator is built with null args only to reach that reader. Convert.ToInt64
            // turns a null result into 0, so a missing value ends the command at the next check.
            long id = Convert.ToInt64(mg.GetExtensionDict(doc, "parcel", per.ObjectId, DxfCode.Int64));

            if (id == 0)
                return;

            // Open the parcel in the Czech cadastre viewer
            string url = string.Format("http://nahlizenidokn.cuzk.cz/ZobrazObjekt.aspx?&typ=parcela&id={0}", id);

            // UseShellExecute hands the address to the system, which opens it in the default
            // browser.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });

            return;
        }

        [CommandMethod("BTSETTINGS", CommandFlags.Session)]
        public void Setting()
        {
            // Unlike the generator commands, this does not register the handler.
            acad_bimtools.App.addon.OpenCatalogue(AddonCommand.Settings);
        }

        [CommandMethod("BTSETTINGS_LOCAL", CommandFlags.Modal)]
        public void SettingLocal()
        {
            SetLocaleCulture();
            using (acad_bimtools.Setting.SettingForm form = new acad_bimtools.Setting.SettingForm())
                form.ShowDialog();
        }

        #region "Room"

        /// <summary>
        /// The same block name is passed to InsertRoomTag and CreateRoomTable.
        /// </summary>
        private string roomBlockName = "BT_mistnost_popisek";

        public void RoomInternal()
        {
            SetLocaleCulture();
            Gssoft.Gscad.ApplicationServices.Document doc = Gssoft.Gscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions optEntity = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptRoomCurve"));
            optEntity.SetRejectMessage("\n" + LocalizationManager.GetString("ErrRoomCurveNotSelected"));
            // With exactMatch true only Polyline itself is accepted, not derived types; other
            // picks show the reject message.
            optEntity.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = doc.Editor.GetEntity(optEntity);
            if (per.Status != PromptStatus.OK)
                return;
            // A plain concatenation, so BlocksDir must end with a directory separator.
            Room.RoomManager rm = new Room.RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");
            try
            {
                rm.InsertRoomTag(doc, per.ObjectId, roomBlockName);
            }
            catch (Exception ex)
            {
                doc.Editor.WriteMessage(ex.Message);
            }
        }

        public void RoomTableInternal()
        {
            SetLocaleCulture();
            Room.RoomManager rm = new Room.RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");
            // No try here, so a failure propagates to the command caller.
            rm.CreateRoomTable(roomBlockName);
        }

        #endregion

        private void SetLocaleCulture()
        {
            // The formatting culture takes App.lang as given; the UI culture goes through
            // CreateSpecificCulture, which maps a neutral name such as "cs" to a specific one such
            // as "cs-CZ".
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(App.lang);
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(App.lang);
        }
    }
}
