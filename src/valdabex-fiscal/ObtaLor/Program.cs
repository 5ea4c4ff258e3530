/*
 * Runs a software update from command-line settings: it ends a running program, downloads a zip
 * archive, unpacks it into a dated temp folder, backs up the files it will replace, copies the new
 * files into the destination folder and then starts a follow-up program. Load shows the form and
 * starts the background worker, which calls each step in turn; unpackCommandline must run before
 * preDownload, since the folder paths are built from destinationFolder. Download progress flows
 * from webdata's static event to Bytesdownloaded, then through ReportProgress to
 * bw_ProgressChanged on the UI thread. moveFiles sets fiscalUpdated and updaterUpdated, which
 * postDownload turns into arguments.
 */
namespace ObtaLor {
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Ionic.Zip;

    public partial class ObtaLor : Form {
        /// <summary>
        /// Starts true and is cleared only by unpackCommandline when the command line has no '|'.
        /// Load reads it before the worker has parsed anything, so at that point it is still true.
        /// </summary>
        bool called = true;

        /// <summary>
        /// Set by preDownload to a dated subfolder of the updates folder, with a trailing
        /// backslash.
        /// </summary>
        String tempDownloadFolder = "";
        String processToEnd = "";
        String downloadFile = "";
        String URL = "";
        String destinationFolder = "";
        String updateFolder = "";
        String backupFolder = "";
        String postProcessFile = "";
        String postProcessCommand = "";

        [STAThread]
        static void Main() {
            Application.Run(new ObtaLor());
        }

        public ObtaLor() {
            this.InitializeComponent();
            this.radProgressBar1.ShowProgressIndicators = true;
        }

        private void ObtaLor_Load(object sender, EventArgs e) {
            this.Hide();

            // Load runs before the worker, so this check passes and the worker always starts; the
            // worker itself handles a missing '|' by skipping the update and closing.
            if (called == true) {
                this.WindowState = FormWindowState.Normal;
                this.Show();
                bw.WorkerSupportsCancellation = true;
                bw.RunWorkerAsync();
            }
        }

        private void backgroundWorker(object sender, DoWorkEventArgs e) {

            // Fills URL, downloadFile, destinationFolder and the other settings that every later
            // step reads.
            unpackCommandline();

            if (called == true) {
                preDownload();

                SetLabel(line1, "در حال بستن " + processToEnd);
                System.Threading.Thread.Sleep(1000);
                try {
                    Process[] PHandle = Process.GetProcesses();
                    foreach (Process PH in PHandle) {
                        // Only a process whose name equals processToEnd and whose executable path
                        // equals the postProcess value is killed.
                        if (PH.ProcessName == processToEnd) { if (PH.MainModule.FileName == postProcessFile) PH.Kill(); } // یک برنامه کامل می بندد
                    }
                }
                catch (Exception Exp) { }

                // The handler runs on this worker thread, because downloadFromWeb raises the event
                // synchronously.
                webdata.bytesDownloaded += Bytesdownloaded;

                if (webdata.downloadFromWeb(URL, downloadFile, tempDownloadFolder) == true) {
                    SetLabel(line1, "در حال استخراج فایل فشرده ...");
                    System.Threading.Thread.Sleep(1000);
                    unZip(tempDownloadFolder + downloadFile, tempDownloadFolder);
                    SetLabel(line1, "در حال پشتیبان گیری از فایل ها ...");
                    System.Threading.Thread.Sleep(1000);
                    // Clearing the backup folder first matters because backupFiles copies without
                    // overwrite, so a leftover file of the same name would make the copy throw.
                    emptyDirectory(backupFolder); 
                    backupFiles(tempDownloadFolder, destinationFolder, backupFolder);
                    SetLabel(line1, "در حال انتقال فایل ها ...");
                    System.Threading.Thread.Sleep(1000);
                    moveFiles(tempDownloadFolder, destinationFolder);
                }
                else {
                    SetLabel(line1, "خطا در دریافت نسخه جدید");
                    System.Threading.Thread.Sleep(1000);
                }
                SetLabel(line1, "در حال حذف فایل های موقت ...");
                System.Threading.Thread.Sleep(1000);
                // Runs whether or not the download succeeded, so the temp folder, including the
                // archive, is always removed.
                wrapUp();

                if (postProcessFile != "") { postDownload(); }
            }
            Close();
        }

        private delegate void SetLabelCallback(Label label, String text);
        /// <summary>
        /// When called off the UI thread, SetLabel invokes itself on the label's thread, and that
        /// second call takes the else branch.
        /// </summary>
        public void SetLabel(Label label, String text) {
            if (label.InvokeRequired == true) {
                SetLabelCallback d = new SetLabelCallback(SetLabel);
                label.Invoke(d, new object[] { label, text });
            }
            else {
                label.Text = text;
                label.Refresh();
                this.Invalidate();
            }
        }

        private void unpackCommandline() {
            string line = "";
            // Arguments are joined with no separator, so the executable path ends up in front of
            // the first '|'.
            foreach (string arg in Environment.GetCommandLineArgs()) {
                line = line + arg;
            }

            if (line.IndexOf('|') == -1) { called = false; Close(); }

            // Index 0 is whatever precedes the first '|', so keys sit at odd indexes and values
            // follow them. For example, "app.exe|URL|u|downloadFile|a.zip" gives SI=1 → URL="u"
            // and SI=3 → downloadFile="a.zip".
            for (int SI = 1; SI < line.Split('|').GetLength(0); SI = SI + 2) {
                if (line.Split('|')[SI] == "downloadFile") { downloadFile = line.Split('|')[SI + 1]; }
                if (line.Split('|')[SI] == "URL") { URL = line.Split('|')[SI + 1]; }
                if (line.Split('|')[SI] == "destinationFolder") { destinationFolder = line.Split('|')[SI + 1]; }
                if (line.Split('|')[SI] == "processToEnd") { processToEnd = line.Split('|')[SI + 1]; }
                if (line.Split('|')[SI] == "postProcess") { postProcessFile = line.Split('|')[SI + 1]; }
                // Every "command" key adds " /value", so two of them, x and y, give " /x /y".
                if (line.Split('|')[SI] == "command") { postProcessCommand = postProcessCommand + " /" + line.Split('|')[SI + 1]; }
            }
        }

        private void preDownload() {
            // These concatenations assume destinationFolder has no trailing backslash.
            updateFolder = destinationFolder + "\\updates\\";
            backupFolder = destinationFolder + "\\backup\\";
            if (Directory.Exists(updateFolder) == false) Directory.CreateDirectory(updateFolder);
            if (Directory.Exists(backupFolder) == false) Directory.CreateDirectory(backupFolder);

            tempDownloadFolder = updateFolder + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "\\";
            // Deleting and recreating the folder ensures that a second run on the same day starts
            // with an empty folder.
            if (Directory.Exists(tempDownloadFolder) == true) Directory.Delete(tempDownloadFolder, true);
            Directory.CreateDirectory(tempDownloadFolder);

        }

        private void Bytesdownloaded(ByteArgs e) {
            radProgressBar1.Maximum = e.total;
            // e.downloaded is the size of the latest chunk, so it is added to the bar's value. For
            // a 3000-byte file read as 1024, 1024 and 952 bytes, the reports are 1024, 2048 and
            // 3000. The final event passes downloaded = total, which overshoots the maximum and
            // selects the completion message.
            if (radProgressBar1.Value1 + e.downloaded <= radProgressBar1.Maximum) {
                // ProgressPercentage carries an absolute byte count here, not a percentage,
                // because Maximum is the total size.
                bw.ReportProgress(radProgressBar1.Value1 + e.downloaded);
                this.SetLabel(line1, "در حال دریافت نسخه جدید ...");
            }
            else {
                this.SetLabel(line1, ".دریافت اطلاعات با موفقیت پایان یافت");
            }
            this.Invalidate();
        }

        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises ProgressChanged on the thread that started it, so the bar is
            // updated on the UI thread.
            radProgressBar1.Value1 = e.ProgressPercentage;
        }

        private  void unZip(String file, String unZipTo) {
            try {
                // Any failure while reading or extracting is caught and ignored, and the update
                // carries on with whatever the temp folder holds.
                using (ZipFile z = ZipFile.Read(file)) {
                    z.ExtractAll(unZipTo);
                }
            } catch (Exception Exp) { }
        }

        /// <summary>
        /// Paths are joined by plain concatenation, so folder arguments are expected to end with a
        /// backslash, and each recursive call appends one.
        /// </summary>
        private void backupFiles(String TempDlFolder, String DstFolder, String BackFolder) {
            DirectoryInfo dirB = new DirectoryInfo(BackFolder);            
            DirectoryInfo dirA = new DirectoryInfo(TempDlFolder);
            FileInfo[] files = dirA.GetFiles();

            foreach (FileInfo file in files) {
                // Only destination files that the update will replace are backed up; new files
                // have nothing to save.
                if (File.Exists(DstFolder + file.Name) == true)
                    File.Copy(DstFolder + file.Name, BackFolder + file.Name);
            }

            DirectoryInfo[] dirinfo = new DirectoryInfo(TempDlFolder).GetDirectories();
            foreach (DirectoryInfo info in dirinfo) {
                // Recursion happens only where the destination already has this subfolder, and the
                // matching backup subfolder is created first.
                if (Directory.Exists(DstFolder + info.Name) == true) {
                    dirB.CreateSubdirectory(info.Name);
                    backupFiles(TempDlFolder + info.Name + "\\", DstFolder + info.Name + "\\", BackFolder + info.Name + "\\");
                }
            }

        }

        private void moveFiles(String TempDlFolder, String DstFolder) {
            DirectoryInfo dirB = new DirectoryInfo(DstFolder);
            DirectoryInfo dirA = new DirectoryInfo(TempDlFolder);
            FileInfo[] files = dirA.GetFiles();

            // The test covers the whole temp path, so any segment containing "ObtaLor" makes every
            // file in this folder be written as name.Updated next to the original instead of over
            // it.
            if (TempDlFolder.Contains("ObtaLor") == false) {
                foreach (FileInfo file in files) {
                    // Skips the downloaded archive itself, which sits in the top temp folder.
                    if (file.Name != downloadFile) {
                        File.Copy(TempDlFolder + file.Name, DstFolder + file.Name, true);
                        fiscalUpdated = true;
                    }
                }
            }
            else {
                foreach (FileInfo file in files) {
                    File.Copy(TempDlFolder + file.Name, DstFolder + file.Name + ".Updated", true);
                    updaterUpdated = true;
                }
            }

            DirectoryInfo[] dirinfo = new DirectoryInfo(TempDlFolder).GetDirectories();
            // Missing destination subfolders are created before the recursion, so new folders in
            // the update are copied in as well.
            foreach (DirectoryInfo info in dirinfo) {
                if (Directory.Exists(DstFolder + info.Name) == false)
                    dirB.CreateSubdirectory(info.Name);
                moveFiles(TempDlFolder + info.Name + "\\", DstFolder + info.Name + "\\");
            }
        }

        private void postDownload() {
            // With commands x and y and only fiscalUpdated set, the arguments become ` /x /y"
            // ValdabexFiscal Updated"`.
            postProcessCommand = postProcessCommand + "\"";
            if (fiscalUpdated == true) postProcessCommand = postProcessCommand + " ValdabexFiscal Updated";
            if (updaterUpdated == true) postProcessCommand = postProcessCommand + " ObtaLor Updated";
            postProcessCommand = postProcessCommand + "\"";
            
            ProcessStartInfo PSI = new ProcessStartInfo();
            PSI.FileName = postProcessFile;
            PSI.Arguments = postProcessCommand;

            Process.Start(PSI);
        }

        private void wrapUp() {
            if (Directory.Exists(tempDownloadFolder) == true) Directory.Delete(tempDownloadFolder, true);
        }

        /// <summary>
        /// Deletes all files and subfolders but keeps the folder itself, so backup holds only this
        /// run's copies.
        /// </summary>
        private void emptyDirectory(String directory) {
            DirectoryInfo dirB = new DirectoryInfo(directory);
            FileInfo[] F = dirB.GetFiles();
            foreach (FileInfo f in F) { f.Delete(); }

            DirectoryInfo[] D = dirB.GetDirectories();
            foreach (DirectoryInfo d in D) { d.Delete(true); }
        }
    }

    class ByteArgs {
        /// <summary>
        /// Size of the latest chunk, except in the first event (0) and the last one (equal to
        /// total).
        /// </summary>
        public int downloaded;
        public int total;
    }

    class webdata {
        public delegate void BytesDownloadedEventHandler(ByteArgs e);

        /// <summary>
        /// Static, so one subscription serves every call and handlers run on the downloading
        /// thread.
        /// </summary>
        public static event BytesDownloadedEventHandler bytesDownloaded;

        /// <summary>
        /// Returns true only after the whole response has been buffered in memory and written to
        /// targetFolder + file. Any exception yields false.
        /// </summary>
        public static bool downloadFromWeb(String URL, String file, String targetFolder) {
            try {
                byte[] newFileData = new byte[0];
                {
                    WebRequest webReq = WebRequest.Create(URL);
                    WebResponse webResponse = webReq.GetResponse();

                    Stream responseStream = webResponse.GetResponseStream();

                    byte[] bBuffer = new byte[1024];
                    int intBytesRead;

                    // ContentLength is cast to int and passed on as total to every event.
                    int entireSize = (int)webResponse.ContentLength;

                    ByteArgs evtArgs = new ByteArgs();
                    evtArgs.downloaded = 0;
                    evtArgs.total = entireSize;
                    // The first event carries downloaded = 0, so the handler can set the maximum
                    // before any bytes arrive.
                    if (bytesDownloaded != null) bytesDownloaded(evtArgs);

                    MemoryStream memoryStream = new MemoryStream();

                    while (true) {
                        intBytesRead = responseStream.Read(bBuffer, 0, bBuffer.Length);
                        if (intBytesRead == 0) {
                            evtArgs.total = entireSize;
                            evtArgs.downloaded = entireSize;
                            if (bytesDownloaded != null) bytesDownloaded(evtArgs);
                            break;
                        }

                        memoryStream.Write(bBuffer, 0, intBytesRead);

                        evtArgs.downloaded = intBytesRead;
                        evtArgs.total = entireSize;
                        if (bytesDownloaded != null) bytesDownloaded(evtArgs);                        
                    }
                    newFileData = memoryStream.ToArray();

                    responseStream.Close();
                    memoryStream.Close();
                }

                // FileMode.Create overwrites any file of the same name already in the target
                // folder.
                FileStream fs = new FileStream(targetFolder + file, FileMode.Create);
                fs.Write(newFileData, 0, newFileData.Length);
                fs.Close();
                return true;
            } catch (Exception Exp) { return false; }
        }


    }

    class updateActions {
    }
}
