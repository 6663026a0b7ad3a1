namespace DrareTia
{
    public class ProgressValues
    {
        /// <summary>
        /// Estimated file length, it is only seted after response is handled so be informed it wont be 0 after download starts but after some seconds
        /// </summary>
        public long FileLength {get; set;}


        /// <summary>
        /// Length that is already downloaded, its value is adjusted with updater thread after file downloading has started,that means thread with time 120ms it calculates downloaded length
        /// and adjust DownloadedLength variable, i recommend not to store download length as 0
        /// </summary>
        public long DownloadedLength {get; set;}
        
        /// <summary>
        /// Progress percentage is measured by dividing file length and downloaded length
        /// </summary>


        public int ProgressPercentage {get; set;}
        
        /// <summary>
        /// Resumable ensures if progress can be resumed or not
        /// </summary>

        public bool Resumable {get; set;}

        /// <summary>
        /// Download speed in byte per seconds
        /// </summary>
        public float Speed {get; set;}

        /// <summary>
        /// Time left to finish download in seconds, to make it pretty and better comprehensible i recommend you to calculate it to some readable form with TimeSpan
        /// </summary>

        public long TimeLeft {get; set;}
        
    }
}
