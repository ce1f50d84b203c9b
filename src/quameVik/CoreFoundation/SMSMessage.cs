/*
 * Plain data holders for text messages and conversations: SMSMessage is one message with its
 * attachments, SMSGroup is a conversation holding its messages, and SMSMessagePic is one
 * attachment. Country fields default to "+86", other strings start empty. SMSGroup equality and
 * hashing follow GroupID only, and SMSGroupComparer sorts groups newest first by GroupDate.
 */
namespace quameVik.CoreFoundation
{
    using AppKit;
    using System;
    using System.Collections.Generic;

    public class SMSMessage
    {
        public string MessageROWID;
        public string GroupID;
        public string Country;
        public string PhoneNumber;
        public string Name;
        public DateTime CreateDate;
        public string Content;
        public bool IsSend;
        public SMSSendRecieveStatus SendRecieveStatus;
        public bool Read;
        /// <summary>
        /// Not created by the constructor, so it stays null until assigned, unlike
        /// SMSGroup.Messages.
        /// </summary>
        public List<SMSMessagePic> Pics;
        public string Title;

        public SMSMessage()
        {
            this.MessageROWID = string.Empty;
            this.GroupID = string.Empty;
            this.Country = "+86";
            this.PhoneNumber = string.Empty;
            this.Name = string.Empty;
            this.Content = string.Empty;
            this.SendRecieveStatus = SMSSendRecieveStatus.Sent;
            this.Title = string.Empty;
        }
    }
    /// <summary>
    /// Derives from EventArgs, so a group can itself serve as event data.
    /// </summary>
    public class SMSGroup : EventArgs
    {
        public string GroupROWID;
        public string GroupID;
        public string GroupName;
        public string PhoneNumber;
        public string Country;
        public List<SMSMessage> Messages;
        public DateTime GroupDate;
        public string AddressID;
        /// <summary>
        /// Set independently of Messages.Count; nothing here keeps the two in step.
        /// </summary>
        public int MessageCount;
        public string Summary;

        /// <summary>
        /// Returns false on null or a non-SMSGroup argument. GetHashCode follows GroupID, so
        /// hashed collections treat equal groups as the same.
        /// </summary>
        public override bool Equals(object obj)
        {
            SMSGroup other = obj as SMSGroup;
            return other != null && other.GroupID == this.GroupID;
        }

        /// <summary>
        /// A null GroupID hashes to 0, and two groups with null IDs also count as Equal, because ==
        /// on two nulls is true.
        /// </summary>
        public override int GetHashCode()
        {
            return this.GroupID == null ? 0 : this.GroupID.GetHashCode();
        }

        public SMSGroup()
        {
            this.GroupROWID = string.Empty;
            this.GroupID = string.Empty;
            this.GroupName = string.Empty;
            this.PhoneNumber = string.Empty;
            this.Country = "+86";
            this.Messages = new List<SMSMessage>();
            this.AddressID = string.Empty;
            this.Summary = string.Empty;
        }
    }
    public class SMSGroupComparer : IComparer<SMSGroup>
    {
        /// <summary>
        /// The arguments are swapped into DateTime.Compare, so the later GroupDate sorts first.
        /// </summary>
        public int Compare(SMSGroup x, SMSGroup y)
        {
            return DateTime.Compare(y.GroupDate, x.GroupDate);
        }
    }
    public class SMSMessagePic
    {
        public string PicID;
        public string PicPath;
        public string PicPathOnPC;
        public ImageVideo Class; //图片类型分为图片和视频
        public string Type;
        public string PartID;
        public NSImage Picture;

        public SMSMessagePic()
        {
            this.PicID = string.Empty;
            this.PicPath = string.Empty;
            this.PicPathOnPC = string.Empty;
            this.Type = string.Empty;
            this.PartID = string.Empty;
        }
    }
}
