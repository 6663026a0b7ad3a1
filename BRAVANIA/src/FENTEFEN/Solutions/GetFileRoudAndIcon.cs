using System;

namespace BRAVANIA.FENTEFEN.Solutions
{
    /// <summary>
    /// Maps a file extension to a category name and to the icon asset for that category.
    /// </summary>
    public class GetFileRoudAndIcon
    {
        /// <summary>
        /// Expects the extension without its leading dot, since "jpg" matches but ".jpg" falls
        /// through to "File".
        /// </summary>
        public static string GetFileRoud(string extention)
        {
            string fileRoud;

            // Lower-casing makes the match case-insensitive, so "MP4" and "mp4" give the same
            // result; a null extension throws here.
            switch (extention.ToLower())
            {
                case "jpg":
                    fileRoud = "Image";
                    break;
                case "png":
                    fileRoud = "Image";
                    break;
                case "bmp":
                    fileRoud = "Image";
                    break;
                case "psd":
                    fileRoud = "Image";
                    break;
                case "tga":
                    fileRoud = "Image";
                    break;
                case "tif":
                    fileRoud = "Image";
                    break;
                case "gif":
                    fileRoud = "Image";
                    break;
                case "heic":
                    fileRoud = "Image";
                    break;
                case "ai":
                    fileRoud = "Image";
                    break;
                case "xd":
                    fileRoud = "Image";
                    break;
                case "svg":
                    fileRoud = "Image";
                    break;

                case "mp3":
                    fileRoud = "Music";
                    break;
                case "mid":
                    fileRoud = "Music";
                    break;
                case "ogg":
                    fileRoud = "Music";
                    break;
                case "wav":
                    fileRoud = "Music";
                    break;
                case "wma":
                    fileRoud = "Music";
                    break;
                case "aif":
                    fileRoud = "Music";
                    break;
                case "flac":
                    fileRoud = "Music";
                    break;
                case "m3u":
                    fileRoud = "Music";
                    break;
                case "m4a":
                    fileRoud = "Music";
                    break;
                // Every extension listed from here down returns "Video", including "srt", "swf",
                // "ts" and "vid".
                case "3gp":
                    fileRoud = "Video";
                    break;
                case "avi":
                    fileRoud = "Video";
                    break;
                case "flv":
                    fileRoud = "Video";
                    break;
                case "m4v":
                    fileRoud = "Video";
                    break;
                case "mov":
                    fileRoud = "Video";
                    break;
                case "mp4":
                    fileRoud = "Video";
                    break;
                case "mpg":
                    fileRoud = "Video";
                    break;
                case "srt":
                    fileRoud = "Video";
                    break;
                case "swf":
                    fileRoud = "Video";
                    break;
                case "ts":
                    fileRoud = "Video";
                    break;
                case "mkv":
                    fileRoud = "Video";
                    break;
                case "wmv":
                    fileRoud = "Video";
                    break;
                case "vid":
                    fileRoud = "Video";
                    break;
                // Any unlisted or empty extension becomes the generic "File" category.
                default:
                    fileRoud = "File";
                    break;
            }
            return fileRoud;
        }
        /// <summary>
        /// Must list the same extensions as GetFileRoud, or a file would show a category that does
        /// not match its icon.
        /// </summary>
        public static string GetFileIcon(string extention)
        {
            string iconAddress;
            switch (extention.ToLower())
            {
                case "jpg":
                    iconAddress = "ic_image.svg";
                    break;
                case "png":
                    iconAddress = "ic_image.svg";
                    break;
                case "bmp":
                    iconAddress = "ic_image.svg";
                    break;
                case "psd":
                    iconAddress = "ic_image.svg";
                    break;
                case "tga":
                    iconAddress = "ic_image.svg";
                    break;
                case "tif":
                    iconAddress = "ic_image.svg";
                    break;
                case "gif":
                    iconAddress = "ic_image.svg";
                    break;
                case "heic":
                    iconAddress = "ic_image.svg";
                    break;
                case "ai":
                    iconAddress = "ic_image.svg";
                    break;
                case "xd":
                    iconAddress = "ic_image.svg";
                    break;
                case "svg":
                    iconAddress = "ic_image.svg";
                    break;



                case "mp3":
                    iconAddress = "ic_music.svg";
                    break;
                case "mid":
                    iconAddress = "ic_music.svg";
                    break;
                case "ogg":
                    iconAddress = "ic_music.svg";
                    break;
                case "wav":
                    iconAddress = "ic_music.svg";
                    break;
                case "wma":
                    iconAddress = "ic_music.svg";
                    break;
                case "aif":
                    iconAddress = "ic_music.svg";
                    break;
                case "flac":
                    iconAddress = "ic_music.svg";
                    break;
                case "m3u":
                    iconAddress = "ic_music.svg";
                    break;
                case "m4a":
                    iconAddress = "ic_music.svg";
                    break;



                case "3gp":
                    iconAddress = "ic_video.svg";
                    break;
                case "avi":
                    iconAddress = "ic_video.svg";
                    break;
                case "flv":
                    iconAddress = "ic_video.svg";
                    break;
                case "m4v":
                    iconAddress = "ic_video.svg";
                    break;
                case "mov":
                    iconAddress = "ic_video.svg";
                    break;
                case "mp4":
                    iconAddress = "ic_video.svg";
                    break;
                case "mpg":
                    iconAddress = "ic_video.svg";
                    break;
                case "srt":
                    iconAddress = "ic_video.svg";
                    break;
                case "swf":
                    iconAddress = "ic_video.svg";
                    break;
                case "ts":
                    iconAddress = "ic_video.svg";
                    break;
                case "mkv":
                    iconAddress = "ic_video.svg";
                    break;
                case "wmv":
                    iconAddress = "ic_video.svg";
                    break;
                case "vid":
                    iconAddress = "ic_video.svg";
                    break;
                // Unknown extensions get the generic file icon, matching the "File" category
                // above.
                default:
                    iconAddress = "ic_file.svg";
                    break;
            }
            return iconAddress;
        }
    }
}
