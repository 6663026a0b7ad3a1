/*
 * Maps a file extension to a display category and to an icon file name through two parallel switch
 * tables. Both lower-case the extension first, so matching ignores case, and both fall back to a
 * generic value for anything not listed. Image, Music and Video pair with ic_image.svg,
 * ic_music.svg and ic_video.svg, and the default File pairs with ic_file.svg.
 */
using System;

namespace BRAVANIA.FENTEFEN.Solutions
{
    public class GetFileCategoryAndIcon
    {
        /// <summary>
        /// Expects the extension without a leading dot. "MP4" is lowered to "mp4" and returns
        /// Video, while ".mp4" matches no case and returns File. A null extention throws on
        /// ToLower.
        /// </summary>
        public static string GetFileCategory(string extention)
        {
            string fileCategory;

            // ToLower uses the current culture, so upper-case input is lowered by that culture's
            // rules before it is matched.
            switch (extention.ToLower())
            {
                // Eleven image and design formats, raster and vector alike, all return Image.
                case "jpg":
                    fileCategory = "Image";
                    break;
                case "png":
                    fileCategory = "Image";
                    break;
                case "bmp":
                    fileCategory = "Image";
                    break;
                case "psd":
                    fileCategory = "Image";
                    break;
                case "tga":
                    fileCategory = "Image";
                    break;
                case "tif":
                    fileCategory = "Image";
                    break;
                case "gif":
                    fileCategory = "Image";
                    break;
                case "heic":
                    fileCategory = "Image";
                    break;
                case "ai":
                    fileCategory = "Image";
                    break;
                case "xd":
                    fileCategory = "Image";
                    break;
                case "svg":
                    fileCategory = "Image";
                    break;

                // Nine audio extensions, including the m3u playlist extension, return Music.
                case "mp3":
                    fileCategory = "Music";
                    break;
                case "mid":
                    fileCategory = "Music";
                    break;
                case "ogg":
                    fileCategory = "Music";
                    break;
                case "wav":
                    fileCategory = "Music";
                    break;
                case "wma":
                    fileCategory = "Music";
                    break;
                case "aif":
                    fileCategory = "Music";
                    break;
                case "flac":
                    fileCategory = "Music";
                    break;
                case "m3u":
                    fileCategory = "Music";
                    break;
                case "m4a":
                    fileCategory = "Music";
                    break;
                // Thirteen extensions return Video; srt and ts are grouped here with the video
                // containers.
                case "3gp":
                    fileCategory = "Video";
                    break;
                case "avi":
                    fileCategory = "Video";
                    break;
                case "flv":
                    fileCategory = "Video";
                    break;
                case "m4v":
                    fileCategory = "Video";
                    break;
                case "mov":
                    fileCategory = "Video";
                    break;
                case "mp4":
                    fileCategory = "Video";
                    break;
                case "mpg":
                    fileCategory = "Video";
                    break;
                case "srt":
                    fileCategory = "Video";
                    break;
                case "swf":
                    fileCategory = "Video";
                    break;
                case "ts":
                    fileCategory = "Video";
                    break;
                case "mkv":
                    fileCategory = "Video";
                    break;
                case "wmv":
                    fileCategory = "Video";
                    break;
                case "vid":
                    fileCategory = "Video";
                    break;
                // Any extension not listed above, including an empty string, returns File.
                default:
                    fileCategory = "File";
                    break;
            }
            // The result is always one of the four strings Image, Music, Video or File.
            return fileCategory;
        }
        /// <summary>
        /// Must list the same extensions as GetFileCategory, or a file would show a category that does
        /// not match its icon.
        /// </summary>
        public static string GetFileIcon(string extention)
        {
            string iconAddress;
            // The extension is lowered the same way as in GetFileCategory, so both methods match
            // the same input.
            switch (extention.ToLower())
            {
                // Each image extension gives ic_image.svg, which matches Image in GetFileCategory.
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



                // The same nine music extensions as in GetFileCategory give ic_music.svg.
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



                // The same thirteen video extensions as in GetFileCategory give ic_video.svg.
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
                // Extensions not listed get ic_file.svg, the icon for the File category.
                default:
                    iconAddress = "ic_file.svg";
                    break;
            }
            // The result is always one of the four icon file names above.
            return iconAddress;
        }
    }
}
