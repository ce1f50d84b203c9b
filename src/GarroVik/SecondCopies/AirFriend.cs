/*
 * Models a friend as an AirDevice whose DeviceID doubles as the friend ID. Convert fills it from a
 * server JSON record, and Update refreshes part of it from another instance.
 */
using System;

namespace GarroVik
{
    public class AirFriend :AirDevice
    {
        /// <summary>
        /// Reads and writes DeviceID directly, so setting one changes the other.
        /// </summary>
        new public string FriendID
        {
            get { return this.DeviceID; }
            set { this.DeviceID = value; }
        }
        // 连接好友 错误码
        public AirFriendErrCode ErrorCode { get; set; }
        // 是否删除好友
        public bool IsDeleting { get; set; }
        // 是否被拒绝添加此好友
        public bool IsRefuse { get; set; }

        public AirFriend()
        {
            FriendID = string.Empty;
            Mail = string.Empty;
            NickName = string.Empty;
            IsVerifying = false;
            IsDeleting = false;
            // New friends count as not refused until Convert reads a status saying otherwise.
            IsRefuse = false;
            IsValid = false;
            TransferFrom = AirTransferFrom.Friend;
            // AccountId comes from the current socket user and is null when there is none.
            AccountId = AirSocket.ShareInstance.User?.AccountId;
            DeviceType = AirDeviceType.Friend;
        }

        public AirFriend(JsonObject jsFriend): this()
        {
            Convert(jsFriend);
        }

        // 从 JsonObject 转换
        public void Convert(JsonObject jsFriend)
        {
            if (jsFriend != null)
            {
                FriendID = jsFriend.GetLong("fid").ToString();
                Mail = jsFriend.GetString("fmail", false);
                NickName = jsFriend.GetString("fnickname", false);
                // 名称可能会为空, 以邮箱进行替代
                if (NickName.IsEmpty())
                {
                    NickName = AirHelper.GetNickName(Mail);
                }
                Name = NickName;
                AvatarUrl = jsFriend.GetString("favatar", false);
                AvatarTime = jsFriend.GetLong("favatar_time");
                // AFB-782 添加好友备注名称
                Remark = jsFriend.GetString("fremark", false);
                AccountType = (AirAccountType)jsFriend.GetInt("faccount_type");
                // Status is read only when present: 0 marks verifying, 2 marks refused, and any
                // other value clears both. Without it, the earlier flags stay.
                if (jsFriend.ContainsKey("status"))
                {
                    int status = jsFriend.GetInt("status");
                    IsVerifying = (status == 0);
                    IsRefuse = (status == 2);
                }
                // Valid needs a non-empty Mail and a FriendID for which Compare("0") is false.
                IsValid = !FriendID.Compare("0") && !Mail.IsEmpty();
            }
        }

        // 更新用户数据
        public void Update(AirFriend aFrd)
        {
            // Copies only the avatar, nickname and verify/refuse flags; ID, mail, remark and Name
            // are left as they were.
            AvatarTime = aFrd.AvatarTime;
            AvatarUrl = aFrd.AvatarUrl;
            NickName = aFrd.NickName;
            IsVerifying = aFrd.IsVerifying;
            IsRefuse = aFrd.IsRefuse;
        }
    }
}
