using System;

using Newtonsoft.Json.Linq;

using NordaRia.ApplicationServices;
using NordaRia.DatabaseServices;
using NordaRia.Geometry;

using acad_bimtools;
using MelroBex;
using acad_bimtools.Common.Controls;
using acad_bimtools.Common;
using System.Windows.Forms;

namespace TalriTor.Addon {
    class ProjectSettingsCS : MelroBex.ProjectSettings {

        public static ProjectSettingsCS Instance { get {
                return initializer.Value;
            } }
        private ProjectSettingsCS()
        {
            
        }
        private static readonly Lazy<ProjectSettingsCS> initializer =
         new Lazy<ProjectSettingsCS>(() => new ProjectSettingsCS());
        public static string SavingSettingsTransactionName = "TalriTor - saving settings";
        private const string KEY_NAME = "project_settings";
        public override bool GetCoordinateSystemOffset(out TPoint3D offset) {
            offset = new TPoint3D();
            return true;
        }
        public override void ReadSystemProperties(JsonCompletedCallback callback) {

            try {

            App.syncCtrl.InvokeOnUiThreadIfRequired(() => {

                    Document doc = NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                    if (null != doc)
                    {   //if no doc, the operation cannot be performed:
                        using (doc.LockDocument())
                        {   ///necessary to lock the doc manually
                            using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                            {   //start the transaction
                                using (BlockTable bt = t.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                                {   //getting the block table
                                    string val = (string)UserDataManager.Instance.ReadData(t, KEY_NAME, bt.ObjectId, DxfCode.Text);
                                    if (string.IsNullOrEmpty(val))
                                    {   //no settings, return emty Json
                                        callback.Completed(0);
                                    }
                                    else
                                    {   //return parsed Json
                                        callback.Completed(JObject.Parse(val), 0);
                                    }
                                }   //end using - if drawing is closed, this will prevent from errors
                                t.Commit(); //refresh the drawing
                            }   //end using t
                        }   //end using - unlock the doc
                    }
                    else
                    {   //no doc: the caller gets an error
                        callback.Completed(-1);
                    }

                });

            } catch (System.Exception ex) {
                callback.Completed(-1);
                MessageBox.Show(ex.Message + "\n" + ex.InnerException?.Message);
            }


            
        }

        public override void WriteSystemProperties(JObject properties, IntCompletedCallback callback) {


            try {
            App.syncCtrl.InvokeOnUiThreadIfRequired(() => {
                Document doc = NordaRia.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (null != doc)
                {   //if no doc, the operation cannot be performed:

                    using (doc.LockDocument())
                    {   ///necessary to lock the doc manually

                        using (Transaction t = doc.Database.TransactionManager.StartTransaction())
                        {   //start the transaction

                            using (BlockTable bt = t.GetObject(doc.Database.BlockTableId, OpenMode.ForRead) as BlockTable)
                            {   //getting the block table
                                UserDataManager.Instance.WriteData(t, KEY_NAME, bt.ObjectId, DxfCode.Text, properties.ToString());
                            }   //end using - if drawing is closed, this will prevent from errors

                            t.Commit(); //refresh the drawing

                        }   //end using t

                    }   //end using - unlock the doc
                    callback.Completed(0);
                }
                else
                {   //no doc: the settings are not saved, the caller gets an error
                    callback.Completed(-1);
                }
            });

            } catch (System.Exception ex) {
                callback.Completed(-1);
                MessageBox.Show(ex.Message + "\n" + ex.InnerException?.Message);
            }
        }
        
    }
}
