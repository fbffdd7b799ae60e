/*
 * Defines the plugin's commands. The catalogue commands subscribe GeneratorHandler and then open
 * the matching addon catalogue. When the addon raises ProcessAcad with an extracted file,
 * GeneratorHandler picks a generator by tool type and runs it against the active drawing under a
 * document lock. It writes any failure to the command line and deletes the temporary files. The
 * modal commands (parcel lookup, local settings, room tag and room table) first set the thread
 * culture from App.lang, so that localized strings and number formats follow the plugin language.
 */
using System;
using MelroBex;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Runtime;
using acad_bimtools.Setting;
using TalriTor.Common;
using System.Threading.Tasks;
using System.Threading;
using System.Globalization;
using acad_bimtools.Common;

using acad_bimtools;
using acad_bimtools.Cadastre;
using acad_bimtools.Sandwich;
using acad_bimtools.Detail;
using acad_bimtools.Room;

namespace acad_bimtools
{
    public class MainCommands
    {
        // Command "BTELECTRONICSIGNATURE" for external electronic signature
        [CommandMethod("BTELECTRONICSIGNATURE", CommandFlags.Session)]
        public void ElectronicSignature()
        {
            RegisterHandler();
            App.addon.OpenCatalogue(Addon.AddonCommand.SigningTool);
        }
        // Command "BTCADASTRE" for fill area by cadastral data from WFS service (CUZK)
        [CommandMethod("BTCADASTRE", CommandFlags.Session)]
        public void Cadastre()
        {
            RegisterHandler();
            App.addon.OpenCatalogue(Addon.AddonCommand.Cadastre);
        }
        // Command "BTDETAILS" for insert cad detail (transform for block CAD user scale) from server SolveRia software
        [CommandMethod("BTDETAILS", CommandFlags.Session)]
        public void CadDetail()
        {
            RegisterHandler();
            App.addon.OpenCatalogue(Addon.AddonCommand.CADDetails);
        }

        // Emulate a command call in the active document
        public static async Task CallCommandAsync(string cmd)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
                doc.Editor.Command(cmd);
        }

        // Command "BTSANDWICHES" for insert sandwich or insulation block from server SolveRia software
        [CommandMethod("BTSANDWICHES", CommandFlags.Session)]
        public void Sandwich()
        {
            SandwichCommon();
            RegisterHandler();
            App.addon.OpenCatalogue(Addon.AddonCommand.Sandwiches);
        }

        private void SandwichCommon()
        {
        }

        // Register handler for downloader
        private void RegisterHandler()
        {
            // Removing before adding keeps a single GeneratorHandler subscription, so running
            // several catalogue commands does not make one ProcessAcad event generate the drawing
            // more than once.
            App.addon.ProcessAcad -= GeneratorHandler; // Unsubscribe
            App.addon.ProcessAcad += GeneratorHandler; // Subscribe
        }

        // Call generator for insert 2D CAD symbols from given data
        public static void GeneratorHandler(object sender, ExtractedFileArg e)
        {
            // Only the two cadastre cases create a progress form; Detail and Sandwich pass a null
            // progform to Generate.
            ProgressForm progform = null;
            Document doc = Application.DocumentManager.MdiActiveDocument; // open plan
            Common.Generator.IGenerator gen = null; // generator

            try
            {
                switch (e.AppToolType)
                {
                    case AppToolType.Cadastre: // Cadastre SolveRia
                        gen = new MapGenerator(e);
                        progform = new ProgressForm(LocalizationManager.GetString("GenProgress"), 100, "SolveRia Tools");
                        break;
                    case AppToolType.Vfk: // Cadastre CUZK
                        VfkParser vfk = new VfkParser();
                        // The native parser writes an SVG beside the VFK file, and a false result
                        // stops the handler before any generator runs.
                        bool resDone = vfk.CreateSvg(e);
                        if (!resDone)
                        {
                            throw new System.IO.FileNotFoundException("\n" + LocalizationManager.GetString("ErrCadastreDataNotGenerated"));
                        }
                        progform = new ProgressForm(LocalizationManager.GetString("GenProgress"), 100, "SolveRia Tools");
                        // The SVG path is derived from the download path, e.g. "data.vfk" becomes
                        // "data.svg". It is stored on the generator so the finally block can
                        // delete it.
                        gen = new MapGenerator(e) { SvgFromVfkFile = e.DownloadFile.Replace(".vfk", ".svg") };

                        break;
                    case AppToolType.Detail:
                        gen = new DetailGenerator(e);
                        break;
                    case AppToolType.Sandwich:
                        gen = new SandwichGenerator(e);
                        break;
                    default:
                        // An unhandled tool type throws here, so it is reported through the catch
                        // block and the temporary files are still removed.
                        throw new NotImplementedException();
                }

                // lock the document in a using block so that it's always freed
                using (DocumentLock docLock = doc.LockDocument())
                {
                    gen.Generate(doc, progform, transformPoint: e.TransformPoint);

                    // The generator's message is shown only when the event asks for a zoom update.
                    if (e.UpdateZoom)
                    {
                        gen.ShowMessage(doc);
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Message, stack trace and full exception text are all written, so the command
                // line shows the complete failure.
                doc.Editor.WriteMessage(LocalizationManager.GetString("ErrDuringGen") + ":\n" +
                                        ex.Message + "\nStack:" + ex.StackTrace + "\nToString:" + ex.ToString() + "\n");
            }
            finally
            {
                if (progform != null)
                {
                    progform.CloseForm();
                }

                // Cleanup runs whether generation succeeded or failed. Deletion errors are
                // swallowed so they cannot replace the outcome already reported.
                try
                {
                    if (e.DownloadFile != null && System.IO.File.Exists(e.DownloadFile))
                        System.IO.File.Delete(e.DownloadFile);
                    if (e.XmlFile != null && System.IO.File.Exists(e.XmlFile))
                        System.IO.File.Delete(e.XmlFile);
                    if (gen != null && gen is MapGenerator)
                    {
                        // For the Cadastre case SvgFromVfkFile is never set; File.Exists returns
                        // false for a null path, so nothing is deleted.
                        string svgFile = (gen as MapGenerator).SvgFromVfkFile;
                        if (System.IO.File.Exists(svgFile))
                            System.IO.File.Delete(svgFile);
                    }
                }
                catch { } // in case that the temporary file removal fails (e.g. the file is locked), just let it be
            }
        }

        [CommandMethod("BTPARCEL", CommandFlags.Modal)]
        public void CadastralInfo()
        {
            SetLocaleCulture();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            PromptEntityOptions peo = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptSelectCadastreEntity"));
            peo.AllowNone = false;
            PromptEntityResult per = ed.GetEntity(peo);

            // Cancelling or pressing Enter ends the command without doing anything.
            if (per.Status != PromptStatus.OK)
            {
                return;
            }

            // The generator is built without event data because it is only used to read the
            // entity's extension dictionary.
            MapGenerator gen = new MapGenerator(null); // we want to use the string conversion there
            // Convert.ToInt64 turns a null value into 0, which the next check treats as no parcel
            // id, so no page is opened.
            long idParcel = Convert.ToInt64(gen.GetExtensionDict(doc, "parcel", per.ObjectId, DxfCode.Int64));
            if (idParcel != 0)
            {
                // The parcel id read from the entity is inserted as the id parameter of the parcel
                // viewer query.
                System.Diagnostics.Process.Start(string.Format("http://nahlizenidokn.cuzk.cz/ZobrazObjekt.aspx?&typ=parcela&id={0}", idParcel));
            }
        }

        [CommandMethod("BTSETTINGS", CommandFlags.Session)]
        public void Setting()
        {
            App.addon.OpenCatalogue(Addon.AddonCommand.Settings);
        }
        [CommandMethod("BTSETTINGS_LOCAL", CommandFlags.Modal)]
        public void SettingLocal()
        {
            SetLocaleCulture();
            // The form is disposed after the modal dialog closes, because the using block ends
            // there.
            using (SettingForm form = new SettingForm())
                Application.ShowModalDialog(Application.MainWindow.Handle, form);
        }

        /// <summary>
        /// BTROOMTAG and BTTABROOM both use this name, so the table finds exactly the tag blocks
        /// that were inserted.
        /// </summary>
        private string roomBlockName = "BT_mistnost_popisek";

        /// <summary>
        /// Inserts a room tag for a selected room polyline
        /// </summary>
        [CommandMethod("BTROOMTAG", CommandFlags.Modal)]
        public void RoomInternal()
        {
            SetLocaleCulture();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            //select room curve
            PromptEntityOptions peo = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptRoomCurve"));
            peo.SetRejectMessage("\n" + LocalizationManager.GetString("ErrRoomCurveNotSelected"));
            // With exact match set to true, only Polyline entities are accepted; classes derived
            // from it are rejected with the message above.
            peo.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
            {
                return;
            }

            // The DWG name is appended directly, so BlocksDir must end with a directory separator.
            RoomManager rm = new RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");

            try
            {
                rm.InsertRoomTag(doc, per.ObjectId, roomBlockName);
            }
            catch (System.Exception e)
            {
                // Only the message is shown, so a failed insert leaves the command quietly without
                // a stack trace.
                ed.WriteMessage(e.Message);
            }
        }

        /// <summary>
        /// Creates a table of room tags
        /// </summary>
        [CommandMethod("BTTABROOM", CommandFlags.Modal)]
        public void RoomTableInternal()
        {
            SetLocaleCulture();

            RoomManager rm = new RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");
            rm.CreateRoomTable(roomBlockName);
        }

        private void SetLocaleCulture()
        {
            // The formatting culture is built directly from the language code, while the UI
            // culture is made specific, e.g. "cs" yields "cs-CZ" for resource lookup.
            System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(acad_bimtools.App.lang);
            System.Threading.Thread.CurrentThread.CurrentUICulture
                = CultureInfo.CreateSpecificCulture(acad_bimtools.App.lang);
        }
    }
}
