/*
 * Writes audit records for a patient or for one questionnaire answer, either as rows in an Excel
 * workbook kept on an SMB share or as a JSON-style object for an API. The two spreadsheet exports
 * follow the same path. They load the records from the SQLite repository, add a date folder to the
 * share name, and open the share and file handle. They then pick or create a named worksheet,
 * write a header row only when the sheet is new, and fill one row through the shared Worksheet and
 * Workbook members. Finally they save, close and write a backup. The two API methods build the
 * same column layout as lists of column names and sparse cell entries instead of touching a
 * workbook.
 */
using CYVOVAN.Core.Models.Mobile;
using Torretec.Common.FormBuilder.Models;
using Torretec.Interfaces;
using Plugin.Media.Abstractions;
using SMBLibrary;
using SMBLibrary.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading.Tasks;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;

namespace DorveLor.Core.Controls.Models.Custom
{
    /// <summary>
    /// Spreadsheet audit exporter built on TBExcel; it reuses the base members Worksheet, Workbook,
    /// SMB2Client and FormatProvider and the base file and share helpers.
    /// </summary>
    public class TBExcelAudit : TBExcel
    {
        
        #region Default Properties
        /// <summary>
        /// Overrides the base file name with "audit".
        /// </summary>
        public override string ExcelfileName { get; set; } = "audit";
        #endregion

        #region Constructor
        /// <summary>
        /// Pass initV1 = false to skip creating the SMB client and xlsx format provider; the share
        /// settings and identifiers below are still loaded either way.
        /// </summary>
        public TBExcelAudit(bool initV1 = true)
        {
            if (initV1)
            {
                SMB2Client = new SMB2Client();
                FormatProvider = new XlsxFormatProvider();

                // Set to false, so the base class is told not to clear the file daily.
                ClearfileDaily = false;
            }
            // Each setting is read from the device Preferences, and the property's current value
            // is used as the default when no preference is stored.
            IPAddress = Xamarin.Essentials.Preferences.Get("Samba_IPAddress", IPAddress);
            ShareName = Xamarin.Essentials.Preferences.Get("Samba_AuditShareName", AuditShareName);
            AnonymousLogin = Xamarin.Essentials.Preferences.Get("Samba_AnonymousLogin", AnonymousLogin);
            DomainName = Xamarin.Essentials.Preferences.Get("Samba_DomainName", DomainName);
            Username = Xamarin.Essentials.Preferences.Get("Samba_Username", Username);
            // The password is read from SecureStorage first, blocking on the async call with
            // .Result; only when that returns null does it fall back to the plain Preferences
            // entry and then the current value.
            Password = Xamarin.Essentials.SecureStorage.GetAsync("Samba_Password").Result ?? Xamarin.Essentials.Preferences.Get("Samba_Password", Password);

            ExcelIdentifier = "Audit Excel";
            ErrorIdentifier = 885;
            // The selected-user provider is resolved from the FreshMvvm IoC container, so it must
            // already be registered before this constructor runs.
            SelectedUser = FreshMvvm.FreshIOC.Container.Resolve<DorveLor.Providers.Interfaces.ISelectedUser>();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Starts from a brand-new empty workbook, so any sheets held before are dropped, and then
        /// applies the base header style setup.
        /// </summary>
        public override void CreateExcelFileTemplate()
        {
            Workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();

            AddHeaderStyle();

        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Overrides the base member with an empty body, so calling it on this class does nothing.
        /// </summary>
        public override void FileCount()
        {
        }

        /// <summary>
        /// Writes or updates one patient's row on the "Patient Details" sheet. Columns 0 to 2 hold
        /// the id, datestamp and user name, and control k goes in column k + 3. The workbook is
        /// saved, the handle closed and a backup written only after every cell is filled.
        /// </summary>
        public async Task<bool> ExportPatientData(IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, Guid? patientId, Repository.Models.DBUser user)
        {
            try
            {
                // Only a patient id is passed, so Item2 (the consultation) stays null and Item1 is
                // the patient.
                var patientAndConsultation = await LoadPatientAndConsultation(_repoProvider, patientId);
                if (patientAndConsultation == null)
                    return true;

                // Files are grouped into a per-day subfolder named from the patient's Datestamp in
                // ddMMyyyy form: two digits for the day, two for the month and four for the year.
                ShareName = ShareName + "\\" + patientAndConsultation.Item1.Datestamp.ToString("ddMMyyyy");

                // The share and file handle are opened before the inner try, so its catch can
                // close the handle if building the sheet fails.
                SMB2FileStore fileStore = LoadShare();
                object fileHandle = GetFileHandle(fileStore);


                try
                {
                    // Collects excluded objects with a ParentName and the ids of every
                    // Organisation, which Patient.GetControls uses to decide which patient fields
                    // become columns.
                    var excludedObjects = (List<ExcludedObjectModel>)await _repoProvider.Database.GetAllWithChildrenAsync<ExcludedObjectModel>(o => o.ParentName != null, true);
                    var orgIds = (await _repoProvider.Database.Table<Organisation>().ToListAsync()).Select(o => o.Id).ToList();

                    var controls = await Patient.GetControls(_repoProvider, excludedObjects, user, orgIds, true);


                    int curCol = 0;
               
                    // LoadWorksheet sets the shared Worksheet member and returns true only when
                    // the sheet did not yet exist, which decides whether a header row is needed.
                    var created = LoadWorksheet("Patient Details", controls);

                    // Awaited before the control loop, so whatever it fills on the patient is
                    // already there when the reflection below reads its properties.
                    await patientAndConsultation.Item1.LoadExtraFormValues(_repoProvider);

                    if (created)
                    {
                        // Doubles the current height of the header row.
                        Worksheet.Rows[0].SetHeight(new Telerik.Windows.Documents.Spreadsheet.Model.RowHeight(Worksheet.Rows[0].GetHeight().Value.Value * 2, true));

                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("PatientId");
                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("Datestamp");
                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("Captured By");

                        // Headers follow the order of controls, and the data loop below walks the
                        // same list in the same order, which keeps each value under its header.
                        foreach (var control in controls)
                        {
                            Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                            Worksheet.Cells[0, curCol++].SetValueAsText(control.Text);
                        }
                    }

				    // Column is reset to 0 for the data row, and row 1 is used for a new sheet,
				    // directly under the header.
				    curCol = 0;

					int curRow = 1;

                    // On an existing sheet the target row comes from RecordExists, given the
                    // patient id and the base GetFirstAvailRow result.
                    if (!created)
                        curRow = this.RecordExists(patientAndConsultation.Item1.Id.ToString(), GetFirstAvailRow());


				    Worksheet.Cells[curRow, curCol++].SetValueAsText(patientAndConsultation.Item1.Id.ToString());
                
                    Worksheet.Cells[curRow, curCol++].SetValueAsText(patientAndConsultation.Item1.Datestamp.ToString());
                    Worksheet.Cells[curRow, curCol++].SetValueAsText(user.Username);

                    // Each control writes at most one cell. Its failures are caught per control so
                    // one bad binding does not stop the export.
                    foreach (var control in controls)
                    {
                        try
                        {
                            if (control.PropertyName != null)
                            {
                                object target = patientAndConsultation.Item1;
                                // Turns a binding path into property names. For example,
                                // "CurrentItem.Address.City" becomes ["Address", "City"]: the loop
                                // steps into Address on the patient, and City is read from that
                                // object.
                                var bits = control.PropertyName.Replace("CurrentItem.", "").Split('.');

                                // Walks every segment except the last, replacing target with each
                                // nested object in turn.
                                for (int i = 0; i < bits.Length - 1; i++)
                                {
                                    var propertyToGet = target.GetType().GetProperty(bits[i]);

                                    if (propertyToGet == null)
                                    {
                                        Console.WriteLine("Could not find bindable property: " + control.PropertyName);
                                    }
                                    target = propertyToGet.GetValue(target, null);

                                    if (target == null)
                                    {
                                        Console.WriteLine("Target property is null:" + propertyToGet.Name + " " + control.PropertyName);
                                    }
                                }

                                // The last segment names the property whose value goes in the
                                // cell.
                                var propertyToSet = target.GetType().GetProperty(bits.Last());

                                if (propertyToSet == null)
                                {
                                    Console.WriteLine("Could not find bindable property: " + control.PropertyName);
                                }
                                else
                                {
                                    object value = propertyToSet.GetValue(target);
                                    if (value != null)
                                    {
                                        // The raw property value is turned into display text by
                                        // QuestionnaireGroupAnswer.GetFriendlyValue for this
                                        // control, and null values leave the cell empty.
                                        var capturedValue = await QuestionnaireGroupAnswer.GetFriendlyValue(value, control);

                                        if (capturedValue != null)
                                            Worksheet.Cells[curRow, curCol].SetValueAsText(capturedValue.ToString());



                                    }
                                }
                            }
                        }
                        catch (Exception controlEx)
                        {
                        }
                        finally
                        {
                            // Runs in finally so the column moves on even when the control has no
                            // binding, no value or throws; otherwise later values would shift
                            // under the wrong headers.
                            curCol++;
                        }
                    }



                 
                    //style headers
                    var columnSelection = Worksheet.Columns[0, curCol];
                    // Auto-fits the width of every column from 0 through curCol.
                    columnSelection.AutoFitWidth();

                }
                catch (Exception e)
                {
                    // Closes the open handle before rethrowing, so a failure while building the
                    // sheet does not leave the file handle open.
                    fileStore.CloseFile(fileHandle);

                    throw e;
                }

                ///the real file should be complete, save it and then create a duplicate for backup, keep the original closed in the meantime
                var data = ExportWorkbook();
                // The workbook bytes are written through the handle, which is then closed, before
                // the backup copy is made.
                SaveFile(fileStore, fileHandle, data);
                NTStatus closestatus = fileStore.CloseFile(fileHandle);

                // The backup is written only when the exported workbook has content.
                if (data.Length > 0)
                    SaveBackupFile(fileStore, data);

            }
            catch (Exception ex)
            {
                throw ex;

            }
            return true;
        }

        /// <summary>
        /// Writes or updates one questionnaire answer's row on a sheet named after its
        /// questionnaire group. Columns 0 to 3 hold the consultation id, patient id, answer
        /// datestamp and user name, and control k goes in column k + 4. Signature pictures are also
        /// copied to a Documents folder on the share and linked from their cell.
        /// </summary>
        public async Task<bool> ExportQuestionnaire(IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, Guid questionnaireGroupAnswerId, Repository.Models.DBUser user)
        {
            try
            {
                // The answer is loaded with its children, so its list of item answers is available
                // for the per-control lookup below.
                var questionnaireGroupAnswer = await _repoProvider.Database.GetWithChildrenAsync<QuestionnaireGroupAnswer>(questionnaireGroupAnswerId);

                // The consultation id is passed, so LoadPatientAndConsultation finds the
                // consultation first and then loads its patient.
                var patientAndConsultation = await LoadPatientAndConsultation(_repoProvider, null, questionnaireGroupAnswer.ConsultationId);

                if (patientAndConsultation == null)
                    return true;

                // Here the date folder comes from the consultation's Datestamp (Item2), not the
                // patient's.
                ShareName = ShareName + "\\" + patientAndConsultation.Item2.Datestamp.ToString("ddMMyyyy");

                SMB2FileStore fileStore = LoadShare();
                object fileHandle = GetFileHandle(fileStore);


                try
                {
                    var questionnaireGroup = await _repoProvider.Database.GetWithChildrenAsync<QuestionnaireGroup>(questionnaireGroupAnswer.QuestionnaireGroupId);
                    // Controls are built for the current user, project and permissions held on
                    // App, with an empty list as the third argument.
                    var controls = await questionnaireGroup.GetControls(_repoProvider, user.Id, new List<TorretecControl>(), App.SelectedProjectId, null, null,App.UserPermissionWithRights);

                    int curCol = 0;

                    // The questionnaire group name is the sheet name, truncated to 31 characters
                    // inside LoadWorksheet.
                    var created = LoadWorksheet(questionnaireGroup.Name, controls);

                    // The header row is written only for a new sheet, using the same four fixed
                    // titles and then one title per control.
                    if (created)
                    {
                        Worksheet.Rows[0].SetHeight(new Telerik.Windows.Documents.Spreadsheet.Model.RowHeight(Worksheet.Rows[0].GetHeight().Value.Value * 2, true));


                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("ConsultationId");

                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("PatientId");
                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("Datestamp");
                        Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                        Worksheet.Cells[0, curCol++].SetValueAsText("Captured By");
                 
                        foreach (var control in controls)
                        {
                            Worksheet.Cells[0, curCol].SetStyleName("CustomHeaderStyle");
                            Worksheet.Cells[0, curCol++].SetValueAsText(control.Text);
                        }
                    }

                    curCol = 0;

                    int curRow = 1;

                    if (!created)
                        curRow = this.RecordExists(questionnaireGroupAnswer.ConsultationId.ToString(), GetFirstAvailRow());

                    Worksheet.Cells[curRow, curCol++].SetValueAsText(questionnaireGroupAnswer.ConsultationId.ToString());

                    Worksheet.Cells[curRow, curCol++].SetValueAsText(patientAndConsultation.Item2.PatientId.ToString());
                    Worksheet.Cells[curRow, curCol++].SetValueAsText(questionnaireGroupAnswer.Datestamp.ToString());
                    Worksheet.Cells[curRow, curCol++].SetValueAsText(user.Username);

                    foreach (var control in controls)
                    {
                        try
                        {
                            // Matches the stored answer to this control by ControlId, and takes
                            // the first when there are several; controls with no answer leave
                            // their cell empty.
                            var answer = questionnaireGroupAnswer.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == control.ControlId);
                            if (answer != null)
                            {
                                string capturedValue = null;

                                // Non-picture answers are read with GetValue for the control's
                                // value type and then formatted by GetFriendlyValue.
                                if (control.ValueType != TorretecValueType.Picture)
                                {
                                    capturedValue = await QuestionnaireGroupAnswer.GetFriendlyValue(QuestionnaireGroupAnswer.GetValue(answer, control.ValueType), control);
                                }
                                else
                                {

                                    // Picture answers are stored as DigitalCabinet records. First
                                    // every cabinet that refers either to this answer or to its
                                    // consultation is found.
                                    var allDocsReferenceId = questionnaireGroupAnswer.Id;
                                    var allDocsReferenceTable = "QuestionnaireGroupAnswers";
                                    //load DigitalCabinets for this item
                                    var allDocs = await _repoProvider.Database.Table<DigitalCabinet>()
                                    .Where(o => (o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable) || (o.ReferenceId == questionnaireGroupAnswer.ConsultationId && o.ReferenceTableName == "Consultation")).ToListAsync();
                                    var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList();


                                    // The pictures for this control are the children of those
                                    // cabinets that point back at this control's id through the
                                    // "QuestionnaireItemPropertyItem" table name.
                                    var pictures = await _repoProvider.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == control.ControlId && o.ReferenceTableName == "QuestionnaireItemPropertyItem");
                                    if (pictures.Count > 0)
                                    {
                                        // Only signature pads produce a value; other picture
                                        // controls leave capturedValue null, so their cell stays
                                        // empty.
                                        if (control.ControlType == TorretecControlType.SignaturePad)
                                        {
                                            var picture = pictures.FirstOrDefault();
                                            // Only the first matching picture is used; the cell
                                            // text shows when it was signed, for example "Signed
                                            // on 05 Mar 2024 14:30".
                                            capturedValue = "Signed on " + picture.DateStamp.ToString("dd MMM yyyy HH:mm");



                                            byte[] fileData = null;
                                            // Reads the whole signature file from local storage
                                            // into memory; when the file is not found, fileData
                                            // stays null and no link or copy is made.
                                            var fileBlob = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(picture.DigitalCabinetDocument.FilePath);

                                            if (fileBlob != null)
                                                using (var stream = await fileBlob.OpenAsync(PCLStorage.FileAccess.Read))
                                                {
                                                    using (var ms = new System.IO.MemoryStream())
                                                    {
                                                        stream.CopyTo(ms);
                                                        fileData = ms.ToArray();

                                                    }
                                                }

                                            if (fileData != null)
                                            {
                                                // The hyperlink is a relative "Documents\" path plus
                                                // the file name, so it resolves against the
                                                // Documents folder that CreateFile writes into next
                                                // to the workbook.
                                                var website = Telerik.Windows.Documents.Spreadsheet.Model.HyperlinkInfo.CreateHyperlink("Documents\\" + Path.GetFileName(picture.DigitalCabinetDocument.FilePath), "Documents\\" + Path.GetFileName(picture.DigitalCabinetDocument.FilePath));
                                                var a1Index = new Telerik.Windows.Documents.Spreadsheet.Model.CellIndex(curRow, curCol);
                                                Worksheet.Hyperlinks.Add(a1Index, website);

                                                // Copies the signature bytes to the share's
                                                // Documents folder under the original file name.
                                                CreateFile(fileData, Path.GetFileName(picture.DigitalCabinetDocument.FilePath), ShareLocation + "\\Documents\\");
                                            }

                                            fileData = null;

                                        }
                                    }

                                }

                                // The text is written to the same cell that received the
                                // hyperlink, if one was added.
                                if (capturedValue != null)
                                    Worksheet.Cells[curRow, curCol].SetValueAsText(capturedValue.ToString());

                                capturedValue = null;
                            }
                        }
                        catch (Exception controlEx)
                        {
                        }
                        finally
                        {
                            // Always moves to the next column, keeping data aligned with headers
                            // whatever happened for this control.
                            curCol++;
                        }
                    }

                    //style headers
                    var columnSelection = Worksheet.Columns[0, curCol];

                    // Goes through every header cell up to curCol, inclusive, and turns on
                    // wrapping for headers longer than 200 characters, before the widths are
                    // auto-fitted.
                    for (var x = 0; x <= curCol; x++)
                    {
                        var headerVal = Worksheet.Cells[0, x].GetValue().Value.RawValue;
                        if (headerVal != null && headerVal.Length > 200)
                        {
                            Worksheet.Cells[0, x].SetIsWrapped(true);
                        }
                    }

                    // Auto-fits the width of columns 0 through curCol.
                    columnSelection.AutoFitWidth();

               

                    
                }
                catch (Exception e)
                {
                   // Closes the open handle before rethrowing when building the sheet fails.
                   fileStore.CloseFile(fileHandle);

                    throw e;
                }

                ///the real file should be complete, save it and then create a duplicate for backup, keep the original closed in the meantime
                var data = ExportWorkbook();
                // Saves the workbook through the open handle, then closes it; the backup is
                // written only afterwards and only when there is data.
                SaveFile(fileStore, fileHandle, data);

                NTStatus closestatus = fileStore.CloseFile(fileHandle);

                if (data.Length > 0)
                    SaveBackupFile(fileStore, data);

            }
            catch (Exception ex)
            {
                throw ex;

            }
            return true;
        }

        /// <summary>
        /// Builds the "Patient Details" row as data instead of a spreadsheet, returning null when
        /// LoadPatientAndConsultation returns null.
        /// </summary>
        public async Task<DorveLor.Bootstrap.JsonModality> GetLocalPatientApiData(IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, Guid? patientId, Repository.Models.DBUser user)
        {
            // DeviceId and UserId come from the given user, and Type is always "Audit".
            var jsonData = new DorveLor.Bootstrap.JsonModality { DeviceId = user.DeviceId, UserId = user.Id, Type = "Audit", Worksheets = new List<DorveLor.Bootstrap.JsonWorksheet>() };
                    
            try
            {
                var patientAndConsultation = await LoadPatientAndConsultation(_repoProvider, patientId);
                if (patientAndConsultation == null)
                    return null;

                // Folder carries the same ddMMyyyy day folder the spreadsheet export adds to the
                // share name.
                jsonData.Folder = patientAndConsultation.Item1.Datestamp.ToString("ddMMyyyy");


                // Control selection uses the same excluded objects and organisation ids as
                // ExportPatientData, so the columns match the spreadsheet.
                var excludedObjects = (List<ExcludedObjectModel>)await _repoProvider.Database.GetAllWithChildrenAsync<ExcludedObjectModel>(o => o.ParentName != null, true);
                var orgIds = (await _repoProvider.Database.Table<Organisation>().ToListAsync()).Select(o => o.Id).ToList();

                var controls = await Patient.GetControls(_repoProvider, excludedObjects, user, orgIds, true);

                int curCol = 0;
                    
                
                await patientAndConsultation.Item1.LoadExtraFormValues(_repoProvider);

                // The JSON sheet always lists every column name, because here there is no existing
                // sheet to reuse.
                var jsonWorksheet = new DorveLor.Bootstrap.JsonWorksheet { Name = "Patient Details", Columns = new List<string>(), Data = new List<DorveLor.Bootstrap.JsonWorksheetData>() };
                jsonData.Worksheets.Add(jsonWorksheet);

                jsonWorksheet.Columns.Add("PatientId");
                jsonWorksheet.Columns.Add("Datestamp");
                jsonWorksheet.Columns.Add("Captured By");

                foreach (var control in controls)
                    jsonWorksheet.Columns.Add(control.Text);

                curCol = 0;

                int curRow = 1;

                // Cells are sparse: each entry carries its own ColNumber, and controls without a
                // value add no entry, so consumers must place values by ColNumber, not by list
                // position.
                jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = patientAndConsultation.Item1.Id.ToString() });
                jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = patientAndConsultation.Item1.Datestamp.ToString() });
                jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = user.Username });
                    

                foreach (var control in controls)
                {
                    try
                    {
                        if (control.PropertyName != null)
                        {
                            object target = patientAndConsultation.Item1;
                            // Same binding path walk as ExportPatientData: "CurrentItem." is
                            // removed and the path is split on dots.
                            var bits = control.PropertyName.Replace("CurrentItem.", "").Split('.');

                            for (int i = 0; i < bits.Length - 1; i++)
                            {
                                var propertyToGet = target.GetType().GetProperty(bits[i]);

                                if (propertyToGet == null)
                                {
                                    Console.WriteLine("Could not find bindable property: " + control.PropertyName);
                                }
                                target = propertyToGet.GetValue(target, null);

                                if (target == null)
                                {
                                    Console.WriteLine("Target property is null:" + propertyToGet.Name + " " + control.PropertyName);
                                }
                            }

                            var propertyToSet = target.GetType().GetProperty(bits.Last());

                            if (propertyToSet == null)
                            {
                                Console.WriteLine("Could not find bindable property: " + control.PropertyName);
                            }
                            // The property is read here even after the not-found message, so a
                            // failure in this step is caught by the per-control catch and the
                            // control gets no entry.
                            object value = propertyToSet.GetValue(target);
                            if (value != null)
                            {
                                var capturedValue = await QuestionnaireGroupAnswer.GetFriendlyValue(value, control);

                                // Only non-null friendly values produce an entry, tagged with the
                                // current column.
                                if (capturedValue != null)
                                    jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol, Value = capturedValue.ToString() });

                            }
                        }
                    }
                    catch (Exception controlEx)
                    {
                    }
                    finally
                    {
                        // Moves to the next column in finally, so later entries keep the column
                        // numbers of their headers.
                        curCol++;
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;

            }
            return jsonData;
        }

        /// <summary>
        /// Builds one questionnaire answer as data, with the same columns as ExportQuestionnaire.
        /// Signature images are attached as bytes instead of being written to the share.
        /// </summary>
        public async Task<DorveLor.Bootstrap.JsonModality> GetLocalQuestionnaireApiData(IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, Guid questionnaireGroupAnswerId, Repository.Models.DBUser user)
        {
            var jsonData = new DorveLor.Bootstrap.JsonModality { DeviceId = user.DeviceId, UserId = user.Id, Type = "Audit", Worksheets = new List<DorveLor.Bootstrap.JsonWorksheet>() };
            
            try
            {
                var questionnaireGroupAnswer = await _repoProvider.Database.GetWithChildrenAsync<QuestionnaireGroupAnswer>(questionnaireGroupAnswerId);

                var patientAndConsultation = await LoadPatientAndConsultation(_repoProvider, null, questionnaireGroupAnswer.ConsultationId);

                if (patientAndConsultation == null)
                    return null;

                jsonData.Folder = patientAndConsultation.Item2.Datestamp.ToString("ddMMyyyy");



                var questionnaireGroup = await _repoProvider.Database.GetWithChildrenAsync<QuestionnaireGroup>(questionnaireGroupAnswer.QuestionnaireGroupId);
                // Controls are fetched with the same arguments as ExportQuestionnaire, so the
                // column order matches the spreadsheet.
                var controls = await questionnaireGroup.GetControls(_repoProvider, user.Id, new List<TorretecControl>(), App.SelectedProjectId, null, null, App.UserPermissionWithRights);

                int curCol = 0;


                // The name is truncated to 31 characters, the same as LoadWorksheet does, which
                // keeps it within Excel's worksheet name limit.
                var jsonWorksheet = new DorveLor.Bootstrap.JsonWorksheet { Name = questionnaireGroup.Name.Length > 31 ? questionnaireGroup.Name.Substring(0, 31) : questionnaireGroup.Name, Columns = new List<string>(), Data = new List<DorveLor.Bootstrap.JsonWorksheetData>() };
                jsonData.Worksheets.Add(jsonWorksheet);


                // The four fixed columns come before the control columns, so control k has
                // ColNumber k + 4.
                jsonWorksheet.Columns.Add("ConsultationId");
                jsonWorksheet.Columns.Add("PatientId");
                jsonWorksheet.Columns.Add("Datestamp");
                jsonWorksheet.Columns.Add("Captured By");

                foreach (var control in controls)
                    jsonWorksheet.Columns.Add(control.Text);

                curCol = 0;

                int curRow = 1;
    
                    // Fixed values take ColNumber 0 to 3 in header order.
                    jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = questionnaireGroupAnswer.ConsultationId.ToString() });

                    jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = patientAndConsultation.Item2.PatientId.ToString() });
                    jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = questionnaireGroupAnswer.Datestamp.ToString() });
                    jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol++, Value = user.Username });

                foreach (var control in controls)
                {
                    try
                    {
                        // Matches the answer by ControlId; controls without an answer add no
                        // entry.
                        var answer = questionnaireGroupAnswer.QuestionnaireItemPropertyItemAnswers.FirstOrDefault(o => o.QuestionnaireItemPropertyItemId == control.ControlId);
                        if (answer != null)
                        {
                            DorveLor.Bootstrap.JsonImageData imageData = null;
                            string capturedValue = null;

                            // Non-picture values go through GetValue and GetFriendlyValue, the
                            // same as in the spreadsheet export.
                            if (control.ValueType != TorretecValueType.Picture)
                            {
                                capturedValue = await QuestionnaireGroupAnswer.GetFriendlyValue(QuestionnaireGroupAnswer.GetValue(answer, control.ValueType), control);
                            }
                            else
                            {

                                // Finds cabinets that refer to this answer or to its consultation,
                                // then the child pictures that point at this control, the same
                                // lookup as ExportQuestionnaire.
                                var allDocsReferenceId = questionnaireGroupAnswer.Id;
                                var allDocsReferenceTable = "QuestionnaireGroupAnswers";
                                //load DigitalCabinets for this item
                                var allDocs = await _repoProvider.Database.Table<DigitalCabinet>()
                                .Where(o => (o.ReferenceId == allDocsReferenceId && o.ReferenceTableName == allDocsReferenceTable) || (o.ReferenceId == questionnaireGroupAnswer.ConsultationId && o.ReferenceTableName == "Consultation")).ToListAsync();
                                var allDocIds = allDocs.Select(o => (Guid?)o.Id).ToList();


                                var pictures = await _repoProvider.Database.GetAllWithChildrenAsync<DigitalCabinet>(o => allDocIds.Contains(o.ParentDigitalCabinetId) && o.ReferenceId == control.ControlId && o.ReferenceTableName == "QuestionnaireItemPropertyItem");
                                if (pictures.Count > 0)
                                {
                                    // Only signature pads produce a value; the first matching
                                    // picture supplies the signing time and, when its file is
                                    // found, the image bytes.
                                    if (control.ControlType == TorretecControlType.SignaturePad)
                                    {
                                        var picture = pictures.FirstOrDefault();
                                        capturedValue = "Signed on " + picture.DateStamp.ToString("dd MMM yyyy HH:mm");

                                        byte[] fileData = null;
                                        var fileBlob = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(picture.DigitalCabinetDocument.FilePath);

                                        if (fileBlob != null)
                                            using (var stream = await fileBlob.OpenAsync(PCLStorage.FileAccess.Read))
                                            {
                                                using (var ms = new System.IO.MemoryStream())
                                                {
                                                    stream.CopyTo(ms);
                                                    fileData = ms.ToArray();

                                                }
                                            }

                                        // The image is attached only when its file was read;
                                        // otherwise the entry carries just the "Signed on" text.
                                        if (fileData != null)
                                            imageData = new DorveLor.Bootstrap.JsonImageData { Filename = Path.GetFileName(picture.DigitalCabinetDocument.FilePath), Data = fileData };


                                        fileData = null;

                                    }
                                }

                            }

                            // With an image, the value is file name, pipe, text: for "sig.png" it
                            // reads "sig.png|Signed on 05 Mar 2024 14:30". Without one, it is the
                            // text alone.
                            if (capturedValue != null)
                                jsonWorksheet.Data.Add(new DorveLor.Bootstrap.JsonWorksheetData { ColNumber = curCol, Value = (imageData?.Filename + (imageData != null ? "|" : "")) +  capturedValue, ImageData = imageData });

                            imageData = null;
                            capturedValue = null;
                        }
                    }
                    catch (Exception controlEx)
                    {
                    }
                    finally
                    {
                        // Always moves to the next column, keeping the column numbers aligned with
                        // the headers.
                        curCol++;
                    }
                }


                

               


            }
            catch (Exception ex)
            {
                throw ex;

            }
            return jsonData;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Loads the patient, and optionally the consultation. A consultation id takes precedence
        /// and replaces any given patient id with the consultation's PatientId. It throws when an
        /// id is given but its record is missing, and with both ids null both tuple items are null.
        /// </summary>
        private async Task<Tuple<Patient, Consultation>> LoadPatientAndConsultation(IRepoService<SQLite.SQLiteAsyncConnection> _repoProvider, Guid? patientId, Guid? consultationId = null)
        {
            Patient patient = null;
            Consultation consultation = null;

            if (consultationId != null)
            {
                consultation = await _repoProvider.Database.Table<Consultation>().Where(z => z.Id == consultationId).FirstOrDefaultAsync();
                if (consultation == null)
                    throw new Exception("Consultation not found");

                // The patient is taken from the consultation, so the two records always belong
                // together.
                patientId = consultation.PatientId;
            }


            if (patientId != null)
            {
                // Loaded non-recursively: only the patient's direct children are fetched, not
                // their children in turn.
                patient = await _repoProvider.Database.GetWithChildrenAsync<Patient>(patientId, recursive: false);
                if (patient == null)
                    throw new Exception("Patient not found");
            }

            return new Tuple<Patient, Consultation>(patient, consultation);
        }

        /// <summary>
        /// Points the shared Worksheet member at the sheet named by v and returns whether it had to
        /// be created.
        /// </summary>
        private bool LoadWorksheet(string v, List<TorretecControl> controls)
        {
            // Names longer than 31 characters are cut to their first 31, so two long names sharing
            // those characters end up on the same sheet.
            var sheetName = v.Length > 31 ? v.Substring(0, 31) : v;

            //each clinic has a single worksheet
            if (Workbook.Worksheets.Contains(sheetName))
            {
                Worksheet = Workbook.Worksheets.GetByName(sheetName);
                return false;
            }
            else
            {
                // A new sheet is added to the current workbook and named; it starts empty, so
                // callers write the header row when this returns true.
                Worksheet = Workbook.Worksheets.Add();
                Worksheet.Name = sheetName;

                return true;

            }


        }
        #endregion
    }
}
