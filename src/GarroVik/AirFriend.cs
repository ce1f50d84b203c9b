/*
 * Represents a friend account as a device record. The constructor fills defaults and ties the
 * friend to the current business user's account. Convert then copies fields from a JSON object
 * onto it, and Update refreshes a few display and status fields from another friend. FriendID is
 * stored in DeviceID, so the two always read the same value.
 */
using System;
using System.Text;

namespace GarroVik
{
    /// <summary>
    /// 好友 模型
    /// </summary>
    public class AirFriend : AirDevice
    {
        #region properties

        public string FriendID { get => DeviceID; set => DeviceID = value; }

        AirFriendErrCode errCode = AirFriendErrCode.Unknow;
        public AirFriendErrCode ErrorCode
        {
            get => errCode;
            set => errCode = value;
        }

        bool isDeleting = false;
        public bool IsDeleting
        {
            get => isDeleting;
            set => isDeleting = value;
        }

        bool isRefuse = false;
        public bool IsRefuse
        {
            get => isRefuse;
            set => isRefuse = value;
        }

        #endregion

        #region initial
        public AirFriend()
        {
            FriendID = string.Empty;
            Mail = string.Empty;
            NickName = string.Empty;
            IsVerifying = false;
            IsDeleting = false;
            // A new friend starts as not refused and invalid until Convert reads a "match" value
            // and a non-zero id with a mail.
            IsRefuse = false;
            IsValid = false;
            TransferFrom = AirTransferFrom.Friend;
            // AccountId is null when no business user is set, because the read is
            // null-conditional.
            AccountId = AirSocket.Shares.BizUser?.AccountId;
            DeviceType = AirDeviceType.Friend;
        }

        public AirFriend(JsonObject jsFriend) : this()
        {
            Convert(jsFriend);
        }
        #endregion

        /// <summary>
        /// Does nothing for a null object, so a friend built from null keeps the constructor
        /// defaults.
        /// </summary>
        public void Convert(JsonObject jsFriend)
        {
            if (jsFriend != null)
            {
                FriendID = jsFriend.GetLong("account_id").ToString();
                Mail = jsFriend.GetString("mail");
                NickName = jsFriend.GetString("nickname");
                // An empty nickname is derived from the mail through AirHelper, and Name then
                // mirrors whichever nickname was chosen.
                if (NickName.IsEmpty())
                {
                    NickName = AirHelper.GetNickName(Mail);
                }
                Name = NickName;
                AvatarUrl = jsFriend.GetString("avatar");
                AvatarTime = jsFriend.GetLong("avatar_time");
                Remark = jsFriend.GetString("remark");
                AccountType = (AirAccountType)jsFriend.GetInt("account_type");
                // A match of 0 marks verifying, 2 marks refused, and 1 or any other value clears
                // both; without the key, both flags keep their earlier values.
                if (jsFriend.ContainsKey("match"))
                {
                    int match = jsFriend.GetInt("match");
                    IsVerifying = match == 0;
                    IsRefuse = match == 2;
                }
                // For example, account_id 0 or an empty mail leaves the friend invalid.
                IsValid = !FriendID.Compare("0") && !Mail.IsEmpty();
            }
        }

        /// <summary>
        /// Copies only the avatar, the nickname and the two status flags; Name, Mail, Remark and
        /// IsValid keep their current values, so Name can differ from NickName afterwards.
        /// </summary>
        public void Update(AirFriend aFrd)
        {
            AvatarTime = aFrd.AvatarTime;
            AvatarUrl = aFrd.AvatarUrl;
            NickName = aFrd.NickName;
            IsVerifying = aFrd.IsVerifying;
            IsRefuse = aFrd.IsRefuse;
        }
    }
}
