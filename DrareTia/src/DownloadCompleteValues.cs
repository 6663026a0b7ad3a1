/*
 * Carries the final byte counts of a finished download, with its progress fixed at complete.
 */
namespace DrareTia
{
    public class DownloadCompleteValues
    {
        public long FileLength { get; set; }
        public long DownloadedLength { get; set; }
        /// <summary>
        /// Always 100, whatever the two lengths hold.
        /// </summary>
        public int ProgressPercentage { get => 100; }
        public float Speed { get => 0; }
        public long TimeLeft { get => 0; }


    }
}
