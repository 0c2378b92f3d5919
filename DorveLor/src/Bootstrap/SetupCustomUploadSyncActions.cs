/*
 * Registers the upload handlers that the sync data provider uses to turn queued sync actions into
 * outgoing calls, with one handler for each custom sync type key. Run resolves the sync provider,
 * the web API comms, the credentials and the SQLite repository once from the FreshIOC container,
 * and every handler lambda closes over them. Nothing is uploaded while Run executes. A handler
 * reads the action's AffectedId, ExtraData and action type and loads the matching local rows. It
 * then sends them to the server API, to a local HTTP endpoint on port 43561, or to a spreadsheet
 * on a share, and reports the outcome through SyncActionWithData.Success. Several handlers first
 * push pending actions for the same record through SyncData, or queue follow-up actions, so the
 * order in which records reach the server depends on these nested sync calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using CYVOVAN.Core.Models.Mobile;
using DorveLor.Bootstrap.Constants;
using DorveLor.Core.Controls.Models.Custom;
using Torretec.Common.Sync;
using Torretec.Interfaces;
using Torretec.Interfaces.Strategy;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Repository.Models;
using Repository.Models.ViewModels;
using SQLite;
using Xamarin.Essentials;
using QuestionnaireGroup = CYVOVAN.Core.Models.Mobile.QuestionnaireGroup;
using QuestionnaireGroupAnswer = CYVOVAN.Core.Models.Mobile.QuestionnaireGroupAnswer;

namespace DorveLor.Bootstrap
{
    /// <summary>
    /// The strategy's work is all in Run, which fills the sync provider's set of custom upload
    /// visitors; each visitor is an async lambda keyed by a sync type string and returning
    /// SyncActionWithData.
    /// </summary>
    public class SetupCustomUploadSyncActions : IStrategy
    {
        public object Parameter { get; set; }
        public object Result { get; private set; }
        /// <summary>
        /// Run only registers visitors. None of the lambdas below executes until the sync provider
        /// invokes one for an action whose custom type matches the key it was registered under.
        /// </summary>
        public async Task Run(bool backgroundInit = false)
        {   
            // All four services are resolved once here and captured by every visitor below, so
            // each handler uses these instances instead of resolving its own.
            var _sync = FreshMvvm.FreshIOC.Container.Resolve<ISyncDataProvider<SyncAction>>();
            var _comms = FreshMvvm.FreshIOC.Container.Resolve<IWebApiComms>();
            var _creds = FreshMvvm.FreshIOC.Container.Resolve<ICredentialService>();
            var _repoProvider = FreshMvvm.FreshIOC.Container.Resolve<IRepoService<SQLiteAsyncConnection>>();


            // Builds one modality worklist row for the consultation whose id is AffectedId. When
            // the EnableLocalApi preference is set, the row is sent as JSON over HTTP; otherwise
            // it is written into a spreadsheet through the TBExcelModality file path. The two
            // branches produce the same column values.
            _sync.RegisterCustomSyncUploadVisitor("TBExcelModality", async o =>
            {
                // The flag is set to true only after an HTTP success status or a completed file
                // write; every other path that reaches the end of the lambda returns Success
                // false.
                bool success = false;
                // Preferences.Get returns the supplied default, false, when the key has never been
                // stored, so the spreadsheet branch is the one used unless the preference was
                // explicitly turned on.
                if (Preferences.Get("EnableLocalApi", false))
                {
                    var excel = new TBExcelModality(false);
                    // The local API is reached only over WiFi. When WiFi is not among the current
                    // connection types, the visitor fails at once, before any database read, and
                    // stores the message on the action's ErrorResponse so the reason travels with
                    // the action.
                    if (!CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        excel.ThrowError(new Exception("WIFI not connected"));

                        o.ErrorResponse = "WIFI not connected";
                        return new SyncActionWithData { Success = false };
                    }

                    try
                    {
                        // A consultation or patient that cannot be found locally returns Success
                        // true with nothing posted, so a missing record is not reported as a
                        // failed upload.
                        var consultation =
                            await _repoProvider.Database.Table<Consultation>().Where(z => z.Id == o.AffectedId.Value)
                                .FirstOrDefaultAsync();
                        if (consultation == null)
                        {
                            return new SyncActionWithData { Success = true };
                        }

                        var patient = await _repoProvider.Database.Table<Patient>()
                            .Where(z => z.Id == consultation.PatientId).FirstOrDefaultAsync();
                        if (patient == null)
                        {
                            return new SyncActionWithData { Success = true };
                        }

                        // Gender is reduced to one letter: Male becomes "M", Female becomes "F",
                        // and any other stored value, unset included, stays "U".
                        var gender = "U";
                        if (patient.Gender == Repository.Constants.PersonGenders.Male)
                            gender = "M";
                        else if (patient.Gender == Repository.Constants.PersonGenders.Female)
                            gender = "F";
                        // These fixed ids pick the consultation-details questionnaire group answer
                        // for this consultation and, inside it, the single property item answer
                        // whose StringValue becomes the barcode part of the identifier.
                        var consultationDetailsGroupId = new Guid("d4e7c97f-30bd-4ad6-bf9d-0fa0b70feb41");
                        var barcodeQIPI = new Guid("66073d47-b231-46e3-8b96-4710b297cca7");
                        // Both lookups use FirstOrDefaultAsync, so when several rows match only
                        // the first group answer and the first item answer are read.
                        var consultationDetailsGroup = await _repoProvider.Database.Table<QuestionnaireGroupAnswer>()
                            .Where(q => q.ConsultationId == o.AffectedId.Value && q.QuestionnaireGroupId == consultationDetailsGroupId)
                            .FirstOrDefaultAsync();
                        var barcodeAnswer = await _repoProvider.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                            .Where(q => q.QuestionnaireGroupAnswerId == consultationDetailsGroup.Id &&
                                        q.QuestionnaireItemPropertyItemId == barcodeQIPI).FirstOrDefaultAsync();
                        
                        // Worklist payload holding one sheet. Its Columns list supplies the header
                        // names, and each Data entry added below points at one of these columns by
                        // its zero-based ColNumber.
                        JsonModality jsonData = new JsonModality
                        {
                            DeviceId = _creds.DeviceId,
                            UserId = _creds.UserId,
                            Type = "Worklist",
                            Worksheets = new List<JsonWorksheet>
                            {
                                new JsonWorksheet
                                {
                                    Name = "Sheet1",
                                    Columns = new List<string>
                                    {
                                        "Patient ID",
                                        "Accession Number",
                                        "Patient Name",
                                        "Patient Sex",
                                        "Birth Date",
                                        "Modality",
                                        "Study Date",
                                        "Study Description",
                                        "Physician name",
                                        "RIS Code ID"
                                    },
                                    Data = new List<JsonWorksheetData>()
                                }
                            }
                        };

                        // The identifier is the patient's id part, a dash, then the barcode. When
                        // IdentificationTypeId equals the fixed id, the barcode is used on both
                        // sides, e.g. barcode "B77" gives "B77-B77". Otherwise IdentificationNo
                        // comes first, e.g. "12345" and "B77" give "12345-B77".
                        string identifier =
                            (patient.IdentificationTypeId == new Guid("9853B9A7-3391-4B2C-9E9C-47838C8FFFCC")
                                ? barcodeAnswer.StringValue
                                : patient.IdentificationNo) + "-" + barcodeAnswer.StringValue;

                        // Columns are filled by index: 0 Patient ID, 2 Patient Name, 3 Patient
                        // Sex, 4 Birth Date, 6 Study Date, 7 Study Description, 8 Physician name,
                        // 9 RIS Code ID. Columns 1 (Accession Number) and 5 (Modality) get no
                        // entry.
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData{ColNumber = 0,Value = identifier});
                        // The name is sent as LastName, a caret, then FirstName, so a patient with
                        // last name "Doe" and first name "Jo" becomes "Doe^Jo".
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 2, Value = patient.LastName + "^" + patient.FirstName });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 3, Value = gender });
                        // A null DOB makes Value null, and the NullValueHandling.Ignore setting
                        // below then leaves Value out of that entry's JSON, so only ColNumber 4 is
                        // sent. Non-null dates are written month first, as two-digit month and day
                        // and a four-digit year.
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 4, Value = patient.DOB?.ToString("MM/dd/yyyy") });
                        // The study date is the consultation's own date, unlike the
                        // TTExcelModality visitor, which stamps the current time.
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData{ColNumber = 6, Value = consultation.ConsultationDate.ToString("MM/dd/yyyy") });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 7, Value = "Chest" });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 8, Value = "" });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 9, Value = "SPOrder" });


                        var httpClient = new HttpClient();

                        // NullValueHandling.Ignore drops every null property from the JSON, not
                        // only the birth date, so any null credential value is omitted as well.
                        var serObject = JsonConvert.SerializeObject
                            (jsonData, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                        var content = new StringContent(serObject);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        // This inner try keeps transport failures apart from data failures. A
                        // non-success status or a thrown request error only reaches
                        // excel.ThrowError(..., true) and leaves success false; it does not set
                        // ErrorResponse and does not call SendFailedAPICall.
                        try
                        {
                            // The payload goes over plain http to port 43561, path /Modality, on
                            // whatever address excel.IPAddress holds.
                            var response = await httpClient.PostAsync($"http://{excel.IPAddress}:43561/Modality", content);
                            // IsSuccessStatusCode is true for status codes 200 to 299; any other
                            // status, such as 404 or 500, takes the else branch.
                            if (response.IsSuccessStatusCode)
                            {
                                success = true;
                                excel.ClearError();
                            }
                            else
                            {
                                excel.ThrowError(new Exception("failed"),true);
                            }
                        }
                        catch (Exception ex)
                        {
                            excel.ThrowError(ex, true);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        // The stored error is the message, a dash, then the inner message. Without
                        // an inner exception the null-conditional yields null, which concatenates
                        // as empty, e.g. "Timeout - ".
                        o.ErrorResponse = e.Message+" - "+e.InnerException?.Message;
                        // The full exception text, stack trace included, is passed through
                        // e.ToString(), and the same name string fills every other argument.
                        await _comms.SendFailedAPICall("TBExcelModalityV2", e.ToString(), "TBExcelModalityV2",
                            "TBExcelModalityV2", _creds.UserId);
                    }


                }
                else
                {
                    // This spreadsheet branch does no connectivity check and constructs
                    // TBExcelModality without the false argument used in the local API branch.
                    var excel = new TBExcelModality();

                    try
                    {
                        var consultation =
                            await _repoProvider.Database.Table<Consultation>().Where(z => z.Id == o.AffectedId.Value)
                                .FirstOrDefaultAsync();
                        if (consultation == null)
                        {
                            return new SyncActionWithData { Success = true };
                        }

                        var patient = await _repoProvider.Database.Table<Patient>()
                            .Where(z => z.Id == consultation.PatientId).FirstOrDefaultAsync();
                        if (patient == null)
                        {
                            return new SyncActionWithData { Success = true };
                        }



                        var gender = "U";
                        if (patient.Gender == Repository.Constants.PersonGenders.Male)
                            gender = "M";
                        else if (patient.Gender == Repository.Constants.PersonGenders.Female)
                            gender = "F";

                        var consultationDetailsGroupId = new Guid("d4e7c97f-30bd-4ad6-bf9d-0fa0b70feb41");
                        var barcodeQIPI = new Guid("66073d47-b231-46e3-8b96-4710b297cca7");
                        var consultationDetailsGroup = await _repoProvider.Database.Table<QuestionnaireGroupAnswer>()
                            .Where(q => q.ConsultationId == o.AffectedId.Value && q.QuestionnaireGroupId == consultationDetailsGroupId)
                            .FirstOrDefaultAsync();
                        var barcodeAnswer = await _repoProvider.Database.Table<QuestionnaireItemPropertyItemAnswer>()
                            .Where(q => q.QuestionnaireGroupAnswerId == consultationDetailsGroup.Id &&
                                        q.QuestionnaireItemPropertyItemId == barcodeQIPI).FirstOrDefaultAsync();

                        // The row content is supplied through the OnPopulate handler, which is
                        // attached before LoadOrCreateFileOnShare is called. The identifier and
                        // cell values match the JSON branch above, so both outputs carry the same
                        // data per column index.
                        excel.OnPopulate += (sender, startRow) =>
                        {
                            var identifier =
                                (patient.IdentificationTypeId == new Guid("9853B9A7-3391-4B2C-9E9C-47838C8FFFCC")
                                    ? barcodeAnswer.StringValue
                                    : patient.IdentificationNo) + "-" + barcodeAnswer.StringValue;

                            // Reassigning startRow changes only the lambda's own copy of the
                            // argument. The cells below are written at the row that RecordExists
                            // returns for this identifier.
                            startRow = excel.RecordExists(identifier, startRow);

                            // Columns 1 and 5 are never written here, which mirrors the missing
                            // ColNumber entries in the JSON branch.
                            excel.Worksheet.Cells[startRow, 0].SetValueAsText(identifier);
                            excel.Worksheet.Cells[startRow, 2].SetValueAsText(patient.LastName + "^" + patient.FirstName);
                            excel.Worksheet.Cells[startRow, 3].SetValueAsText(gender);
                            excel.Worksheet.Cells[startRow, 4].SetValueAsText(patient.DOB?.ToString("MM/dd/yyyy"));

                            excel.Worksheet.Cells[startRow, 6].SetValueAsText(consultation.ConsultationDate.ToString("MM/dd/yyyy"));
                            excel.Worksheet.Cells[startRow, 7].SetValueAsText("Chest");
                            excel.Worksheet.Cells[startRow, 8].SetValueAsText("");
                            excel.Worksheet.Cells[startRow, 9].SetValueAsText("SPOrder");
                        };

                        // Task.Run moves the synchronous file work onto a thread-pool thread. Any
                        // exception it throws is rethrown at this await and handled by the catch
                        // below.
                        await Task.Run(() => { excel.LoadOrCreateFileOnShare(); });

                        // Success is recorded only when LoadOrCreateFileOnShare returned without
                        // throwing.
                        success = true;
                        excel.ClearError();
                    }
                    catch (Exception e)
                    {
                        o.ErrorResponse = e.Message + " - " + e.InnerException?.Message;
                        await _comms.SendFailedAPICall("TBExcelModality", e.ToString(), "TBExcelModality",
                            "TBExcelModality", _creds.UserId);
                    }
                    finally
                    {
                        // Because the early returns for a missing consultation or patient sit
                        // inside the try, this Close runs on those paths too, as well as after
                        // success and failure.
                        excel.Close();
                    }
                }


                // Collapses the local flag into the result; local API paths that end here without
                // a successful response return Success false.
                if (success)
                    return new SyncActionWithData { Success = true };
                return new SyncActionWithData { Success = false };
            });

            // Exports audit data for the record whose type is named by ExtraData ("Patient" or
            // "QuestionnaireGroupAnswer") and whose id is AffectedId, through either the local API
            // or the spreadsheet branch.
            _sync.RegisterCustomSyncUploadVisitor("TBExcelAudit", async o =>
            {
                bool success = false;
                if (Preferences.Get("EnableLocalApi", false))
                {
                    var excel = new TBExcelAudit(false);

                    // The same WiFi-only gate as the modality visitor. This early return is
                    // outside the try, so Close is not reached on this path.
                    if (!CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        excel.ThrowError(new Exception("WIFI not connected"));

                        o.ErrorResponse = "WIFI not connected";
                        return new SyncActionWithData { Success = false };
                    }

                    try
                    {
                        // The user row is looked up by the credential user id, and its project,
                        // organisation, username and device fields are overwritten in memory only.
                        // It is passed to the data helpers and is not written back here. A null
                        // selected project or organisation becomes Guid.Empty.
                        var dbUser = await _repoProvider.Database.FindAsync<DBUser>(_creds.UserId);
                        dbUser.ProjectId = App.SelectedProjectId ?? Guid.Empty;
                        dbUser.OrganisationId = App.SelectedOrganisationId ?? Guid.Empty;
                        dbUser.Username = _creds.UserName;
                        // DeviceId is copied only in this local API branch; the spreadsheet branch
                        // below leaves it as stored.
                        dbUser.DeviceId = _creds.DeviceId;


                        JsonModality jsonData = null;
                        // Any ExtraData value other than the two cases leaves jsonData null.
                        switch (o.ExtraData)
                        {
                            case "Patient":
                                jsonData = await excel.GetLocalPatientApiData(_repoProvider, o.AffectedId.Value, dbUser);
                                break;
                            case "QuestionnaireGroupAnswer":
                                jsonData = await excel.GetLocalQuestionnaireApiData(_repoProvider, o.AffectedId.Value, dbUser);
                                break;
                        }

                        // A null payload, whether from an unmatched ExtraData or from a helper
                        // returning null, ends the action as successful with nothing posted.
                        if (jsonData == null)
                        {
                            return new SyncActionWithData { Success = true };
                        }

                        
                        var httpClient = new HttpClient();

                        var serObject = JsonConvert.SerializeObject
                            (jsonData, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                        var content = new StringContent(serObject);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        try
                        {
                            // Uses the same /Modality endpoint and port as the modality visitors;
                            // only the payload differs.
                            var response = await httpClient.PostAsync($"http://{excel.IPAddress}:43561/Modality", content);
                            if (response.IsSuccessStatusCode)
                            {
                                success = true;
                                excel.ClearError();
                            }
                            else
                            {
                                excel.ThrowError(new Exception("Failed"),true);
                            }
                        }
                        catch (Exception ex)
                        {
                            excel.ThrowError(ex, true);
                        }

                        
                    }
                    catch (Exception e)
                    {
                        // Unlike the modality local API branch, a data failure here is also passed
                        // to excel.ThrowError with false, besides being stored on ErrorResponse
                        // and reported through SendFailedAPICall.
                        o.ErrorResponse = e.Message+" - "+e.InnerException?.Message;
                        excel.ThrowError(e, false);
                        await _comms.SendFailedAPICall("TBExcelAuditv2", e.ToString(), "TBExcelAuditv2",
                            "TBExcelAuditv2", _creds.UserId);
                    }
                    finally
                    {
                        // This finally also runs after the null-payload early return and after an
                        // HTTP failure.
                        excel.Close();
                    }

                    // This branch returns here, so the result lines at the end of the lambda serve
                    // only the spreadsheet branch.
                    if (success)
                        return new SyncActionWithData { Success = true };
                    return new SyncActionWithData { Success = false };
                }
                else
                {
                    var excel = new TBExcelAudit();

                    try
                    {
                        var dbUser = await _repoProvider.Database.FindAsync<DBUser>(_creds.UserId);
                        dbUser.ProjectId = App.SelectedProjectId ?? Guid.Empty;
                        dbUser.OrganisationId = App.SelectedOrganisationId ?? Guid.Empty;
                        dbUser.Username = _creds.UserName;

                        // An ExtraData value outside the two cases runs no export, yet the lines
                        // after the switch still mark success and clear the error.
                        switch (o.ExtraData)
                        {
                            case "Patient":
                                await excel.ExportPatientData(_repoProvider, o.AffectedId.Value, dbUser);
                                break;
                            case "QuestionnaireGroupAnswer":
                                await excel.ExportQuestionnaire(_repoProvider, o.AffectedId.Value, dbUser);
                                break;
                        }
                        
                        success = true;
                        excel.ClearError();

                    }
                    catch (Exception e)
                    {
                        o.ErrorResponse = e.Message + " - " + e.InnerException?.Message;
                        await _comms.SendFailedAPICall("TBExcelAudit", e.ToString(), "TBExcelAudit",
                            "TBExcelAudit", _creds.UserId);
                    }
                    finally
                    {
                        excel.Close();
                    }
                }
                


                if (success)
                    return new SyncActionWithData { Success = true };
                return new SyncActionWithData { Success = false };
            });

            // Like the TB modality visitor, but AffectedId is read as a patient id and no
            // consultation or questionnaire answers are involved.
            _sync.RegisterCustomSyncUploadVisitor("TTExcelModality", async o =>
            {
                bool success = false;
                if (Preferences.Get("EnableLocalApi", false))
                {
                    var excel = new TTExcelModality(false);
                    if (!CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi))
                    {
                        excel.ThrowError(new Exception("WIFI not connected"));

                        o.ErrorResponse = "WIFI not connected";
                        return new SyncActionWithData { Success = false };
                    }

                    try
                    {
                        var patient = await _repoProvider.Database.Table<Patient>()
                            .Where(z => z.Id == o.AffectedId.Value).FirstOrDefaultAsync();
                        // Unlike the TB visitor, a missing patient is a failure: the throw lands
                        // in the outer catch, which sets ErrorResponse to "Patient not found - "
                        // and reports the call.
                        if (patient == null) throw new Exception("Patient not found");

                        var gender = "U";
                        if (patient.Gender == Repository.Constants.PersonGenders.Male)
                            gender = "M";
                        else if (patient.Gender == Repository.Constants.PersonGenders.Female)
                            gender = "F";
                        
                        JsonModality jsonData = new JsonModality
                        {
                            DeviceId = _creds.DeviceId,
                            UserId = _creds.UserId,
                            Type = "Worklist",
                            Worksheets = new List<JsonWorksheet>
                            {
                                new JsonWorksheet
                                {
                                    Name = "Sheet1",
                                    Columns = new List<string>
                                    {
                                        "Patient ID",
                                        "Accession Number",
                                        "Patient Name",
                                        "Patient Sex",
                                        "Birth Date",
                                        "Modality",
                                        "Study Date",
                                        "Study Description",
                                        "Physician name",
                                        "RIS Code ID"
                                    },
                                    Data = new List<JsonWorksheetData>()
                                }
                            }
                        };

                        // When IdentificationTypeId is IdentificationTypes.SAId, the identifier is
                        // IdentificationNo, a dash, then PublicIdentifier, e.g. "12345-P9";
                        // otherwise PublicIdentifier appears twice, e.g. "P9-P9".
                        var identifier =
                            (patient.IdentificationTypeId == Repository.Constants.IdentificationTypes.SAId
                                ? patient.IdentificationNo
                                : patient.PublicIdentifier) + "-" + patient.PublicIdentifier;

                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 0, Value = identifier });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 2, Value = patient.LastName + "^" + patient.FirstName });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 3, Value = gender });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 4, Value = patient.DOB?.ToString("MM/dd/yyyy") });
                        // The study date is the current local time at upload, since no
                        // consultation date is available here.
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 6, Value = DateTime.Now.ToString("MM/dd/yyyy") ?? "" });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 7, Value = "Chest" });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 8, Value = "" });
                        jsonData.Worksheets.First().Data.Add(new JsonWorksheetData { ColNumber = 9, Value = "SPOrder" });


                        var httpClient = new HttpClient();

                        var serObject = JsonConvert.SerializeObject
                            (jsonData, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
                        var content = new StringContent(serObject);
                        content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                        try
                        {
                            var response = await httpClient.PostAsync($"http://{excel.IPAddress}:43561/Modality", content);
                            if (response.IsSuccessStatusCode)
                            {
                                success = true;
                                excel.ClearError();
                            }
                            else
                            {
                                excel.ThrowError(new Exception("Failed"),true);
                            }
                        }
                        catch (Exception ex)
                        {
                            excel.ThrowError(ex, true);
                        }

                        
                    }
                    catch (Exception e)
                    {
                        o.ErrorResponse = e.Message+" - "+e.InnerException?.Message;
                        await _comms.SendFailedAPICall("TBExcelModalityV2", e.ToString(), "TBExcelModalityV2",
                            "TBExcelModalityV2", _creds.UserId);
                    }

                }
                else
                {
                    // As in the TB spreadsheet branch, this path has no WiFi check and writes
                    // through the OnPopulate handler.
                    var excel = new TTExcelModality();

                    try
                    {
                        var patient =
                            await _repoProvider.Database.Table<Patient>().Where(z => z.Id == o.AffectedId.Value)
                                .FirstOrDefaultAsync();
                        if (patient == null) throw new Exception("Patient not found");
                        var gender = "U";
                        if (patient.Gender == Repository.Constants.PersonGenders.Male)
                            gender = "M";
                        else if (patient.Gender == Repository.Constants.PersonGenders.Female)
                            gender = "F";

                        excel.OnPopulate += (sender, startRow) =>
                        {
                            var identifier =
                                (patient.IdentificationTypeId == Repository.Constants.IdentificationTypes.SAId
                                    ? patient.IdentificationNo
                                    : patient.PublicIdentifier) + "-" + patient.PublicIdentifier;

                            startRow = excel.RecordExists(identifier, startRow);

                            excel.Worksheet.Cells[startRow, 0].SetValueAsText(identifier);
                            excel.Worksheet.Cells[startRow, 2]
                                .SetValueAsText(patient.LastName + "^" + patient.FirstName);
                            excel.Worksheet.Cells[startRow, 3].SetValueAsText(gender);
                            // Here a null DOB is written as an empty string instead of being left
                            // out.
                            excel.Worksheet.Cells[startRow, 4].SetValueAsText(patient.DOB?.ToString("MM/dd/yyyy") ?? "");

                            excel.Worksheet.Cells[startRow, 6]
                                .SetValueAsText(DateTime.Now.ToString("MM/dd/yyyy") ?? "");
                            excel.Worksheet.Cells[startRow, 7].SetValueAsText("Chest");
                            excel.Worksheet.Cells[startRow, 8].SetValueAsText("");
                            excel.Worksheet.Cells[startRow, 9].SetValueAsText("SPOrder");
                        };

                        // The handler above must be attached before this call; exceptions surface
                        // at the await and are handled by the catch.
                        await Task.Run(() => { excel.LoadOrCreateFileOnShare(); });

                        success = true;
                        excel.ClearError();
                    }
                    catch (Exception e)
                    {
                        o.ErrorResponse = e.Message + " - " + e.InnerException?.Message;

                        await _comms.SendFailedAPICall("TTExcelModality", e.ToString(), "TTExcelModality",
                            "TTExcelModality", _creds.UserId);
                    }
                    finally
                    {
                        // Close runs after both success and failure.
                        excel.Close();
                    }
                }

                if (success)
                    return new SyncActionWithData { Success = true };
                return new SyncActionWithData { Success = false };
            });

            // Sends the consultation whose id is AffectedId to the create, update or delete
            // endpoint. The choice depends on the action type and on whether the server already
            // has the record.
            _sync.RegisterCustomSyncUploadVisitor("Consultation", async o =>
            {
                // The row is loaded before the action type is checked, so on the delete path it
                // may be null.
                var consultation = await _repoProvider.Database.FindAsync<Consultation>(o.AffectedId);
                // This initial value is replaced in every branch of the if chain below.
                var url = $"api/consultation/update/{o.AffectedId.Value}";

                if (o.MessageActionType == (byte)MessageActionType.Delete)
                    url = $"api/consultation/delete/{o.AffectedId.Value}";
                else if (consultation.ServerCreated)
                    url = $"api/consultation/update/{o.AffectedId.Value}";
                else
                {
                    // A consultation the server has not created yet goes to the create endpoint,
                    // after the patient's pending uploads.
                    url = $"api/consultation/create";

                    // Check for outstanding patient uploads before syncing
                    var outstandingPatientUploads = await _repoProvider.Database.Table<SyncAction>()
                        .Where(z => z.AffectedId == consultation.PatientId && !z.Processed)
                        .ToListAsync();

                    if (outstandingPatientUploads.Count > 0)
                    {
                        // The await makes the patient uploads finish before the consultation is
                        // posted. Their combined result is not checked, so the consultation is
                        // posted either way.
                        await _sync.SyncData(outstandingPatientUploads);
                    }
                }

                // The project id travels in the projectIds dictionary under "project". A null
                // SelectedProjectId turns into an empty string, because Nullable<Guid>.ToString()
                // returns "" when there is no value.
                var updateSuccess = await _comms.PostAsync<object>(url, consultation, projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    // Only the delete path can reach this line with a null consultation, since the
                    // other two paths read consultation.ServerCreated first.
                    if (consultation == null) return new SyncActionWithData { Success = true };
                    // Saving ServerCreated as true makes later actions for this consultation use
                    // the update URL.
                    consultation.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(consultation);
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Same create, update or delete choice as the consultation visitor, for a
            // WoundcareProgres loaded with its children. On success it is marked ServerCreated and
            // saved, on the delete path as well.
            _sync.RegisterCustomSyncUploadVisitor("WoundcareProgres", async o =>
            {
                var answers = await _repoProvider.Database.GetWithChildrenAsync<WoundcareProgres>(o.AffectedId.Value);
                var url = $"api/WoundcareProgress/update/{o.AffectedId.Value}";

                if (o.MessageActionType == (byte)MessageActionType.Delete)
                    url = $"api/WoundcareProgress/delete/{o.AffectedId.Value}";
                else if (answers.ServerCreated)
                    url = $"api/WoundcareProgress/update/{o.AffectedId.Value}";
                else url = $"api/WoundcareProgress/create";

                var updateSuccess = await _comms.PostAsync<object>(url, answers, projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    answers.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(answers);
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Mirrors the WoundcareProgres visitor, with WoundcareWoundProgres rows and
            // WoundcareWoundProgress URLs.
            _sync.RegisterCustomSyncUploadVisitor("WoundcareWoundProgres", async o =>
            {
                var answers = await  _repoProvider.Database.GetWithChildrenAsync<WoundcareWoundProgres>(o.AffectedId.Value);
                var url = $"api/WoundcareWoundProgress/update/{o.AffectedId.Value}";

                if (o.MessageActionType == (byte)MessageActionType.Delete)
                    url = $"api/WoundcareWoundProgress/delete/{o.AffectedId.Value}";
                else if (answers.ServerCreated)
                    url = $"api/WoundcareWoundProgress/update/{o.AffectedId.Value}";
                else url = $"api/WoundcareWoundProgress/create";

                var updateSuccess = await _comms.PostAsync<object>(url, answers, projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    answers.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(answers);
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Creates the batch on the server once. Missing batches and batches already marked
            // ServerCreated skip the call and end as success.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.CreateConsultationBatch, async o =>
            {
                var batch =
                    await _repoProvider.Database.Table<ConsultationBatch>().Where(s => s.Id == o.AffectedId).FirstOrDefaultAsync();
                if (batch != null)
                {
                    if (!batch.ServerCreated)
                    {
                        var createBatch = await _comms.PostAsync<object>("api/consultationBatch/createMobile", batch, projectIds: new Dictionary<string, string> { {"project", App.SelectedProjectId.ToString()}});

                        if (createBatch.Success)
                        {
                            batch.ServerCreated = true;
                            // IsNewBatch is cleared together with ServerCreated in the same save.
                            // On a failed post nothing is saved, and the returned Success mirrors
                            // the post result.
                            batch.IsNewBatch = false;
                            await _repoProvider.InsertOrUpdate(batch);
                        }

                        return new SyncActionWithData {Success = createBatch.Success};
                    }
                }

                return new SyncActionWithData {Success = true};
            });
            
            // Outside the delete path, AffectedId is used as the questionnaire group id, and the
            // record owners come from a tuple serialised in ExtraData.
            _sync.RegisterCustomSyncUploadVisitor("QuestionnaireGroupAnswer", async o =>
            {
                if (o.MessageActionType == (byte)MessageActionType.Delete)
                {
                    var urlDel = $"api/questionnaireGroupAnswer/delete/{o.AffectedId.Value}";
                    // The delete request is posted without a body.
                    var responseDel = await _comms.PostAsync<object>(urlDel);
                    if (responseDel.Success) return new SyncActionWithData {Success = true};
                    return new SyncActionWithData {Success = false};
                }

                // Newtonsoft reads a Tuple from Item1, Item2 and Item3 properties. Judging by the
                // uses below, Item1 holds the party or consultation id and Item3 the consultation
                // batch id.
                var extraDataQG = JsonConvert.DeserializeObject<Tuple<Guid?,Guid?,Guid?>>(o.ExtraData);
                // With no id at all, the action is reported through SendFailedAPICall and then
                // returned as successful, so it ends without a post. An all-null tuple appears in
                // the message as "(, , )".
                if (extraDataQG.Item1 == null && extraDataQG.Item2 == null && extraDataQG.Item3 == null)
                {
                    await _comms.SendFailedAPICall($"QuestionnaireGroupAnswer - no params provided: {extraDataQG}", $"QuestionnaireGroupAnswer - no params provided: {extraDataQG}", "QuestionnaireGroupAnswer",
                        @"api/questionnaireGroupAnswer", _creds.UserId);
                    return new SyncActionWithData {Success = true};
                }

                // Answers are matched when Item1 equals either PartyId or ConsultationId, or when
                // Item3 equals ConsultationBatchId, and only within the group given by AffectedId.
                // Item2 takes part only in the all-null check above.
                var answers = await _repoProvider.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(z =>
                    (z.PartyId == extraDataQG.Item1 || z.ConsultationBatchId == extraDataQG.Item3 || z.ConsultationId == extraDataQG.Item1) && z.QuestionnaireGroupId == o.AffectedId.Value);
                // The item answers of every matched group answer are flattened into one list,
                // which becomes the post body.
                var questionnaireItemPropertyItemAnswers = answers.SelectMany(z => z.QuestionnaireItemPropertyItemAnswers).ToList();

                var isFacility = false;
                // URL precedence: the consultation URL by default; the questionnaireGroup URL when
                // Item1 is null; the consultationBatch URL whenever Item3 is set. For example,
                // (null, x, b) ends on the batch URL. On the questionnaireGroup URL, partyId is
                // empty when no answers matched.
                var url = $"api/consultation/updateQuestionnaire/{extraDataQG.Item1}?questionnaireGroupId={o.AffectedId.Value}";
                if (extraDataQG.Item1 == null) url = $"api/questionnaireGroup/updateQuestionnaire?questionnaireGroupId={o.AffectedId.Value}&partyId={answers.FirstOrDefault()?.PartyId}";
                if (extraDataQG.Item3 != null)
                {
                    isFacility = true;
                    url =
                        $"api/consultationBatch/updateQuestionnaire/{extraDataQG.Item3}?questionnaireGroupId={o.AffectedId.Value}";
                }

                var updateSuccess =
                    await _comms.PostAsync<object>(url, questionnaireItemPropertyItemAnswers,
                        projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Always posts to the update endpoint; unlike the other woundcare visitors, there is
            // no create or delete choice.
            _sync.RegisterCustomSyncUploadVisitor("WoundcareAssessment", async o =>
            {
                var answers = await _repoProvider.Database.FindAsync<WoundcareAssessment>(z => z.Id == o.AffectedId.Value);

                var updateSuccess = await _comms.PostAsync<object>($"api/woundcareAssessment/updateWoundcareAssessment/{o.AffectedId.Value}", answers, projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    answers.ServerCreated = true;
                    await _repoProvider.InsertOrUpdate(answers);
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Uploads a patient together with all of the patient's questionnaire answers, grouped
            // by questionnaire group.
            _sync.RegisterCustomSyncUploadVisitor("Patient", async o =>
            {
                var patient = await _repoProvider.Database.GetWithChildrenAsync<Patient>(o.AffectedId.Value);

                //clear the child objects that are not required
                patient.HomeNumber = null;
                patient.PatientAddress = null;
                patient.PatientMobileNumber = null;
                patient.PatientAlternativeNumber = null;
                patient.WorkNumber = null;
                patient.PatientFirstNextOfKin = null;
                patient.PatientLatestMedicalAid = null;

                // The URL becomes update only when the local patient is already marked
                // ServerCreated.
                var url = $"api/patient/create";
                if (patient.ServerCreated)
                    url = $"api/patient/update/{o.AffectedId.Value}";

                // The query collects every questionnaire group answer whose PartyId is this
                // patient, with children loaded.
                var answerz = await _repoProvider.Database.GetAllWithChildrenAsync<QuestionnaireGroupAnswer>(z =>
                    z.PartyId == o.AffectedId.Value);
                
                // Answers with group ids A, A and B become two QuestionnaireGroup entries: A with
                // two answers and B with one. A null group id is grouped under Guid.Empty.
                patient.Questionnaires = answerz.GroupBy(z=>z.QuestionnaireGroupId).Select(z => new QuestionnaireGroup
                {
                    Id = z.Key ?? Guid.Empty,
                    QuestionnaireItemAnswers = z.ToList()
                }).ToList();


                var updateSuccess = await _comms.PostAsync<object>(url, patient, projectIds: new Dictionary<string, string> { { "project", App.SelectedProjectId.ToString() } });
                if (updateSuccess.Success)
                {
                    patient.ServerCreated = true;
                    // The object saved here is the same one whose child references were set to
                    // null above.
                    await _repoProvider.InsertOrUpdate(patient);
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });

            // Uploads a person's profile picture as a base64 string, prefixed with a data-URI
            // header when the image type is recognised.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.PersonPhoto, async o =>
            {
                var person = await _repoProvider.Database.FindAsync<Person>(o.AffectedId.Value);
                // Without a stored ProfilePicSrc, or when the file is not found, no file is read
                // and the Photo value already on the person is posted.
                if (person != null && !string.IsNullOrEmpty(person.ProfilePicSrc))
                {
                    var pic = await PCLStorage.FileSystem.Current.GetFileFromPathAsync(person.ProfilePicSrc);
                    if (pic != null)
                    {
                        using (var stream = await pic.OpenAsync(PCLStorage.FileAccess.Read))
                        {
                            using (var ms = new MemoryStream())
                            {
                                stream.CopyTo(ms);
                                string base64String = Convert.ToBase64String(ms.ToArray());
                                string prePend = "";
                                // Only the first five base64 characters are compared, after
                                // upper-casing. Data starting "iVBOR" matches as "IVBOR" and gets
                                // the png header; data starting "/9j/4" matches as "/9J/4" and
                                // gets the jpeg header.
                                switch (base64String.Substring(0, 5).ToUpper())
                                {
                                    case "IVBOR":
                                        prePend = "data:image/png;base64,";
                                        break;
                                    case "/9J/4":
                                        prePend = "data:image/jpeg;base64,";
                                        break;
                                }

                                string newBase64String;
                                if (!string.IsNullOrEmpty(prePend))
                                {
                                    newBase64String = prePend + base64String;
                                }
                                else
                                {
                                    // Unrecognised data is posted as bare base64 with no header.
                                    newBase64String = base64String;
                                }

                                // Photo is set on the in-memory person only; this visitor never
                                // saves it to the local database.
                                person.Photo = newBase64String;
                            }
                        }
                    }
                }

                // The body is an anonymous object with a single Photo property. Only Success is
                // read from the CreateResult response.
                var updateSuccess =
                    await _comms.PostAsync<CreateResult>($"api/person/savePhoto/{o.AffectedId.Value}",
                        new {Photo = person.Photo});
                if (updateSuccess.Success) return new SyncActionWithData {Success = true};
                return new SyncActionWithData {Success = false};
            });

            // AffectedId is a consultation id here, and every vital of that consultation is posted
            // in one call.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.ConsultationVitals, async o =>
            {
                var vitals = await _repoProvider.Database.GetAllWithChildrenAsync<ConsultationVital>(z =>
                    z.ConsultationId == o.AffectedId.Value);

                var updateSuccess =
                    await _comms.PostAsync<Guid>($"api/consultation/updateVitals/{o.AffectedId.Value}", vitals);
                if (updateSuccess.Success)
                {
                    // After a successful post, each vital is flagged ServerCreated and the whole
                    // list is saved in one range call.
                    vitals.ForEach(v => { v.ServerCreated = true; });
                    await _repoProvider.InsertOrUpdateRange(vitals);

                    return new SyncActionWithData {Success = true};
                }

                return new SyncActionWithData {Success = false};
            });

            // Moves a consultation to the workflow status given in ExtraData, after first pushing
            // the consultation's own pending uploads.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.UpdateWorkFlowStatus, async o =>
            {
                // nameof(Consultation) evaluates to "Consultation", so only unprocessed actions of
                // that type for this consultation are pushed first.
                var outstandingConsultationUploads = await _repoProvider.Database.Table<SyncAction>()
                    .Where(z => z.AffectedId == o.AffectedId && z.MobileDbType == nameof(Consultation) && !z.Processed)
                    .ToListAsync();

                if (outstandingConsultationUploads.Count > 0)
                {
                    await _sync.SyncData(outstandingConsultationUploads);
                }

                // ExtraData must hold integer text; int.Parse throws a FormatException otherwise,
                // and the exception leaves this visitor.
                var newStatus = int.Parse(o.ExtraData);
                var consultation = await _repoProvider.Database.Table<Consultation>()
                    .Where(z => z.Id == o.AffectedId).FirstOrDefaultAsync();
                // The status goes in the query string, while the local consultation row, looked up
                // again after the pending uploads, is sent as the body.
                var successUploaded = await
                    _comms.PostAsync<object>(
                        $"api/workflow/updateAutoWorkflow?consultationId={o.AffectedId.Value}&workflowStatusId={newStatus}",
                        consultation);
                
                if (successUploaded.Success)
                {
                    // Only status 8 queues a FullConsultation sync action for this consultation.
                    // The action is stored through Insert before it is run, so it also exists in
                    // the SyncAction table.
                    if (newStatus == 8)
                    {
                        var consultationDownload = new SyncAction(typeof(Consultation), Constants.Constants.CustomSyncActions.FullConsultation)
                        {
                            GroupingId = o.AffectedId,
                            AffectedId = o.AffectedId
                        };
                        await _repoProvider.Insert(consultationDownload);

                        await _sync.SyncData(new List<SyncAction>{consultationDownload});
                    }


                    return new SyncActionWithData { Success = true };
                }

                // On a failed status update, no follow-up download is queued.
                return new SyncActionWithData { Success = false };
            });


            // Collects every upload tied to one consultation (pictures, the voice note, the video,
            // and on service-provider setups its examination items and vitals) and runs them
            // together in a single SyncData call.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.ConsultationRelated, async z =>
            {
                // The three queries share the same filter; the results differ only in the
                // DocumentName prefix applied afterwards.
                var pictures = await _repoProvider.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == z.AffectedId.Value && o.ReferenceTableName == "Consultation");

                var consultancyPictureFiles = pictures?.Where(o =>
                    o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("Picture"));

                var syncActionsForConsulation = new List<ISyncAction>();

                DigitalCabinet consultancyVoiceNoteFile = null;
                DigitalCabinet consultancyVideoFile = null;

                var voiceNotes = await _repoProvider.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == z.AffectedId.Value && o.ReferenceTableName == "Consultation");
                var filteredVoiceNotes = voiceNotes.Where(o =>
                    o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("VoiceNote")).ToList();
                // Every picture is processed, but only the first voice note and the first video
                // are used. For example, 3 pictures and 2 voice notes give 3 picture groups and 1
                // voice note group.
                if (filteredVoiceNotes.Count > 0) consultancyVoiceNoteFile = filteredVoiceNotes.First();

                var videos = await _repoProvider.Database.GetAllWithChildrenAsync<DigitalCabinet>(o =>
                    o.ReferenceId == z.AffectedId.Value && o.ReferenceTableName == "Consultation");
                var filteredVideos = videos.Where(o =>
                    o.DigitalCabinetDocument != null && o.DigitalCabinetDocument.DocumentName.StartsWith("Video")).ToList();
                if (filteredVideos.Count > 0) consultancyVideoFile = filteredVideos.First();

                //Pictures
                if (consultancyPictureFiles != null && consultancyPictureFiles.Any())
                {
                    foreach (var pic in consultancyPictureFiles)
                    {

                        // Pictures without a file path are skipped entirely, including their
                        // cabinet links.
                        if (string.IsNullOrEmpty(pic.DigitalCabinetDocument?.FilePath)) continue;
                        // Each file adds three entries in this order: the document, its
                        // Patient-side cabinet link and its Consultation-side cabinet link. Two
                        // pictures therefore add six entries.
                        syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(pic.DigitalCabinetDocument));

                        var patientCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                            o.DigitalCabinetDocumentId == pic.DigitalCabinetDocument.Id &&
                            o.ReferenceTableName == "Patient").FirstOrDefaultAsync();
                        // FirstOrDefaultAsync may return null here, and the value is passed to
                        // AddSyncOption as it is.
                        syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(patientCabinet));

                        var consCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                            o.DigitalCabinetDocumentId == pic.DigitalCabinetDocument.Id &&
                            o.ReferenceTableName == "Consultation").FirstOrDefaultAsync();
                        syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(consCabinet));
                    }

                }

                //Voice Notes
                if (!string.IsNullOrEmpty(consultancyVoiceNoteFile?.DigitalCabinetDocument?.FilePath))
                {
                    syncActionsForConsulation.Add(
                        await _repoProvider.AddSyncOption(consultancyVoiceNoteFile.DigitalCabinetDocument));

                    var patientCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                        o.DigitalCabinetDocumentId == consultancyVoiceNoteFile.DigitalCabinetDocument.Id &&
                        o.ReferenceTableName == "Patient").FirstOrDefaultAsync();
                    syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(patientCabinet));

                    var consCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                        o.DigitalCabinetDocumentId == consultancyVoiceNoteFile.DigitalCabinetDocument.Id &&
                        o.ReferenceTableName == "Consultation").FirstOrDefaultAsync();
                    syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(consCabinet));
                }

                //Videos
                if (!string.IsNullOrEmpty(consultancyVideoFile?.DigitalCabinetDocument?.FilePath))
                {
                    syncActionsForConsulation.Add(
                        await _repoProvider.AddSyncOption(consultancyVideoFile.DigitalCabinetDocument));

                    var patientCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                        o.DigitalCabinetDocumentId == consultancyVideoFile.DigitalCabinetDocument.Id &&
                        o.ReferenceTableName == "Patient").FirstOrDefaultAsync();
                    syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(patientCabinet));

                    var consCabinet = await _repoProvider.Database.Table<DigitalCabinet>().Where(o =>
                        o.DigitalCabinetDocumentId == consultancyVideoFile.DigitalCabinetDocument.Id &&
                        o.ReferenceTableName == "Consultation").FirstOrDefaultAsync();
                    syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(consCabinet));
                }


                // Examination items and vitals are added only when the current app configuration
                // is a service provider.
                if (Constants.Constants.CurrentAppConfigEnvironment.IsServiceProvider)
                {
                    var consultationExaminationItems = await _repoProvider.Database.GetAllWithChildrenAsync<ConsultationExaminationItem>(o => o.ConsultationId == z.AffectedId);
                    foreach (var consultationExaminationItem in consultationExaminationItems)
                    {
                        syncActionsForConsulation.Add(await _repoProvider.AddSyncOption(consultationExaminationItem));

                        // Each examination item also gets a ConsultationExamination action keyed
                        // by its ExaminationGroupId, with the consultation id in ExtraData and
                        // Priority 2. The action is stored with Insert before being added to the
                        // list.
                        var examItemSync = new SyncAction(typeof(ConsultationExaminationItem), Constants.Constants.CustomSyncActions.ConsultationExamination)
                        {
                            AffectedId = consultationExaminationItem.ExaminationGroupId,
                            ExtraData = z.AffectedId.ToString(),
                            FromBroker = false,
                            GroupingId = consultationExaminationItem.ExaminationGroupId,
                            Priority = 2
                        };
                        await _repoProvider.Insert(examItemSync);
                        syncActionsForConsulation.Add(examItemSync);
                    }

                    var consultationVitals = await _repoProvider.Database.Table<ConsultationVital>()
                        .Where(o => o.ConsultationId == z.AffectedId).ToListAsync();
                    // One ConsultationVitals action covers all vitals of the consultation and is
                    // added only when at least one vital exists. Its AffectedId is the
                    // consultation id, which is what the ConsultationVitals visitor above reads.
                    if (consultationVitals.Count > 0)
                    {
                        var vitalsSync = new SyncAction(typeof(ConsultationVital),
                            Constants.Constants.CustomSyncActions.ConsultationVitals)
                        {
                            AffectedId = z.AffectedId,
                            ExtraData = z.AffectedId.ToString(),
                            FromBroker = false,
                            Priority = 2
                        };
                        await _repoProvider.Insert(vitalsSync);
                        syncActionsForConsulation.Add(vitalsSync);
                    }

                }

                // Every collected entry is cast to SyncAction and synced in one call, and the
                // visitor's result mirrors the boolean that SyncData returns.
                var updateSuccess =
                    await _sync.SyncData(syncActionsForConsulation.Select(o => (SyncAction) o).ToList());
                if (updateSuccess) return new SyncActionWithData {Success = true};
                return new SyncActionWithData {Success = false};
            });


            // Links a participant to a group session on the server, then pulls the linked
            // consultation and stores the answer the server returns.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.LinkPatientToGroupSession, async o =>
            {

                // ExtraData carries the link request as serialised VMLinkPatientGroupSession JSON.
                var vmLinkPatientGroupSession =
                    JsonConvert.DeserializeObject<VMLinkPatientGroupSession>(o.ExtraData);
                // The response Data is a QuestionnaireGroupAnswer. Its ConsultationId drives the
                // download below, and the answer itself is saved afterwards.
                var linkPatientToBatch = await _comms.PostAsync<QuestionnaireGroupAnswer>(
                    $"api/consultationBatch/LinkParticipantToGroupSession",
                    vmLinkPatientGroupSession);

                if (linkPatientToBatch.Success)
                {
                    // Enqueue Download of attached consultation FullConsultation
                    var consSync = new SyncAction
                    {
                        FromBroker = true,
                        CustomSyncType = Constants.Constants.CustomSyncActions.FullConsultation,
                        AffectedId = linkPatientToBatch.Data.ConsultationId
                    };
                    // The download action is stored and run before the returned answer is saved
                    // locally. Unlike the actions built elsewhere in this file, it has FromBroker
                    // set to true.
                    await _repoProvider.Insert(consSync);
                    await _sync.SyncData(new List<SyncAction> { consSync });

                    await _repoProvider.InsertOrUpdateWithChildrenAsync(linkPatientToBatch.Data);
                }

                // The result reflects only the link call; the outcome of the queued download does
                // not change it.
                return new SyncActionWithData { Success = linkPatientToBatch.Success };

            });

            // Batch counterpart of the workflow visitor: pending ConsultationBatch uploads for the
            // same id are pushed before the status call.
            _sync.RegisterCustomSyncUploadVisitor(Constants.Constants.CustomSyncActions.UpdateConsultationBatchStatus, async o =>
            {
                var outstandingConsultationUploads = await _repoProvider.Database.Table<SyncAction>()
                    .Where(z => z.AffectedId == o.AffectedId && z.MobileDbType == nameof(ConsultationBatch) && !z.Processed)
                    .ToListAsync();

                if (outstandingConsultationUploads.Count > 0)
                {
                    await _sync.SyncData(outstandingConsultationUploads);
                }

                // Here the status in ExtraData is parsed as a Guid, not an integer; Guid.Parse
                // throws a FormatException on anything else.
                var newStatus = Guid.Parse(o.ExtraData);
                var consultationBatch = await _repoProvider.Database.Table<ConsultationBatch>()
                    .Where(z => z.Id == o.AffectedId).FirstOrDefaultAsync();
                // The batch row read after the pending uploads is sent as the body, with the batch
                // id and status id in the query string.
                var successUploaded = await
                    _comms.PostAsync<object>(
                        $"api/consultationBatch/updateAutoWorkflow?consultationBatchId={o.AffectedId.Value}&workflowStatusId={newStatus}",
                        consultationBatch);

                if (successUploaded.Success)
                {
                    return new SyncActionWithData { Success = true };
                }

                return new SyncActionWithData { Success = false };
            });
        }
    }
}
