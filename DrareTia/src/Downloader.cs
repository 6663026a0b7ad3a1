using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace DrareTia
{
    public class Downloader
    {
        public string Url;
        public string FilePath;
        private FileStream file;
        
        private bool Stop = true;


        private long FileSize;
        private ProgressValues Progress;
        private DownloadCompleteValues completevalues;
        private Stream stream;
        public event EventHandler<ProgressValues> OnProgressChange = delegate { };
        public event EventHandler<string> OnError = delegate { };
        public event EventHandler<DownloadCompleteValues> OnComplete = delegate { };

        /// <summary>
        /// Bool returns if downloader is working or not, work means method is called and didnt indicated something to show its done, new or paused
        /// </summary>
        public bool IsDownloaderWorking
        {
            get
            {
                return !Stop;
            }
        }

        /// <summary>
        /// Timeout of request and downloading
        /// </summary>
        public int TimeOut = 10000;

        /// <summary>
        /// Stops downloading if working
        /// </summary>
        public void StopDownloading()
        {
            Stop = true;
        }
        /// <summary>
        /// Starts downloading file async from Url to FilePath
        /// </summary>
        public void DownloadFileAsync()
        {
            completevalues = new DownloadCompleteValues();
            Progress = new ProgressValues();
            // An existing file is opened for append so new bytes follow the partial data already
            // saved.
            if (File.Exists(this.FilePath))
            {
                file = new FileStream(this.FilePath, FileMode.Append, FileAccess.Write);
            }
            else
            {
                file = new FileStream(this.FilePath, FileMode.Create, FileAccess.Write);
            }
            Stop = false; // Sets this to false, now prog can be stopped
            long ExistingFileLength = 0;
            
            if (File.Exists(this.FilePath))
                ExistingFileLength = new FileInfo(this.FilePath).Length;



            try
            {
                // Creating and modifying request options
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(this.Url);
                request.AllowAutoRedirect = true;
                request.ContinueTimeout = 15 * 1000;
                request.KeepAlive = true;
                request.Proxy = null; // Puting this to null speeds up request
                request.Timeout = this.TimeOut;
                // The range starts at the bytes already on disk, so a 700-byte partial file asks
                // the server for byte 700 onward; a 206 reply is then appended to the existing
                // file.
                request.AddRange(ExistingFileLength);

                // Gettin response
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                bool updater = true;
                // Error statuses normally make GetResponse throw a WebException, so these checks
                // only catch replies that come back without one.
                if (response.StatusCode != HttpStatusCode.Unauthorized && response.StatusCode != HttpStatusCode.RequestTimeout && response.StatusCode != HttpStatusCode.NotFound)
                {
                    
                    Thread Updater = new Thread(() =>
                    {
                        // Updater will increase downloaded length variable with streams, it does it all time 
                        try
                        {
                            Stopwatch stopwatch = new Stopwatch();
                            stopwatch.Start();

                            while (updater)
                            {
                                // Progress is read from the file length on disk rather than from
                                // the copy loop, so it trails by whatever the file stream still
                                // buffers.
                                long DownloadedLength = new FileInfo(this.FilePath).Length;


                                Progress.DownloadedLength = DownloadedLength;
                                Progress.FileLength = FileSize;
                                // Speed counts every byte on disk, including those from an earlier
                                // session, so after a resume it starts high; at 0 seconds elapsed
                                // it is infinite.
                                Progress.Speed = DownloadedLength / (float)stopwatch.Elapsed.TotalSeconds;
                                // With FileSize 2000 and 500 bytes on disk this gives 25; if
                                // FileSize is 0 the float division yields NaN and the cast result
                                // is undefined.
                                Progress.ProgressPercentage = (int)(((float)DownloadedLength / (float)FileSize) * 100);
                                long NonDownloadedLength = FileSize - DownloadedLength;
                                // Speed of zero makes this division infinite, so TimeLeft is
                                // meaningless until some bytes arrive.
                                Progress.TimeLeft = (long)(NonDownloadedLength / Progress.Speed);
                                // Progress Change occurs
                                OnProgressChange(this, Progress);


                                // The download thread sees the stop between two reads and
                                // closes the streams itself; closing them here, under its pending
                                // read, lets that read hand back bytes that are not the file's.
                                if (Stop)
                                {
                                    stopwatch.Stop();
                                    break;
                                }

                                // Progress events fire about every 120 ms.
                                Thread.Sleep(20 * 6);
                            }
                            stopwatch.Stop();
                        }
                        catch { }


                    });
                    Updater.IsBackground = true;

                    Thread DownloadMgr = new Thread(() =>
                    {
                        // with this thread we not make Downloader wait for download to be complete to return values
                        try
                        {
                            // ContentLength is only the remaining part on a 206 reply, so the
                            // existing length is added; on a 200 reply it is the whole file.
                            FileSize = ExistingFileLength + response.ContentLength;
                            if (response.StatusCode == HttpStatusCode.PartialContent)
                            {
                                Progress.Resumable = true;
                                Progress.FileLength = FileSize;
                                Progress.DownloadedLength = ExistingFileLength;
                                OnProgressChange(this, Progress);

                            }
                            else
                            {
                                // Server doesnt have partial content so we make size of file 0 again as download wont be resumable
                                // It will open progress change event only to tell that download is not resumable, not the other time cause that bandwidth will be wasted
                                ExistingFileLength = 0;
                                FileSize = response.ContentLength;
                                Progress.Resumable = false;
                                Progress.FileLength = FileSize;
                                Progress.DownloadedLength = ExistingFileLength;
                                // Without partial content the server sends the whole file, so
                                // appending would duplicate the first bytes; the file is recreated
                                // empty instead.
                                this.file.Dispose();
                                File.Delete(this.FilePath);
                                this.file = new FileStream(this.FilePath, FileMode.Create, FileAccess.Write);
                                OnProgressChange(this, Progress);

                            }
                            // Starting updater that keeps Downloaded length variable updated
                            Updater.Start();
                            // Coping one stream to another until it ends or the download is
                            // stopped; a stop ends in OnError
                            stream = response.GetResponseStream();
                            byte[] buffer = new byte[81920];
                            int read;
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0 && !Stop)
                                file.Write(buffer, 0, read);
                            if (Stop)
                                throw new IOException("The download was stopped");
                            // Closing streams
                            stream.Close();
                            response.Close();
                            file.Close();
                            // The updater loop ends on its next pass, so at most one more progress
                            // event follows.
                            updater = false;
                            // The pause lets the updater finish its final pass before OnComplete
                            // is raised.
                            Thread.Sleep(3000);
                            completevalues.FileLength = FileSize;
                            completevalues.DownloadedLength = FileSize;
                            OnComplete(this, completevalues);
                            // State that Downloader not working
                            Stop = true;
                        }
                        catch (Exception e)
                        {
                            // Closing streams
                            if (file != null)
                                file.Close();
                            if (stream != null)
                                stream.Close();
                            response.Close();
                            Stop = true;
                            OnError(this, e.Message);

                        }
                    });
                    // Background threads do not keep the process alive, so an unfinished download
                    // ends with the application.
                    DownloadMgr.IsBackground = true;
                    DownloadMgr.Start();
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                OnError(this, "Unauthorized");
                
                else if (response.StatusCode == HttpStatusCode.RequestTimeout)
                    OnError(this, "Request time out");
                else if (response.StatusCode == HttpStatusCode.NotFound)
                    OnError(this, "Not found");
                else
                    OnError(this, response.StatusDescription);
            }
            catch (WebException e)
            {
                file.Close();
                Stop = true;
                OnError(this, e.Message);
            }
        }

        /// <summary>
        /// Returns filesize variable in byte
        /// </summary>
        /// <returns>Long</returns>
        public long GetFileSize()
        {
            // Holds 0 until the response has been handled on the download thread.
            return FileSize;
        }

        /// <summary>
        /// Returns progress percentage, this may be useful to update your progress bar, 
        /// but i recommend you to handle ProgressChangeEvent to download progress and other details,  this function wont do anything, it returns current variable
        /// </summary>
        /// <returns></returns>
        public int ProgressPercent()
        {
            return Progress.ProgressPercentage;
        }

        /// <summary>
        /// Starts resume download, it just calls DownloadFileAsync
        /// </summary>
        public void ResumeDownload()
        {
            // Resuming relies only on the file left on disk and the range request built from its
            // length.
            DownloadFileAsync();
        }

    }
}
