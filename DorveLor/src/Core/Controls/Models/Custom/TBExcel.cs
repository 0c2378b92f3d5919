using Acr.UserDialogs;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.Model;
using SMBLibrary;
using SMBLibrary.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using FreshMvvm;
using DorveLor.Providers.Interfaces;
using DorveLor.Core.Providers;
using System.Drawing;
using System.Net.Http;
using Plugin.LocalNotifications;

namespace DorveLor.Core.Controls.Models.Custom
{
    public abstract class TBExcel
    {
        public static Dictionary<int, DateTime?> DisplayingErrorNotifications { get; set; } = new Dictionary<int, DateTime?>();

        //ip address of windows machine hosting printers
        public string IPAddress { get; set; } = Environment.GetEnvironmentVariable("DORVELOR_SERVER") is string server ? new Uri(server).Host : "192.168.1.101";
        //printers share name DCMWL
        public string ShareName { get; set; } = "DCMWL";
        //printers share name PATINFBUP
        public string AuditShareName { get; set; } = "PATINFBUP";
        //if the location doesn't begin at the ShareNameRoot
        //ShareNameRoot would be printer, reception
        public string ShareLocation { get; set; } = "";
        //try anonymous connenction instead of domain login
        public bool AnonymousLogin { get; set; } = true;
        //start a new file each day and keep the previous one in the audit share
        public bool ClearfileDaily { get; set; } = true;
        //if not doing anoymous login, enter domain name to login
        public string DomainName { get; set; } = string.Empty;
        //if not doing anoymous login, enter username to login
        public string Username { get; set; } = string.Empty;
        //if not doing anoymous login, enter password to login
        public string Password { get; set; } = string.Empty;
        //number of seconds to timeot logging or connecting to windows machine
        public int TimeOutSeconds { get; set; } = 10;
        //print schedule excel file name
        public abstract string ExcelfileName { get; set; }
        public abstract void CreateExcelFileTemplate();
        /// <summary>
        /// Each export opens its own handle on this file, and every path that opens a handle closes
        /// it again. The read-only share access lets other clients read the file but not write it
        /// until the handle is closed.
        /// </summary>
        public abstract void FileCount();
        private bool shareLocationSet = false;
        public string ExcelIdentifier { get; set; } = "Excel";
        public int ErrorIdentifier { get; set; } = 884;
        public string ExcelfileNameBackup
        {
            get { return this.ExcelfileName + "_backup"; }
        }

        public IWorkbookFormatProvider FormatProvider;
        public event EventHandler<int> OnPopulate;
        public Workbook Workbook { get; set; }
        public Worksheet Worksheet { get; set; }
        public SMB2Client SMB2Client { get; set; }
        public ISelectedUser SelectedUser { get; set; }

        public TBExcel()
        {
            SMB2Client = new SMB2Client();
            FormatProvider = new XlsxFormatProvider();
            this.ClearfileDaily = Preferences.Get("Samba_ClearfileDaily", this.ClearfileDaily);
            this.IPAddress = Preferences.Get("Samba_IPAddress", this.IPAddress);
            this.ShareName = Preferences.Get("Samba_ShareName", this.ShareName);
            this.AnonymousLogin = Preferences.Get("Samba_AnonymousLogin", this.AnonymousLogin);
            this.DomainName = Preferences.Get("Samba_DomainName", this.DomainName);
            this.Username = Preferences.Get("Samba_Username", this.Username);
            this.Password = SecureStorage.GetAsync("Samba_Password").Result ?? Preferences.Get("Samba_Password", this.Password);
            this.TimeOutSeconds = Preferences.Get("Samba_TimeOutSeconds", this.TimeOutSeconds);
            this.SelectedUser = FreshMvvm.FreshIOC.Container.Resolve<ISelectedUser>();
        }


        //this styles the cell header by changing the background and placing borders around header
        public void AddHeaderStyle()
        {
            var style = Workbook.Styles.Add("CustomHeaderStyle", Telerik.Windows.Documents.Spreadsheet.PropertySystem.CellStyleCategory.Custom, true);
            style.BeginUpdate();

            var border = new CellBorder(CellBorderStyle.Thin, new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Media.Colors.Black));
            style.LeftBorder = border;
            style.TopBorder = border;
            style.RightBorder = border;
            style.BottomBorder = border;

            var foreColor = new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Common.Model.ThemeColorType.Accent1, null);

            var backgroundColor = new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Media.Colors.LightGray);

            var fill = new PatternFill(PatternType.Solid, foreColor, backgroundColor);
            style.Fill = fill;

            style.HorizontalAlignment = RadHorizontalAlignment.Left;
            style.VerticalAlignment = RadVerticalAlignment.Center;
            style.ForeColor = new Telerik.Documents.Common.Model.ThemableColor(Telerik.Documents.Media.Colors.White);
            style.EndUpdate();
        }

        //disonnect the MS excel file
        public void Close()
        {
            try
            {
                if (SMB2Client != null)
                    SMB2Client.Disconnect();
            }
            catch { }
        }

        //throw an error that is retry safe
        public void ThrowError(Exception e, bool rethrow = true)
        {
            // The connection test runs without being awaited, so it never delays or blocks the
            // rethrow below.
            Task.Factory.StartNew(async () =>
            {
                //test the Excel API connection
                await this.TestConnection();
            });

            #region SAY NO MORE THAN ONCE EVERY X MINUTES
            // Notifications are limited to one per ErrorIdentifier every 15 minutes. This
            // dictionary is static, so the limit is shared by every instance that uses the same
            // identifier.
            if (!DisplayingErrorNotifications.ContainsKey(this.ErrorIdentifier) || (DateTime.Now - DisplayingErrorNotifications[this.ErrorIdentifier])?.TotalMinutes > 15)
            {
                if (!DisplayingErrorNotifications.ContainsKey(this.ErrorIdentifier)) 
                    DisplayingErrorNotifications.Add(this.ErrorIdentifier, DateTime.Now);
                else 
                    DisplayingErrorNotifications[this.ErrorIdentifier] = DateTime.Now; //update the dictionary entry

                CrossLocalNotifications.Current.Show($"{this.ExcelIdentifier} Export Error", e?.Message + " - " + e?.InnerException?.Message, this.ErrorIdentifier);
            }
            #endregion

            //if we want to trigger a resolutionless instance where the applicate retries
            //any import failing then rethrow
            if (rethrow) throw e;
        }

        //Clear banner?
        public void ClearError()
        {
            this.TriggerConnectionBanner(success: true);

            #region REMOVE BANNER 
            if (DisplayingErrorNotifications.ContainsKey(this.ErrorIdentifier))
                DisplayingErrorNotifications.Remove(this.ErrorIdentifier);

            if (this.SelectedUser != null)
            {
                var banner = this.SelectedUser?.CustomBanners?.FirstOrDefault(o => o.Identifier == this.ErrorIdentifier.ToString());
                if (banner != null)
                {
                    this.SelectedUser.CustomBanners.Remove(banner);
                    this.SelectedUser.UpdateBannerNotification();
                }
            }
            #endregion

            //clear system notification
            CrossLocalNotifications.Current.Cancel(this.ErrorIdentifier);
        }

        //this loads a file from the ip address
        public SMB2FileStore LoadShare()
        {
            //trim \ so we can change the root level folder to a share instead of file store item
            this.SetShareLocation();

            bool connected = false;

            //Start Task in a separate thread here
            try
            {
                // Connect itself has no timeout, so it is raced against a delay of TimeOutSeconds.
                // If the delay finishes first, the connection counts as failed.
                var cts = new CancellationTokenSource();
                Task<bool> task = Task.Run(() =>
                {
                    //try to conncet to the socket
                    return this.SMB2Client.Connect(System.Net.IPAddress.Parse(IPAddress), SMBTransportType.DirectTCPTransport);
                }, cts.Token);

                Task delayTask = Task.Delay(TimeSpan.FromSeconds(TimeOutSeconds), cts.Token);
                Task finishTask = Task.WhenAny(task, delayTask).ContinueWith(t =>
                {
                    try
                    {
                        //If delay Task finish first means task timeout 
                        if (!task.IsCompleted)
                        {
                            cts.Cancel();
                            throw new TimeoutException("Timeout waiting for method after " + TimeSpan.FromSeconds(TimeOutSeconds).ToString());
                        }
                        connected = task.Result;
                    }
                    finally
                    {
                        cts.Dispose();
                    }
                    return true;
                }, cts.Token);
                // If the token is cancelled or the timeout throws, reading Result throws. The
                // catch below turns that into the "Could not connect" error.
                var result = ((Task<bool>)finishTask).Result;
            }
            catch(Exception e) 
            { 
                this.ThrowError(new Exception($"Could not connect to {this.IPAddress}"));
            }
            if (!connected) this.ThrowError(new Exception($"Could not connect to {this.IPAddress}"));

            //attempt login to domain or anon
            var status = SMB2Client.Login(this.DomainName, this.Username, this.Password);
            if (status != NTStatus.STATUS_SUCCESS)
            {
                if (this.AnonymousLogin)
                    this.ThrowError(new Exception($"Authentication failed using anonymous credentials", new Exception(status.ToString())));
                else
                    this.ThrowError(new Exception($"Authentication failed using {this.DomainName} | {this.Username}", new Exception(status.ToString())));
            }

            //check that the share exists ('printer', 'reception', 'PacsTestData')
            var fileStore = SMB2Client.TreeConnect(this.ShareName, out status) as SMB2FileStore;
            if (fileStore == null)
            {
                this.ThrowError(new Exception("Could not find path " + this.ShareName));
            }

            return fileStore;
        }


        //strip shares name from the location
        public void SetShareLocation()
        {
            // This method runs only once per instance, because it overwrites ShareName. Running it
            // a second time would split the path that has already been shortened.
            if (this.shareLocationSet)
                return;

            this.shareLocationSet = true;
            var share = this.ShareName.Split(@"\");
            this.ShareName = share.FirstOrDefault();
            // For example, "DCMWL\x\y" gives ShareName "DCMWL" and ShareLocation "x\y\". A name
            // with no backslash leaves ShareLocation empty.
            this.ShareLocation = String.Join(@"\", share.Skip(1)) + (share.Length > 1 ? @"\" : "");
        }

        //save a backup copy of the excel file with updates if a change happens to the file
        public void SaveBackupFile(SMB2FileStore fileStore, byte[] data)
        {
            //one time load or create
            var handle = this.GetFileHandle(fileStore, checkFileClear: false, backupFile: true);

            //if client can save then save backup file
            this.SaveFile(fileStore, handle, data);

            //close the Excel file to let other people modify it
            var status = fileStore.CloseFile(handle);
        }

        //if a required file doesn't exist it should be created
        public void LoadOrCreateFileOnShare()
        {
            //load fileShare
            var fileStore = this.LoadShare();

            //get file handle
            var handle = this.GetFileHandle(fileStore);
            // A null handle means the daily rollover already recreated and populated the file.
            if (handle == null)
                return;

            byte[] fileData = null;
            try
            {
                //populate the excel file with appointments
                this.PopulateData();

                //get new Excel file to save
                fileData = this.ExportWorkbook();

                this.SaveFile(fileStore, handle, fileData);
            }
            catch (Exception e)
            {
                //re-throw the exception
                throw e;
            }
            finally
            {
                //close the Excel file to let other people modify it
                NTStatus status = fileStore.CloseFile(handle);

                //save a backup excel workbook with changes 
                if (fileData != null && fileData.Length > 0)
                    this.SaveBackupFile(fileStore, fileData);
            }
        }

        //retrieve the first available row with not populated info
        public int GetFirstAvailRow()
        {
            int RowCounter = 1;
            //skip headers
            bool finished = false;
            while (!finished)
            {
                // Row 0 holds the headers. The loop stops at the first row whose first column is
                // null or empty, and it assumes such a row exists.
                if (this.Worksheet.Cells[RowCounter, 0].GetValue().Value == null ||
                    this.Worksheet.Cells[RowCounter, 0].GetValue().Value.RawValue == "")
                    finished = true;
                else
                    RowCounter++;
            }
            return RowCounter;
        }

        //Call the populate data method that changes what is saved to the file
        public void PopulateData()
        {
            //start at next blank row
            int RowCounter = this.GetFirstAvailRow();

            //the kick off at the first blank row to populate the excel file info
            this.OnPopulate?.Invoke(this, RowCounter);
        }

        //save file to the Excel sheet as a backup
        public void SaveFile(SMB2FileStore fileStore, object handle, byte[] data)
        {
            if (data == null || data.Length == 0)
                throw new Exception("Export empty"); ;

            int numberOfBytesWritten;
            // The write starts at offset 0 and the file is then cut at the export's end, so a
            // shorter export leaves no old trailing bytes.
            NTStatus status = fileStore.WriteFile(out numberOfBytesWritten, handle, 0, data);
            if (status == NTStatus.STATUS_SUCCESS)
                status = fileStore.SetFileInformation(handle, new FileEndOfFileInformation { EndOfFile = data.Length });
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to write to file", new Exception(status.ToString())));
        }

        //export the workbook
        public byte[] ExportWorkbook()
        {
            byte[] data;
            using (var stream = new MemoryStream())
            {
                this.FormatProvider.Export(this.Workbook, stream);
                data = stream.ToArray();
            }
            return data;
        }

        //for testing delete the file and let it be created from scratch
        public void ClearExcelFile()
        {
            SMB2FileStore fileStore = this.LoadShare();
            this.DeleteFile(fileStore);

            this.LoadOrCreateFileOnShare();
        }

        //delete the excel file
        public void DeleteFile(SMB2FileStore fileStore, bool loadOrCreateFileshare = true)
        {
            //if share location is being used then ensure dir is created first
            if (!string.IsNullOrEmpty(this.ShareLocation))
                this.CreateDirIfNotExists(fileStore);

            FileStatus fileStatus;
            object handle;
            // DELETE access, with Delete included in the share access, is needed before the
            // delete-pending flag can be set. The file is removed when this handle is closed.
            NTStatus status = fileStore.CreateFile(out handle, out fileStatus, this.ShareLocation + this.ExcelfileName + ".xlsx", AccessMask.GENERIC_READ | AccessMask.GENERIC_WRITE | AccessMask.DELETE, 0, ShareAccess.Read | ShareAccess.Delete, CreateDisposition.FILE_OPEN_IF, CreateOptions.FILE_NON_DIRECTORY_FILE, null);
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to load file", new Exception(status.ToString())));

            FileDispositionInformation fdfi = new FileDispositionInformation();
            fdfi.DeletePending = true;
            status = fileStore.SetFileInformation(handle, fdfi);
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to delete file", new Exception(status.ToString())));

            //close the file! big mistake!
            fileStore.CloseFile(handle);

            //if we want to create the file after it is deleted
            if (loadOrCreateFileshare)
                this.LoadOrCreateFileOnShare();
        }

        //does record exist for particular patient?
        public int RecordExists(string patientDetails, int startRow)
        {
            //skip headers
            int RowCounter = 1;
            bool finished = false;
            while (!finished && RowCounter < startRow)
            {
                var cellval = this.Worksheet.Cells[RowCounter, 0].GetValue().Value;
                if (cellval != null && cellval.RawValue == patientDetails)
                    finished = true;
                else
                    RowCounter++;
            }
            // Only rows before startRow are searched. When no match is found, startRow is
            // returned, so the caller appends a new row there.
            return finished ? RowCounter : startRow;
        }

        //test the connection to the Excel API
        public virtual async Task<bool> TestConnection()
        {
            //is the local printing API enabled?
            if (!Preferences.Get("EnableLocalApi", false))
                return true;

            HttpClient httpClient = new HttpClient();
            httpClient.Timeout = TimeSpan.FromSeconds(3);
            HttpResponseMessage response = null;
            try
            {
                response = await httpClient.GetAsync($"http://{this.IPAddress}:43561/Modality/Test");
            }
            catch (Exception) { }

            this.TriggerConnectionBanner(response != null && response.IsSuccessStatusCode);
            return response != null && response.IsSuccessStatusCode;
        }

        public void TriggerConnectionBanner(bool success)
        {
            if (this.SelectedUser != null)
            {
                // This banner is separate from the ErrorIdentifier banner. It is added only once
                // and is removed on any successful test or ClearError.
                var banners = this.SelectedUser.CustomBanners.Where(o => o.Identifier == "UseLocalModalityApi").ToList();
                if (!success)
                {
                    if (banners.Count == 0)
                    {
                        Banner banner = new Banner() 
                        { 
                            Identifier = "UseLocalModalityApi", 
                            Icon = "\xf06a", 
                            Color = System.Drawing.Color.Red, 
                            Text = "Could not connect to Local API, ensure that you are connected to the correct Access Point (AP/ wifi) and in range" 
                        };
                        this.SelectedUser.CustomBanners.Add(banner);
                        this.SelectedUser.UpdateBannerNotification();
                    }
                }
                else
                {
                    if (banners.Count > 0)
                    {
                        foreach (var b in banners)
                            this.SelectedUser.CustomBanners.Remove(b);
                        this.SelectedUser.UpdateBannerNotification();
                    }
                }
            }
        }

        //get a handle to where the excel file should be saved
        //if the file has rolled over x days then it should be cleared
        public object GetFileHandle(SMB2FileStore fileStore, bool checkFileClear = true, bool backupFile = false)
        {
            //if share location is being used then ensure dir is created first
            if (!string.IsNullOrEmpty(this.ShareLocation))
                this.CreateDirIfNotExists(fileStore);

            FileStatus fileStatus;
            object handle;
            // The write handle allows only shared reads, so the same file cannot be opened for
            // writing by another handle until this one is closed. FILE_OPEN_IF opens an existing
            // workbook or creates an empty one, and the FILE_CREATED status is how a new file is
            // told apart.
            NTStatus status = fileStore.CreateFile(out handle, out fileStatus, this.ShareLocation + (backupFile ? this.ExcelfileNameBackup : this.ExcelfileName) + ".xlsx", AccessMask.GENERIC_READ | AccessMask.GENERIC_WRITE, 0, ShareAccess.Read, CreateDisposition.FILE_OPEN_IF, CreateOptions.FILE_NON_DIRECTORY_FILE, null);
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to open file", new Exception(status.ToString())));

            //if the file is brand New then save the file so any client can open it
            if (fileStatus == FileStatus.FILE_CREATED)
            {
                this.CreateExcelFileTemplate();

                //we cannot save until the template is created
                this.SaveFile(fileStore, handle, this.ExportWorkbook());
            }
            else
            {
                //retrieve file
                byte[] data;
                FileInformation fileInformation;

                //info about the file itself retrieve
                status = fileStore.GetFileInformation(out fileInformation, handle, FileInformationClass.FileStandardInformation);
                if (status != NTStatus.STATUS_SUCCESS)
                    this.ThrowError(new Exception("Failed to retrieve file information", new Exception(status.ToString())));
                FileStandardInformation information = (FileStandardInformation)fileInformation;

                //should the file be cleared daily
                if (this.ClearfileDaily && checkFileClear)
                {
                    //info about the file itself retrieve
                    FileInformation fileBasicInformation;
                    status = fileStore.GetFileInformation(out fileBasicInformation, handle, FileInformationClass.FileBasicInformation);
                    SetFileTime timeInf = ((FileBasicInformation)fileBasicInformation).LastWriteTime;

                    //backup the file and delete the rolled over workbook and return a new handle
                    if (timeInf.Time?.ToLocalTime() < DateTime.Now.Date)
                    {
                        // The data is read before the handle is closed. This read is needed
                        // because the audit copy has to hold the full contents of the workbook as
                        // it was on that day.
                        status = fileStore.ReadFile(out data, handle, 0, (int)information.EndOfFile);

                        //create audit trail directory
                        string auditDirectory = "";
                        var test = this.AuditShareName.Split(@"\");
                        // When AuditShareName holds a path after the share, only the part after
                        // the first backslash becomes a folder. The share segment itself is
                        // dropped. For example, "PATINFBUP\a\b" gives "a\b\ddMMyyyy\".
                        if (test.Length > 1)
                        {
                            auditDirectory = string.Join(@"\", this.AuditShareName.Split(@"\").ToList().Skip(1)) + @"\" + timeInf.Time.Value.ToLocalTime().ToString("ddMMyyyy") + @"\";
                        }
                        else
                        {
                            auditDirectory = timeInf.Time.Value.ToLocalTime().ToString("ddMMyyyy") + @"\";
                        }

                        // The audit copy goes through LoadShare, so it lands on ShareName, which
                        // is the same share as the live file. AuditShareName only adds folder
                        // names.
                        this.CreateFile(data, this.ExcelfileName + ".xlsx", auditDirectory);

                        fileStore.CloseFile(handle);

                        // DeleteFile opens the file again for deletion and, by default, calls
                        // LoadOrCreateFileOnShare. That call builds and populates a new daily
                        // file, so the caller gets null back and stops.
                        this.DeleteFile(fileStore);
                        // Callers must treat null as "already handled elsewhere" and must not
                        // write through this handle.
                        return null; //the old handle is not available as we need to start with a new file so reload
                    }
                }

                status = fileStore.ReadFile(out data, handle, 0, (int)information.EndOfFile);

                if (status != NTStatus.STATUS_SUCCESS)
                    this.ThrowError(new Exception("Failed to read file", new Exception(status.ToString())));

                //Test the file can be opened and read
                try
                {
                    //We need to open the workbook to ensure it can be read before editing
                    using (Stream stream = new MemoryStream(data))
                    {
                        this.Workbook = this.FormatProvider.Import(stream);
                    }
                    this.Worksheet = this.Workbook.Worksheets.FirstOrDefault();
                }
                catch
                {
                    // Only the main file falls back to the backup copy. A backup that cannot be
                    // read leaves the workbook as it is and returns its handle as normal.
                    if (!backupFile)
                    {
                        //ensure that the last priority to save was from the client
                        //complicating this further, these notes are manipulated by the digital client to sync with the paper based
                        FileStatus f_status;
                        object backupHandle;
                        // FILE_OPEN fails rather than creating a file, so an empty backup is never
                        // made here. If no usable backup exists, the damaged main file is deleted
                        // and the method calls itself to start from a fresh template.
                        NTStatus save_status = fileStore.CreateFile(out backupHandle, out f_status, this.ShareLocation + this.ExcelfileNameBackup + ".xlsx", AccessMask.GENERIC_READ | AccessMask.GENERIC_WRITE, 0, ShareAccess.Read, CreateDisposition.FILE_OPEN, CreateOptions.FILE_NON_DIRECTORY_FILE, null);
                        if (save_status != NTStatus.STATUS_SUCCESS || f_status != FileStatus.FILE_OPENED)
                        {
                            fileStore.CloseFile(handle);
                            this.DeleteFile(fileStore, loadOrCreateFileshare: false);

                            // The call to GetFileHandle recreates the main file. DeleteFile was
                            // told not to repopulate it, so the caller keeps control of the handle
                            // it gets back.
                            return this.GetFileHandle(fileStore);
                        }
                        else
                        {
                            byte[] backupData;
                            FileInformation backupFileInformation;
                            status = fileStore.GetFileInformation(out backupFileInformation, backupHandle, FileInformationClass.FileStandardInformation);
                            FileStandardInformation backupFileInfo = (FileStandardInformation)backupFileInformation;
                            status = fileStore.ReadFile(out backupData, backupHandle, 0, (int)backupFileInfo.EndOfFile);
                            if (status != NTStatus.STATUS_SUCCESS)
                                this.ThrowError(new Exception("Failed to read file", new Exception(status.ToString())));

                            try
                            {
                                using (Stream stream = new MemoryStream(backupData))
                                {
                                    this.Workbook = this.FormatProvider.Import(stream);
                                }
                                this.Worksheet = this.Workbook.Worksheets.FirstOrDefault();

                                // The contents of the backup are written over the damaged main
                                // file at offset 0. If the backup is shorter, bytes from the old
                                // file stay beyond its end.
                                this.SaveFile(fileStore, handle, this.ExportWorkbook());

                                //close the file handle so we do not lock any other processes
                                fileStore.CloseFile(backupHandle);
                            }
                            catch (Exception ex)
                            {
                                // If the backup is also unreadable, both deletes target
                                // ExcelfileName, so only the main file is removed here. The method
                                // then calls itself and rebuilds that file from the template.
                                fileStore.CloseFile(handle);
                                this.DeleteFile(fileStore, loadOrCreateFileshare: false);

                                fileStore.CloseFile(backupHandle);
                                this.DeleteFile(fileStore, loadOrCreateFileshare: false);

                                return this.GetFileHandle(fileStore);
                            }
                        }
                    }
                }
            }

            return handle;
        }

        //create file manually
        public bool CreateFile(byte[] data, string fileName, string overrideDir = "")
        {
            //load the file share 
            var fileStore = this.LoadShare();

            //if share location is being used then ensure dir is created first
            if (!string.IsNullOrEmpty(overrideDir))
                this.CreateDirIfNotExists(fileStore, overrideDir);

            //Attempt to create a file
            FileStatus fileStatus;
            object handle;
            NTStatus status = fileStore.CreateFile(out handle, out fileStatus, (string.IsNullOrEmpty(overrideDir) ? this.ShareLocation : overrideDir) + fileName, AccessMask.GENERIC_READ | AccessMask.GENERIC_WRITE, 0, ShareAccess.Read, CreateDisposition.FILE_OPEN_IF, CreateOptions.FILE_NON_DIRECTORY_FILE, null);
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to open file", new Exception(status.ToString())));

            this.SaveFile(fileStore, handle, data);

            //close the file handle so we do not lock any other processes
            fileStore.CloseFile(handle);
            return true;
        }

        private void CreateDirIfNotExists(SMB2FileStore fileStore, string overrideDir = "", bool checkPreviousFolders = true)
        {
            var inputDir = string.IsNullOrEmpty(overrideDir) ? this.ShareLocation : overrideDir;

            var dirParts = inputDir.Split(@"\");
            string dirTest = dirParts[0];

            // The code creates each parent first, from the top level down. For example, "a\b"
            // opens "a" and then "a\b". The recursive calls pass false, so those calls open only
            // one level each.
            if (dirParts.Length > 1 & checkPreviousFolders)
            {
                CreateDirIfNotExists(fileStore, dirTest, checkPreviousFolders: false);
                foreach (string item in dirParts.Skip(1))
                {
                    dirTest = dirTest + @"\" + item;
                    CreateDirIfNotExists(fileStore, dirTest, checkPreviousFolders: false);
                }
            }

            FileStatus fileStatus;
            object handle;
            NTStatus status = fileStore.CreateFile(out handle, out fileStatus, string.IsNullOrEmpty(overrideDir) ? this.ShareLocation : overrideDir, AccessMask.GENERIC_READ | AccessMask.GENERIC_WRITE, 0, ShareAccess.Read, CreateDisposition.FILE_OPEN_IF, CreateOptions.FILE_DIRECTORY_FILE, null);
            if (status != NTStatus.STATUS_SUCCESS)
                this.ThrowError(new Exception("Failed to open dir", new Exception(status.ToString())));

            fileStore.CloseFile(handle);
        }
    }
}
