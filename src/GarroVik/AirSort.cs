/*
 * Supplies comparison functions that return a negative, zero or positive value, for ordering group
 * names and lists of AirDevice. SortForAirDevice orders by GroupKey ascending, then by Tag
 * descending. Only when both items come from the same AirTransferFrom source does it hand over to
 * SortForFriend, SortForNearby or SortForDevice; items from different sources with equal keys
 * compare as 0. Each device comparer swallows any exception and reports 0, so a pair that throws
 * is treated as equal.
 */
using System;

namespace GarroVik
{
    public class AirSort
    {
        /// <summary>
        /// Created on the first read of ShareInstance and reused afterwards; the comparers hold no
        /// state, so one shared instance serves every caller.
        /// </summary>
        private static AirSort _instance;
        public static AirSort ShareInstance
        {
            get
            {
                if (_instance == null)
                    _instance = new AirSort();
                return _instance;
            }
        }

        /// <summary>
        /// string.CompareTo is culture-sensitive and case-sensitive; a null a throws, while a null
        /// b makes the result positive.
        /// </summary>
        public int SortForGroupName(string a, string b)
        {
            return a.CompareTo(b);
        }

        /// <summary>
        /// 对应Android的FileTransContactSortByGroupType.compare方法
        /// </summary>
        public int SortForAirDevice(AirDevice aItem, AirDevice bItem)
        {
            try
            {
                if (aItem.GroupKey > bItem.GroupKey)
                    return 1;
                if (aItem.GroupKey < bItem.GroupKey)
                    return -1;
                // Higher Tag values come first, so the signs here are the reverse of the GroupKey
                // checks above.
                if (aItem.Tag > bItem.Tag)
                    return -1;
                if (aItem.Tag < bItem.Tag)
                    return 1;
                if (aItem.TransferFrom == AirTransferFrom.Friend && bItem.TransferFrom == AirTransferFrom.Friend)
                    return SortForFriend(aItem, bItem);
                if (aItem.TransferFrom == AirTransferFrom.Nearby && bItem.TransferFrom == AirTransferFrom.Nearby)
                    return SortForNearby(aItem, bItem);
                if (aItem.TransferFrom == AirTransferFrom.Transfer && bItem.TransferFrom == AirTransferFrom.Transfer)
                    return SortForDevice(aItem, bItem);
            }
            catch
            {

            }
            return 0;
        }

        /// <summary>
        /// Name order ignores case; equal names compare as 0.
        /// </summary>
        public int SortForDevice(AirDevice aItem, AirDevice bItem)
        {
            return string.Compare(aItem.Name, bItem.Name, true);
        }

        public int SortForNearby(AirDevice aItem, AirDevice bItem)
        {
            try
            {
                if (aItem.Tag > bItem.Tag)
                    return -1;
                if (aItem.Tag < bItem.Tag)
                    return 1;
                // Items with a Mail value come before those without. Two such items order by
                // DisplayName, then by Name, both ignoring case. E.g. a with mail and b without
                // returns -1; the reverse case returns 1 at the end.
                if (aItem.Mail.IsNotEmpty())
                {
                    if (bItem.Mail.IsNotEmpty())
                    {
                        int retMail = string.Compare(aItem.DisplayName, bItem.DisplayName, true);
                        if (retMail == 0)
                        {
                            return string.Compare(aItem.Name, bItem.Name, true);
                        }
                        return retMail;
                    }
                    return -1;
                }
                // When neither item has Mail, they order by Name and, on equal names, by the
                // NetOption IP address text, which is compared as text, character by character,
                // not numerically.
                if (bItem.Mail.IsEmpty())
                {
                    int retName = string.Compare(aItem.Name, bItem.Name, true);
                    if (retName == 0)
                    {
                        var aIPAdd = aItem.NetOption.IPAddress;
                        var bIPAdd = bItem.NetOption.IPAddress;
                        return string.Compare(aIPAdd, bIPAdd, true);
                    }
                    return retName;
                }
                return 1;
            }
            catch
            {

            }
            return 0;
        }

        public int SortForFriend(AirDevice aItem, AirDevice bItem)
        {
            try
            {
                // If either item is not an AirFriend, the pair is treated as equal.
                AirFriend friendA = aItem as AirFriend;
                AirFriend friendB = bItem as AirFriend;

                if (friendA == null || friendB == null)
                    return 0;

                // A GarroVikTeam account goes ahead of the other item; a is checked first, so when
                // both have that type the result is -1.
                if (friendA.AccountType == AirAccountType.GarroVikTeam)
                    return -1;
                if (friendB.AccountType == AirAccountType.GarroVikTeam)
                    return 1;

                // Friends not under verification come before verifying ones. Settled friends order
                // by DisplayName then AccountId, verifying ones by NickName then AccountId, all
                // ignoring case.
                if (friendA.IsVerifying == false && friendB.IsVerifying == false)
                {
                    var retName = string.Compare(friendA.DisplayName, friendB.DisplayName, true);
                    if (retName == 0)
                    {
                        return string.Compare(friendA.AccountId, friendB.AccountId, true);
                    }
                    return retName;
                }

                if (friendA.IsVerifying == true && friendB.IsVerifying == false)
                    return 1;
                if (friendA.IsVerifying == false && friendB.IsVerifying == true)
                    return -1;

                int ret = string.Compare(friendA.NickName, friendB.NickName, true);
                if (ret == 0)
                {
                    return string.Compare(friendA.AccountId, friendB.AccountId, true);
                }
                return ret;
            }
            catch
            {

            }
            return 0;
        }
    }
}
