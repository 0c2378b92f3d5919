/*
 * Describes a worklist spreadsheet whose SMB share settings come from saved device preferences and
 * secure storage. It builds a ten-column header template and reads data from a file on the share.
 * FileCount opens the share, gets a file handle, calls PopulateData and then closes that handle.
 */
using System;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Xamarin.Essentials;

namespace DorveLor.Core.Controls.Models.Custom
{
    public class TBExcelModality: TBExcel
    {
        public override string ExcelfileName { get; set; } = "worklist";

        /// <summary>
        /// When initV1 is false, no SMB2 client or XLSX provider is created here, so those members
        /// keep what the base class gives them.
        /// </summary>
        public TBExcelModality(bool initV1 = true)
        {
            if (initV1)
            {
                SMB2Client = new SMBLibrary.Client.SMB2Client();
                FormatProvider = new XlsxFormatProvider();
            }
            // Each Preferences.Get uses the property's current value as its default, so a key that
            // was never saved leaves that value unchanged.
            ClearfileDaily = Preferences.Get($"Samba_ClearfileDaily", ClearfileDaily);
            IPAddress = Preferences.Get($"Samba_IPAddress", IPAddress);
            ShareName = Preferences.Get($"Samba_ShareName", ShareName);
            AuditShareName = Preferences.Get($"Samba_AuditShareName", AuditShareName);
            AnonymousLogin = Preferences.Get($"Samba_AnonymousLogin", AnonymousLogin);
            DomainName = Preferences.Get($"Samba_DomainName", DomainName);
            Username = Preferences.Get($"Samba_Username", Username);
            // This blocks on the secure storage task; a null result, as when no password is stored
            // there, falls back to the plain preference.
            Password = SecureStorage.GetAsync($"Samba_Password").Result ?? Preferences.Get($"Samba_Password", Password);

            ExcelIdentifier = "Worklist Excel";
            ErrorIdentifier = 883;
            SelectedUser = FreshMvvm.FreshIOC.Container.Resolve<DorveLor.Providers.Interfaces.ISelectedUser>();
        }

        public override void CreateExcelFileTemplate()
        {
            Workbook = new Telerik.Windows.Documents.Spreadsheet.Model.Workbook();

            // Row 0 gets ten headers in columns 0 to 9, on a workbook that replaces any earlier
            // one.
            Worksheet = Workbook.Worksheets.Add();
            Worksheet.Cells[0, 0].SetValue("Patient ID");
            Worksheet.Cells[0, 1].SetValue("Accession Number");
            Worksheet.Cells[0, 2].SetValue("Patient Name");
            Worksheet.Cells[0, 3].SetValue("Patient Sex");
            Worksheet.Cells[0, 4].SetValue("Birth Date");
            Worksheet.Cells[0, 5].SetValue("Modality");
            Worksheet.Cells[0, 6].SetValue("Study Date");
            Worksheet.Cells[0, 7].SetValue("Study Description");
            Worksheet.Cells[0, 8].SetValue("Physician name");
            Worksheet.Cells[0, 9].SetValue("RIS Code ID");
        }

        public override void FileCount()
        {
            try
            {
                var fileStore = LoadShare();
                object fileHandle = GetFileHandle(fileStore, false);

                try
                {
                    PopulateData();
                }
                catch (Exception ex)
                {
                    throw (ex);
                }
                finally
                {
                    // Runs whether PopulateData succeeds or throws, so the handle is released
                    // before the error propagates.
                    var closeStatus = fileStore.CloseFile(fileHandle);
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
