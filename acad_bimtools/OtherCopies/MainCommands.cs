/*
 * Registers commands that open addon catalogues for electronic signature, cadastre, details and
 * sandwiches. Each of these four first attaches GeneratorHandler to the addon's ProcessAcad event,
 * so that a file the catalogue hands back is turned into drawing content. GeneratorHandler picks a
 * generator by tool type and runs it under a document lock, with a progress form for the map
 * types. It writes any exception to the command line and deletes the temporary files in every
 * case. The remaining commands open a parcel's web page for a picked entity, show settings, and
 * insert room tags or tables; most of them first set the thread culture from App.lang.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using NordaRia.Runtime;
using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.EditorInput;
using NordaRia.Geometry;

using NordaRia.Colors;
using NordaRia.Windows;

using acad_bimtools.Cadastre;
using NordaRia.Internal;
using acad_bimtools.Detail;
using acad_bimtools.Common;
using acad_bimtools.Common.Generator;
using acad_bimtools.Room;
using acad_bimtools.Setting;
using System.ComponentModel.Design;
using acad_bimtools.Sandwich;
using System.Threading.Tasks;
using TalriTor.Common;
using MelroBex.Addon;
using MelroBex;
using System.Threading;
using System.Globalization;

namespace acad_bimtools
{
    public class MainCommands
    {
        #region ElectronicSignature
        [CommandMethod("BTELECTRONICSIGNATURE", CommandFlags.Session)]
        public void ElectronicSignature()
        {
            // register external event command handler
            RegisterHandler();
            // The handler is attached before the catalogue opens, so a file produced from the
            // catalogue reaches GeneratorHandler.
            App.addon.OpenCatalogue(AddonCommand.SigningTool);
        }
        #endregion

        #region Kandastre
        [CommandMethod("BTCADASTRE", CommandFlags.Session)]
        public void Cadastre()
        {
            // register handler
            RegisterHandler();
            App.addon.OpenCatalogue(AddonCommand.Cadastre);
        }
        #endregion

        #region Detail
        [CommandMethod("BTDETAILS", CommandFlags.Session)]
        public void CadDetail()
        {
            // register handler
            RegisterHandler();
            App.addon.OpenCatalogue(AddonCommand.CADDetails);
        }

        /// <summary>
        /// Sends cmd to the active document's editor; when no document is active nothing is sent.
        /// </summary>
        public static async Task CallCommandAsync(string cmd)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                Editor ed = doc.Editor;
                ed.Command(cmd);
            }
        }
        #endregion

        #region Sandwich
        [CommandMethod("BTSANDWICHES", CommandFlags.Session)]
        public void Sandwich()
        {
            SandwichCommon();

            // register handler
            RegisterHandler();
            App.addon.OpenCatalogue(AddonCommand.Sandwiches);
        }

        private void SandwichCommon()
        {
        }
        #endregion

        #region Handler
        private void RegisterHandler()
        {
            // Removing before adding keeps at most one subscription of the static handler, so
            // running several catalogue commands in a row still processes each extracted file
            // once.
            App.addon.ProcessAcad -= GeneratorHandler;
            App.addon.ProcessAcad += GeneratorHandler;
        }

        public static void GeneratorHandler(object sender, ExtractedFileArg e)
        {
            // Declared outside the try so that the finally block can close the form and find the
            // generated SVG path.
            ProgressForm formProgress = null;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            IGenerator generator = null;
            try
            {
                // choose subtype generator
                switch (e.AppToolType)
                {
                    case AppToolType.Cadastre:
                        generator = new MapGenerator(e);
                        // The progress form has a maximum of 100; only the two map types create
                        // one, so Detail and Sandwich generators receive null.
                        formProgress = new ProgressForm(LocalizationManager.GetString("GenProgress", '\n'), 100, "SolveRia Tools");
                        break;
                    case AppToolType.Vfk:
                        // convert SVG from Vfk
                        bool converted = new VfkParser().CreateSvg(e);
                        if (!converted)
                            throw new FileNotFoundException("\n" + LocalizationManager.GetString("ErrCadastreDataNotGenerated", '\n'));
                        formProgress = new ProgressForm(LocalizationManager.GetString("GenProgress", '\n'), 100, "SolveRia Tools");
                        // generate the map
                        MapGenerator mapGenVfk = new MapGenerator(e);
                        // The SVG is expected beside the download, e.g. "C:\t\data.vfk" gives
                        // "C:\t\data.svg"; Replace is case-sensitive and replaces every
                        // occurrence.
                        mapGenVfk.SvgFromVfkFile = e.DownloadFile.Replace(".vfk", ".svg");
                        generator = mapGenVfk;
                        break;
                    case AppToolType.Detail:
                        generator = new DetailGenerator(e);
                        break;
                    case AppToolType.Sandwich:
                        generator = new SandwichGenerator(e);
                        break;
                    default:
                        // Any other tool type ends here and is reported by the catch, with the
                        // cleanup still running.
                        throw new NotImplementedException();
                }
                // use generator for ac project
                using (doc.LockDocument())
                {
                    // Generation runs while the document is locked; the result message is shown
                    // only when UpdateZoom is set.
                    generator.Generate(doc, formProgress, e.TransformPoint);
                    if (e.UpdateZoom)
                        generator.ShowMessage(doc);
                }
            }
            catch (System.Exception ex)
            {
                // The message carries the stack trace as well as the exception text.
                doc.Editor.WriteMessage(LocalizationManager.GetString("ErrDuringGen", '\n') + ":\n" + ex.Message +"\nStack:"+ex.StackTrace+"\nToString:"+ex.ToString()+"\n");
            }
            finally
            {
                // close the form
                if (formProgress != null)
                    formProgress.CloseForm();
                // delete bimbrowser temp data
                try
                {
                    // Runs after success and failure alike; deletion errors are swallowed so
                    // cleanup never throws out of the handler.
                    if (e.DownloadFile != null && File.Exists(e.DownloadFile))
                        File.Delete(e.DownloadFile);
                    if (e.XmlFile != null && File.Exists(e.XmlFile))
                        File.Delete(e.XmlFile);
                    if (generator != null && generator as MapGenerator != null)
                    {
                        string svgFile = (generator as MapGenerator).SvgFromVfkFile;
                        // For the plain Cadastre type SvgFromVfkFile is not set here; File.Exists
                        // returns false for null, so nothing is deleted then.
                        if (File.Exists(svgFile))
                            File.Delete(svgFile);
                    }
                }
                catch { }
            }
        }
        #endregion


        #region CADASTRE_INFO
        [CommandMethod("BTPARCEL", CommandFlags.Modal)]
        public void CadastralInfo()
        {
            // set locale
            SetLocaleCulture();

            // get current doc and editor
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Editor ed = doc.Editor;

            // get entity
            PromptEntityOptions opt = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptSelectCadastreEntity", '\n'));
            opt.AllowNone = false;
            // AllowNone is false, so an empty response does not count as OK and the command ends.
            PromptEntityResult res = ed.GetEntity(opt);
            if (res.Status != PromptStatus.OK)
                return;

            // get value from dictionary
            MapGenerator mg = new MapGenerator(null);
            // MapGenerator is built with a null argument just to read the "parcel" Int64 value
            // stored with the entity; Convert.ToInt64 turns a null result into 0.
            long id = Convert.ToInt64(mg.GetExtensionDict(doc, "parcel", res.ObjectId, DxfCode.Int64));
            // A zero id means the entity carries no parcel, so no page is opened; otherwise the id
            // goes into the query string and Process.Start opens the page in the default handler.
            if (id != 0)
                System.Diagnostics.Process.Start(string.Format("http://nahlizenidokn.cuzk.cz/ZobrazObjekt.aspx?&typ=parcela&id={0}", id));
        }
        #endregion

        #region SETTING
        //setting pro otevreni katalogu ..
        [CommandMethod("BTSETTINGS", CommandFlags.Session)]
        public void Setting()
        {
            // Unlike the catalogue commands above, this one does not attach GeneratorHandler.
            App.addon.OpenCatalogue(AddonCommand.Settings);
        }

        //lokalni form
        [CommandMethod("BTSETTINGS_LOCAL", CommandFlags.Modal)]
        public void SettingLocal()
        {
            // set locale
            SetLocaleCulture();

            // The form is shown modally over the main window and disposed once it closes.
            using (SettingForm form = new SettingForm())
                Application.ShowModalDialog(Application.MainWindow.Handle, form);
        }
        #endregion

        #region ROOM_INTERNAL
        /// <summary>
        /// Shared by RoomInternal and RoomTableInternal, so the table is built from the same tag
        /// block that is inserted.
        /// </summary>
        private string roomBlockName = "BT_mistnost_popisek";

        public void RoomInternal()
        {
            // set locale
            SetLocaleCulture();

            // get doc, editor and settings
            Document doc = Application.DocumentManager.MdiActiveDocument;
            PromptEntityOptions opts = new PromptEntityOptions("\n" + LocalizationManager.GetString("PromptRoomCurve", '\n'));
            opts.SetRejectMessage("\n" + LocalizationManager.GetString("ErrRoomCurveNotSelected", '\n'));
            // The true argument makes the match exact, so only Polyline itself is accepted and any
            // other pick shows the reject message.
            opts.AddAllowedClass(typeof(Polyline), true);
            PromptEntityResult per = doc.Editor.GetEntity(opts);
            if (per.Status != PromptStatus.OK)
                return;

            // create manager of room
            RoomManager rm = new RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");
            try
            {
                rm.InsertRoomTag(doc, per.ObjectId, roomBlockName);
            }
            catch (System.Exception ex)
            {
                // Insertion errors are printed to the command line, not rethrown.
                doc.Editor.WriteMessage(ex.Message);
            }
     
        }
        #endregion

        #region ROOM_TABLE
        public void RoomTableInternal()
        {
            // set locale
            SetLocaleCulture();

            RoomManager rm = new RoomManager(Settings.Instance.BlocksDir + "popiska_mistnosti.dwg");
            rm.CreateRoomTable(roomBlockName);
        }
        #endregion

        /// <summary>
        /// LocalizationManager.GetString depends on the thread cultures set here. The UI culture is
        /// the specific culture for App.lang, e.g. "cs" becomes "cs-CZ".
        /// </summary>
        private void SetLocaleCulture()
        {
            // set main locale +  LocalizationManager.GetString cannot work without this
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo(App.lang);
            System.Threading.Thread.CurrentThread.CurrentUICulture = CultureInfo.CreateSpecificCulture(App.lang);
        }

    }
}
