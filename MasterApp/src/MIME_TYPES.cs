/*
 * MIME type string constants for image, video, PDF, Office and ZIP files.
 */
using System;

namespace MasterApp
{
    public static class MIME_TYPES
    {
        /// <summary>
        /// IMAGE and IMAGE_JPG hold the same JPEG type, so either yields identical results.
        /// </summary>
        public const String IMAGE = "image/jpeg";
        public const String IMAGE_PNG = "image/png";
        public const String IMAGE_JPG = "image/jpeg";
        public const String VIDEO = "video/mp4";
        public const String PDF = "application/pdf";

        public const String WORD = "application/msword";
        public const String EXCEL = "application/vnd.ms-excel";

        public const String ZIP = "application/zip";
    }
}
