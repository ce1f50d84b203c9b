/*
 * Defines socket message payloads: a base holding a timestamp and a sender id as strings, a text
 * payload, a tip payload built on text, a file payload and an image size. Constructors set string
 * fields to empty. Base constructors run first, so every inherited string also starts non-null.
 */
using System;

using quameVik.CoreFoundation;

namespace quameVik.Android
{
    public class skSocketDataForRS
    {
        public string timestamp; //int

        public string sender_id; //int

        /// <summary>
        /// Parsed on every read, through Common.GetLong and then Common.ConvertFromUnixTime, so
        /// changing timestamp changes the result at once.
        /// </summary>
        public DateTime timestamp_date { get { return Common.ConvertFromUnixTime(Common.GetLong(this.timestamp)); } }

        public skSocketDataForRS()
        {
            this.timestamp = string.Empty; //int
            this.sender_id = string.Empty; //int
        }
    }

    public class skSocketDataInfoText : skSocketDataForRS
    {
        public string content;

        public skSocketDataInfoText()
        {
            this.content = string.Empty;
        }
    }

    public class skSocketDataInfoTip : skSocketDataInfoText
    {
        /// <summary>
        /// The constructor does not set type, so it keeps its enum default.
        /// </summary>
        public skTipType type;
        public string value;

        public skSocketDataInfoTip()
        {
            this.value = string.Empty;
        }
    }

    public class skSocketDataInfoFile : skSocketDataForRS
    {
        public int file_type;
        public string file_name;
        public string file_hash;
        public long file_size;
        public string file_key;

        public bool image_drawn;
        public int duration;

        /// <summary>
        /// The constructor does not create image_size, so it stays null until assigned.
        /// </summary>
        public skImageSize image_size;

        public string download_url;
        public string thumb_url;

        public string expire; //int unix毫秒

        /// <summary>
        /// Converted on every read the same way as timestamp_date, from the expire string.
        /// </summary>
        public DateTime expire_date { get { return Common.ConvertFromUnixTime(Common.GetLong(this.expire)); } }

        public skSocketDataInfoFile()
        {
            this.file_name = string.Empty;
            this.file_hash = string.Empty;
            this.file_key = string.Empty;

            this.download_url = string.Empty;
            this.thumb_url = string.Empty;

            this.expire = string.Empty;
        }
    }

    public class skImageSize
    {
        public int width;
        public int height;
    }
}
