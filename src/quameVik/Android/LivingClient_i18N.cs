/*
 * Names the JSON fields of signaling messages and the values of the request field. LivingClient
 * uses them both to build its requests and to dispatch replies by comparing the request field with
 * Offer, JoinRoom and Ice.
 */
namespace quameVik.Android
{
    public partial class LivingClient
    {
        public class JsonKey
        {
            public const string Request = "request";
            public const string RetCode = "retcode";

            public const string TokenId = "token_id";
            public const string RoomId = "room_id";
            public const string RoomPwd = "room_pwd";
            public const string MaxLiveTime = "max_live_time";
            public const string MaxViewer = "max_viewer";
            public const string StartLiveTime = "start_time";
            public const string SystemTime = "system_time";

            public const string TotalLiveSeconds = "total_seconds";

            public const string OfferStreamId = "offer_stream_id";

            public const string PeerConnection = "peer_connection";
            /// <summary>
            /// Serves both as the request value of ICE messages and as the key that holds their
            /// payload.
            /// </summary>
            public const string Ice = "ice";

            public const string JoinRoom = "join_room";
            public const string KeepAlive = "keep_alive";
            public const string KeepLive = "keep_live";
            public const string Offer = "offer";

        }
    }
}
